/*
 * Holds display and behavior options for a property, each in a private field with its own Get and
 * Set method pair instead of a property. C# attribute syntax can only assign public writable
 * fields or properties, so a usage of this attribute cannot supply any values and always gets the
 * constructor's defaults. The Set methods can only change an instance obtained at run time, and
 * each Get then returns what its Set stored.
 */
using System;
using System.Diagnostics;

namespace SysaVo.WinForms.Internal {
	/// <summary>
	/// Each application of the attribute is kept in metadata only when that code is compiled with
	/// the NEVER symbol defined; otherwise the compiler removes it and reflection finds nothing.
	/// </summary>
	[Conditional("NEVER")]
	[AttributeUsage(AttributeTargets.Property)]
	internal sealed class PropertyOptionsAttribute : System.Attribute {
		/// <summary>
		/// Fields the constructor does not set keep the language defaults: false for the flags,
		/// null for the strings and zero for order.
		/// </summary>
		private bool enabled;
		private bool visible;
		private string title;
		private string description;
		private bool locked;
		private bool hidden;
		private bool readOnly;
		private string caption;
		private string tooltip;
		private bool browsable;
		private string category;
		private string displayName;
		private string format;
		private bool searchable;
		private bool sortable;
		private bool serialized;
		private bool required;
		private bool editable;
		private int order;
		private bool indexed;
		private bool bindable;
		private bool pinned;

		/// <summary>
		/// Only visible and browsable start as true, and every other option keeps its default until
		/// its Set method is called.
		/// </summary>
		public PropertyOptionsAttribute() {
			SetVisible(true);
			SetBrowsable(true);
		}

		public bool GetEnabled()
		{
			return this.enabled;
		}

		public void SetEnabled(bool value)
		{
			this.enabled = value;
		}

		public bool GetVisible()
		{
			return this.visible;
		}

		public void SetVisible(bool value)
		{
			this.visible = value;
		}

		public string GetTitle()
		{
			return this.title;
		}

		public void SetTitle(string value)
		{
			this.title = value;
		}

		public string GetDescription()
		{
			return this.description;
		}

		public void SetDescription(string value)
		{
			this.description = value;
		}

		public bool GetLocked()
		{
			return this.locked;
		}

		public void SetLocked(bool value)
		{
			this.locked = value;
		}

		public bool GetHidden()
		{
			return this.hidden;
		}

		/// <summary>
		/// Hidden is stored separately from visible, so both can be true at once, and neither
		/// setter changes the other field.
		/// </summary>
		public void SetHidden(bool value)
		{
			this.hidden = value;
		}

		public bool GetReadOnly()
		{
			return this.readOnly;
		}

		public void SetReadOnly(bool value)
		{
			this.readOnly = value;
		}

		public string GetCaption()
		{
			return this.caption;
		}

		public void SetCaption(string value)
		{
			this.caption = value;
		}

		public string GetTooltip()
		{
			return this.tooltip;
		}

		public void SetTooltip(string value)
		{
			this.tooltip = value;
		}

		public bool GetBrowsable()
		{
			return this.browsable;
		}

		public void SetBrowsable(bool value)
		{
			this.browsable = value;
		}

		public string GetCategory()
		{
			return this.category;
		}

		public void SetCategory(string value)
		{
			this.category = value;
		}

		public string GetDisplayName()
		{
			return this.displayName;
		}

		public void SetDisplayName(string value)
		{
			this.displayName = value;
		}

		public string GetFormat()
		{
			return this.format;
		}

		public void SetFormat(string value)
		{
			this.format = value;
		}

		public bool GetSearchable()
		{
			return this.searchable;
		}

		public void SetSearchable(bool value)
		{
			this.searchable = value;
		}

		public bool GetSortable()
		{
			return this.sortable;
		}

		public void SetSortable(bool value)
		{
			this.sortable = value;
		}

		public bool GetSerialized()
		{
			return this.serialized;
		}

		public void SetSerialized(bool value)
		{
			this.serialized = value;
		}

		public bool GetRequired()
		{
			return this.required;
		}

		public void SetRequired(bool value)
		{
			this.required = value;
		}

		public bool GetEditable()
		{
			return this.editable;
		}

		/// <summary>
		/// Editable and readOnly are independent fields, so both can be set at once without one
		/// clearing the other.
		/// </summary>
		public void SetEditable(bool value)
		{
			this.editable = value;
		}

		public int GetOrder()
		{
			return this.order;
		}

		/// <summary>
		/// Any int is accepted, including negatives, and nothing in this class compares or sorts by
		/// it.
		/// </summary>
		public void SetOrder(int value)
		{
			this.order = value;
		}

		public bool GetIndexed()
		{
			return this.indexed;
		}

		public void SetIndexed(bool value)
		{
			this.indexed = value;
		}

		public bool GetBindable()
		{
			return this.bindable;
		}

		public void SetBindable(bool value)
		{
			this.bindable = value;
		}

		public bool GetPinned()
		{
			return this.pinned;
		}

		public void SetPinned(bool value)
		{
			this.pinned = value;
		}
	}
}

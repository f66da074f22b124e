using System;
using System.Drawing;
using System.Windows.Forms;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// Borderless pop-up form without a taskbar entry that opens where its Location was set
	/// before it is shown; with AutoClose it closes when it loses focus, unless a drop-down
	/// opened from inside it is still open.
	/// </summary>
	public class DropDownForm : Form
	{
		private bool _AutoClose = true;
		private DropDownForm _InnerForm;

		public DropDownForm()
		{
			this.FormBorderStyle = FormBorderStyle.None;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.Manual;
		}

		/// <summary>Gets or sets a value indicating whether the form closes when it loses focus.</summary>
		public bool AutoClose
		{
			get
			{
				return this._AutoClose;
			}
			set
			{
				this._AutoClose = value;
			}
		}

		/// <summary>Sets the drop-down opened from inside this form.</summary>
		public DropDownForm InnerForm
		{
			set
			{
				this._InnerForm = value;
			}
		}

		/// <summary>Gets a value indicating whether a window of this form, its inner drop-down, is open.</summary>
		protected virtual bool HasDependantWindows
		{
			get
			{
				return this._InnerForm != null && !this._InnerForm.IsDisposed && this._InnerForm.Visible;
			}
		}

		/// <summary>Places the form at the given screen location.</summary>
		protected virtual void SetLocation(Point newLocation)
		{
			this.Location = newLocation;
		}

		protected override void OnLoad(EventArgs e)
		{
			// The location set before showing is applied through SetLocation, so derived forms
			// place their own parts with it.
			this.SetLocation(this.Location);
			base.OnLoad(e);
		}

		protected override void OnDeactivate(EventArgs e)
		{
			base.OnDeactivate(e);
			if (this.AutoClose && !this.HasDependantWindows)
				this.Close();
		}
	}
}

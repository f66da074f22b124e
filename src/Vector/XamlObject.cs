using System.Drawing;

namespace SysaVo.WinForms.Internal.Vector
{
	/// <summary>
	/// Base of the markup objects; it knows no property and takes no child, so everything it
	/// does not override is refused and left to the parent.
	/// </summary>
	public abstract class XamlObject : IXamlObject
	{
		private object m_parent;

		public virtual bool ParseValue(string name, string value)
		{
			return false;
		}

		public virtual bool SetValue(string name, object value)
		{
			return false;
		}

		public virtual bool AddChild(object child)
		{
			return false;
		}

		public virtual bool HandleChildValue(object sender, string name, object value)
		{
			return false;
		}

		public virtual int GetPropertyType(string name)
		{
			return 0;
		}

		public virtual object Parent
		{
			get { return m_parent; }
			set { m_parent = value; }
		}

		public virtual RectangleF BoundsArrange
		{
			get { return RectangleF.Empty; }
		}

		/// <summary>
		/// A readable description; the type name unless a subclass says more.
		/// </summary>
		public virtual string GetDescription()
		{
			return GetType().Name;
		}
	}
}

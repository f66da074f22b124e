using System.Drawing;

namespace SysaVo.WinForms.Internal.Vector
{
	/// <summary>
	/// A markup brush that builds the GDI+ object a shape paints with.
	/// </summary>
	public abstract class VectorBrush : XamlObject
	{
		/// <summary>
		/// A thickness of -1 asks for a Brush, any other value for a Pen of that width.
		/// shouldDispose tells the caller whether it owns the returned object.
		/// </summary>
		public abstract object CreateObject(IGraphicsEx gx, Shape shape, float alpha, ref RectangleF bounds, float thickness, StrokeAttributes strokeAttr,
											ref bool changedItem, ref bool shouldDispose);

		/// <summary>
		/// Releases what the brush keeps cached.
		/// </summary>
		public abstract void Dispose();

		/// <summary>
		/// Sets a typed brush property; false when the brush has none of that name.
		/// </summary>
		public virtual bool SetPropertyValue(string name, object value)
		{
			return false;
		}

		public override bool SetValue(string name, object value)
		{
			return SetPropertyValue(name, value);
		}
	}
}

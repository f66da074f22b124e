using System.Drawing;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// Paints a background or decoration into a rectangle of a painter.
	/// </summary>
	public interface IPainter
	{
		void Paint(IGraphicsEx gx, Rectangle r);
	}
}

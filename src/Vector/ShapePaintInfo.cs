/*
 * Carries paint flags down through shape drawing calls.
 */
namespace SysaVo.WinForms.Internal.Vector
{
	public class ShapePaintInfo
	{
		public DataTemplatePaintFlags PaintFlags;
	}
}

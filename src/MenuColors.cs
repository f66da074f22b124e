/*
 * Supplies menu drawing colors as static read-only properties that are recomputed on every read,
 * from system colors, a professional renderer color or fixed RGB values.
 */
using SysaVo.WinForms.Internal.UI;
using System.Drawing;
using System.Windows.Forms;

namespace SysaVo.WinForms.Internal
{
	public class MenuColors
	{
		public static Color MenuGradientStart
		{
			get
			{
				Color colorL, colorR;
				// Only the left output of the helper is kept and the right one is discarded, so
				// the gradient runs from this derived color to plain Control.
				ControlStyleUtils.GetGradientColors(SystemColors.Control, out colorL, out colorR);
				return colorL;
			}
		}

		public static Color MenuGradientEnd
		{
			get
			{
				return SystemColors.Control;
			}
		}

		public static Color MenuBackNotSelected
		{
			get
			{	
				// Tied to the gradient start, so any change there moves this background too.
				return MenuGradientStart;
			}
		}

		public static Color MenuBackSelected
		{
			get
			{
				return MenuGradientEnd;
			}
		}

		public static Color MenuBorderHighlighted
		{
			get
			{
				return SystemColors.MenuHighlight;
			}
		}

		public static Color MenuBackHighlighted
		{
			get
			{
				return ProfessionalColors.MenuItemSelectedGradientEnd;
			}
		}

		public static Color MenuBorderSelected
		{
			get
			{
				return SystemColors.ControlDark;
			}
		}

		public static Color MenuBorderSeparatorLight
		{
			get
			{
				// Fixed values, so the separator lines do not follow system theme changes.
				return Color.FromArgb(217, 214, 214);
			}
		}

		public static Color MenuBorderSeparatorDark
		{
			get
			{
				return Color.FromArgb(199, 197, 197);
			}
		}
	}
}

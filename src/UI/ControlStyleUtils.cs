using System.Drawing;
using System.Windows.Forms;

namespace SysaVo.WinForms.Internal.UI
{
	/// <summary>Colors, font and button looks shared by the drop-down controls and the menus.</summary>
	public static class ControlStyleUtils
	{
		private static Font _UIFont;

		/// <summary>Gets the border color of a hovered button.</summary>
		public static Color BorderHoverColor
		{
			get
			{
				return ProfessionalColors.ButtonSelectedBorder;
			}
		}

		/// <summary>Gets the border color of a pressed or checked button.</summary>
		public static Color BorderHighlightColor
		{
			get
			{
				return ProfessionalColors.ButtonPressedBorder;
			}
		}

		/// <summary>Gets the font the controls draw their texts with.</summary>
		public static Font UIFont
		{
			get
			{
				if (_UIFont == null)
					_UIFont = SystemFonts.MessageBoxFont;
				return _UIFont;
			}
		}

		/// <summary>Makes the button flat and gives it the standard or the checked look.</summary>
		public static void ApplyButtonStyles(Button button, ButtonStyles style)
		{
			button.FlatStyle = FlatStyle.Flat;
			if (style == ButtonStyles.Checked)
			{
				button.BackColor = ProfessionalColors.ButtonCheckedHighlight;
				button.FlatAppearance.BorderColor = BorderHighlightColor;
			}
			else
			{
				button.BackColor = SystemColors.Control;
				button.FlatAppearance.BorderColor = SystemColors.ControlDark;
			}
		}

		/// <summary>Gets the two ends of a gradient on the given color: a lighter left end and the color itself.</summary>
		public static void GetGradientColors(Color baseColor, out Color colorL, out Color colorR)
		{
			colorL = ControlPaint.LightLight(baseColor);
			colorR = baseColor;
		}
	}
}

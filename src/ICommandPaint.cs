using System;
using System.Drawing;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// Keeps the image strip and the font that the items of a command collection draw with.
	/// </summary>
	public interface ICommandPaint : IDisposable
	{
		/// <summary>
		/// Sets the strip of images that sit side by side, each <paramref name="imageWidth"/> wide.
		/// </summary>
		void SetImage(Image image, int imageWidth, int imageHeight);

		Font Font { get; set; }

		/// <summary>
		/// Draws the image of the given slot of the strip, centred in <paramref name="bounds"/>.
		/// </summary>
		void DrawImage(Graphics g, int imageIndex, Rectangle bounds);
	}
}

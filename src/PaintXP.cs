using System.Drawing;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// The painter of a command collection: it keeps the image strip and the font the menu items draw with.
	/// </summary>
	internal sealed class PaintXP : ICommandPaint
	{
		/// <summary>
		/// Set with <see cref="SysaVo.WinForms.CommandCollection.CmdUI"/>; gives the menu font when none was set.
		/// </summary>
		internal static ICommandUI m_cmdUI;

		private Image m_image;
		private int m_imageWidth;
		private int m_imageHeight;
		private Font m_font;

		public void SetImage(Image image, int imageWidth, int imageHeight)
		{
			m_image = image;
			m_imageWidth = imageWidth;
			m_imageHeight = imageHeight;
		}

		public Font Font
		{
			get { return m_font ?? m_cmdUI.MenuFont; }
			set { m_font = value; }
		}

		public void DrawImage(Graphics g, int imageIndex, Rectangle bounds)
		{
			Rectangle target = new Rectangle(bounds.X + (bounds.Width - m_imageWidth) / 2, bounds.Y + (bounds.Height - m_imageHeight) / 2, m_imageWidth, m_imageHeight);
			g.DrawImage(m_image, target, new Rectangle(imageIndex * m_imageWidth, 0, m_imageWidth, m_imageHeight), GraphicsUnit.Pixel);
		}

		/// <summary>
		/// The strip and the font belong to the collection and the caller; the painter only lets go of them.
		/// </summary>
		public void Dispose()
		{
			m_image = null;
			m_font = null;
		}
	}
}

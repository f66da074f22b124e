namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// Wraps the GDI+ image attributes that IGraphicsEx.DrawImage passes on to the Graphics.
	/// </summary>
	public class ImageAttributes
	{
		private System.Drawing.Imaging.ImageAttributes attributes;

		public ImageAttributes(System.Drawing.Imaging.ImageAttributes attributes)
		{
			this.attributes = attributes;
		}

		public System.Drawing.Imaging.ImageAttributes Attributes
		{
			get { return attributes; }
		}
	}
}

using System.Drawing;

namespace SysaVo.WinForms.Internal.UI
{
	/// <summary>
	/// One choice in the drop-down; Value identifies it for SelectedValue, and Image or Text is
	/// what is shown.
	/// </summary>
	public class DropDownButtonOption
	{
		private Image _Image;
		private string _Text;
		private object _Value;

		/// <summary>Gets or sets the image.</summary>
		/// <value>The image.</value>
		public Image Image
		{
			get
			{
				return this._Image;
			}
			set
			{
				this._Image = value;
			}
		}

		/// <summary>Gets or sets the text to display.</summary>
		/// <value>The text.</value>
		public string Text
		{
			get
			{
				return this._Text;
			}
			set
			{
				this._Text = value;
			}
		}

		/// <summary>Gets or sets the value.</summary>
		/// <value>The value.</value>
		public object Value
		{
			get
			{
				return this._Value;
			}
			set
			{
				this._Value = value;
			}
		}
	}
}

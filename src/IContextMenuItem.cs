using System.Drawing;
using System.Windows.Forms;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// An item of a <see cref="ContextMenu"/>.
	/// </summary>
	public interface IContextMenuItem
	{
		int ID { get; }
		int Height { get; }
		int Width { get; set; }
		Point Location { get; set; }
		bool Visible { get; set; }
		/// <summary>
		/// A separator is drawn above the item.
		/// </summary>
		bool AfterSeparator { get; }
		/// <summary>
		/// The type of the panel the item shows beside the list; null for none.
		/// </summary>
		string ControlTypeName { get; }
		ContextMenu Menu { set; }
		DrawItemCmdState State { get; set; }
		bool Selected { set; }
		bool CloseOnClick { get; }

		void OnClick(MouseEventArgs e);
		void OnPaint(PaintEventArgs e);
	}
}

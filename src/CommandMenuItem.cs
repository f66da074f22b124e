using System;
using System.Drawing;
using System.Windows.Forms;

using SysaVo.WinForms;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// The menu item <see cref="ICommand.FillMenuSubItems"/> makes for a sub command: it draws the command's image, text and
	/// checked state, and on click pushes the command and reports it to the handler it was given.
	/// </summary>
	internal sealed class CommandMenuItem : IContextMenuItem
	{
		/// <summary>
		/// The text starts this far right of the item's left edge, after the image column.
		/// </summary>
		private const int TextOffset = ContextMenu.SideGradientSize + 6;

		private ICommandCollection m_cmdBar;
		private Command m_cmd;
		private int m_subIndex;
		private bool m_afterSeparator;
		private CommandEventHandler m_handler;
		private ICommandContext m_context;
		private ContextMenu m_menu;
		private DrawItemCmdState m_state;
		private Font m_font;
		private int m_width;
		private int m_height;
		private Point m_location;
		private bool m_visible;

		internal CommandMenuItem(ICommandCollection cmdBar, Command cmd, int subIndex, bool afterSeparator, CommandEventHandler handler, ICommandContext context)
		{
			m_cmdBar = cmdBar;
			m_cmd = cmd;
			m_subIndex = subIndex;
			m_afterSeparator = afterSeparator;
			m_handler = handler;
			m_context = context;

			// The collection gives the item its height (18 logical pixels unless a handler says otherwise); the text sets
			// the width unless a handler asks for more.
			using (Bitmap bitmap = new Bitmap(1, 1))
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				MeasureItemCmdEventArgs e = new MeasureItemCmdEventArgs(g, cmdBar.Painter.Font, cmd.Index, subIndex);
				cmdBar.OnMeasureItem(e);
				m_font = e.Font;
				m_height = e.ItemHeight;
				int textWidth = (int)Math.Ceiling(g.MeasureString(cmd.Text ?? string.Empty, m_font).Width);
				m_width = Math.Max(e.ItemWidth, textWidth + ContextMenu.TextSeparation);
			}
		}

		/// <summary>
		/// Loads the image strip before a menu draws from it, unless the menu shows text only.
		/// </summary>
		internal static void EnsureCommandsMenuStyle(ICommandCollection cmdBar, CommandStyles style)
		{
			if ((style & CommandStyles.ShowTextOnly) == 0)
				cmdBar.DelayedInit(true);
		}

		public int ID
		{
			get { return m_cmd.ID; }
		}

		public int Height
		{
			get { return m_height; }
		}

		public int Width
		{
			get { return m_width; }
			set { m_width = value; }
		}

		public Point Location
		{
			get { return m_location; }
			set { m_location = value; }
		}

		public bool Visible
		{
			get { return m_visible; }
			set { m_visible = value; }
		}

		public bool AfterSeparator
		{
			get { return m_afterSeparator; }
		}

		public string ControlTypeName
		{
			get { return m_cmd.ControlTypeName; }
		}

		public ContextMenu Menu
		{
			set { m_menu = value; }
		}

		public DrawItemCmdState State
		{
			get { return m_state; }
			set { m_state = value; }
		}

		public bool Selected
		{
			set
			{
				if (value)
					m_state |= DrawItemCmdState.Selected;
				else
					m_state &= ~DrawItemCmdState.Selected;
			}
		}

		/// <summary>
		/// An item with a panel stays open to show it.
		/// </summary>
		public bool CloseOnClick
		{
			get { return string.IsNullOrEmpty(m_cmd.ControlTypeName); }
		}

		public void OnClick(MouseEventArgs e)
		{
			int subItemIndex;
			int commandId = m_cmdBar.ProcessPush(m_menu, m_cmd.Index, m_cmd, out subItemIndex);
			if (m_handler == null)
				return;

			CommandsEventArgs cea = new CommandsEventArgs(commandId, subItemIndex);
			cea.context = m_context;
			m_handler(m_menu, cea);
		}

		public void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Rectangle r = e.ClipRectangle;
			DrawItemCmdState state = m_state;
			if ((m_cmd.State & CommandStates.Checked) != 0)
				state |= DrawItemCmdState.Checked;

			if ((state & (DrawItemCmdState.Highlighted | DrawItemCmdState.Selected)) != 0)
			{
				using (Brush back = new SolidBrush(MenuColors.MenuBackHighlighted))
				using (Pen border = new Pen(MenuColors.MenuBorderHighlighted))
				{
					g.FillRectangle(back, r);
					g.DrawRectangle(border, r.X, r.Y, r.Width - 1, r.Height - 1);
				}
			}

			// Owner-drawn commands are rendered and drawn by the collection's handlers over the background.
			if ((m_cmd.Style & CommandStyles.OwnerDraw) != 0)
			{
				RenderItemCmdEventArgs re = new RenderItemCmdEventArgs();
				re.Index = m_cmd.Index;
				re.SubIndex = m_subIndex;
				m_cmdBar.OnRederItem(re);
				m_cmdBar.OnDrawItem(g, m_font, m_cmd.Index, TextOffset, r.X, r.Y, r.Width, r.Height, state, m_cmd.ID);
				return;
			}

			Rectangle imageBounds = new Rectangle(r.X, r.Y, ContextMenu.SideGradientSize - 2, r.Height);
			if ((state & DrawItemCmdState.Checked) != 0)
			{
				using (Pen border = new Pen(MenuColors.MenuBorderHighlighted))
					g.DrawRectangle(border, imageBounds.X + 1, imageBounds.Y + 1, imageBounds.Width - 2, imageBounds.Height - 3);
				if (m_cmd.ImageIndex < 0)
					ControlPaint.DrawMenuGlyph(g, imageBounds.X + 2, imageBounds.Y + 2, imageBounds.Width - 4, imageBounds.Height - 4, MenuGlyph.Checkmark);
			}
			if (m_cmd.ImageIndex >= 0)
				m_cmdBar.Painter.DrawImage(g, m_cmd.ImageIndex, imageBounds);

			using (Brush text = new SolidBrush(SystemColors.MenuText))
			{
				SizeF size = g.MeasureString(m_cmd.Text ?? string.Empty, m_font);
				g.DrawString(m_cmd.Text, m_font, text, r.X + TextOffset, r.Y + (r.Height - size.Height) / 2);
			}
		}
	}
}

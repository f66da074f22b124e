/*
 * Shows command menus on a real form and drives them by calling protected mouse and paint methods
 * through reflection. The tests check layout, painting, scrolling, closing and hosted panels. Show
 * puts a button at the top left as the owner and opens the menu below it: through PushCommand, or
 * through ShowCommandMenu when a title is given. It then pumps messages and returns the newest
 * open ContextMenu. The assembly attribute makes every test in the assembly run one after another.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using SysaVo.WinForms.Internal;
using ContextMenu = SysaVo.WinForms.Internal.ContextMenu;
using Xunit;

// Mono's WinForms and libgdiplus crash when forms and bitmaps are used from several test threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SysaVo.WinForms.Tests
{
	/// <summary>The panel the "Panel" command names (ControlTypeName "SysaVo.{0}.Tests.MenuPanel, SysaVo.WinForms.Tests").</summary>
	public class MenuPanel : UserControl, IMenuControl
	{
		/// <summary>
		/// Set by each new panel, so a test can reach the panel the menu just created.
		/// </summary>
		public static MenuPanel Last;
		public object Context;
		public bool Closed;

		public MenuPanel() { Last = this; }

		public bool ShouldShow(object context) { return true; }
		public void InitializeSubControls() { }
		public object Owner { get; set; }
		public void Reset() { Context = null; }
		public IContextMenuItem MenuItem { get; set; }
		/// <summary>
		/// A null context stores the panel itself, so a test can tell LoadContext ran with null.
		/// </summary>
		public void LoadContext(object context) { Context = context ?? this; }
		void IMenuControl.OnClosed(EventArgs e) { Closed = true; }
		public void SetLocation(Point location) { }
		SysaVo.WinForms.Internal.ContextMenu IMenuControl.ContextMenu { get; set; }
		public Size RequiredSize { get { return new Size(60, 40); } }
		public int CommandId { get; set; }
		public bool HasDependantWindows { get { return false; } }
	}

	public class ContextMenuTests
	{
		static ContextMenu Show(Form form, CommandCollection commands, int id, CommandEventHandler handler, string title = null)
		{
			// A manual start position puts the form and its owner button at known screen points.
			form.StartPosition = FormStartPosition.Manual;
			form.Location = new Point(20, 20);
			form.Controls.Add(new Button { Name = "owner", Size = new Size(80, 20) });
			form.Show();
			// Pumps messages so the form is created and shown before the menu opens against it.
			Application.DoEvents();
			Control owner = form.Controls[0];
			ICommandCollection cc = commands;
			// ExternalHandler sends clicks to the given handler. The index passed is the command's
			// position, got from its id.
			if (title == null)
				cc.PushCommand(owner, cc.GetCommandIndexFromID(id), commands[id], new Point(0, owner.Height), Rectangle.Empty, handler, CommandMenuFlags.ExternalHandler, null, null);
			else
				cc.ShowCommandMenu(commands[id], 0, owner, new Point(0, owner.Height), handler, CommandMenuFlags.ExternalHandler, null, null, null, title);
			Application.DoEvents();
			// Takes the last open ContextMenu form as the one just shown.
			return Application.OpenForms.OfType<ContextMenu>().Last();
		}

		static void Mouse(Control target, string method, Point p)
		{
			// Finds the non-public method that takes MouseEventArgs and calls it with a single
			// left click at p. Then it pumps messages so the results take effect.
			target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(MouseEventArgs) }, null)
				.Invoke(target, new object[] { new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0) });
			Application.DoEvents();
		}

		static Point Inside(IContextMenuItem item)
		{
			// 30 pixels in from the item's left edge and halfway down, which lands on the item's
			// text area.
			return new Point(item.Location.X + 30, item.Location.Y + item.Height / 2);
		}

		[Fact]
		public void MenuShowsSubCommandsAndClickReportsOne()
		{
			CommandCollection commands = CommandResources.Create();
			List<CommandsEventArgs> clicks = new List<CommandsEventArgs>();
			using (Form form = new Form())
			{
				var menu = Show(form, commands, 1005, (s, e) => clicks.Add(e));
				Assert.True(menu.Visible);
				// The menu's top is at or below the owner's bottom edge in screen coordinates.
				Assert.True(menu.Top >= form.Controls[0].PointToScreen(Point.Empty).Y + form.Controls[0].Height);
				// Align's separator makes no item of its own; it flags the item after it.
				Assert.Equal(new[] { 1002, 1003, 1004 }, menu.MenuItems.Select(i => i.ID));
				Assert.Equal(new[] { false, false, true }, menu.MenuItems.Select(i => i.AfterSeparator));

				IContextMenuItem center = menu.MenuItems[1];
				using (Bitmap bitmap = new Bitmap(menu.Width, menu.Height))
				{
					menu.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));
					// The image is centred in the side gradient, and Center uses slot 2, which is
					// blue.
					Point image = new Point(2 + ContextMenu.SideGradientSize / 2, center.Location.Y + center.Height / 2);
					Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(image.X, image.Y).ToArgb());
					int dark = 0;
					// Counts dark pixels to the right of the gradient as a sign that text was
					// drawn; more than ten are required.
					for (int x = ContextMenu.SideGradientSize + 6; x < center.Width; x++)
						for (int y = center.Location.Y; y < center.Location.Y + center.Height; y++)
							if (bitmap.GetPixel(x, y).GetBrightness() < 0.3f)
								dark++;
					Assert.True(dark > 10);
				}

				Mouse(menu, "OnMouseMove", Inside(center));
				Assert.Equal(DrawItemCmdState.Highlighted, center.State);

				// Mouse-up closes the menu and reports the group head 1002 with nID2 1, and Center
				// ends up checked.
				Mouse(menu, "OnMouseUp", Inside(center));
				Assert.False(menu.Visible);
				Assert.Equal(1002, clicks.Single().nID);
				Assert.Equal(1, clicks.Single().nID2);
				Assert.NotEqual(CommandStates.None, commands[1003].State & CommandStates.Checked);
			}
		}

		[Fact]
		public void MenuHasTitleAndScrollButtons()
		{
			CommandCollection commands = CommandResources.Create();
			using (Form form = new Form())
			{
				var menu = Show(form, commands, 1009, null);
				// Many's FixedMenuSize of 2 leaves two items visible, and the first one starts
				// below the space kept for the up button.
				Assert.Equal(2, menu.MenuItems.Count(i => i.Visible));
				Assert.True(menu.MenuItems[0].Location.Y >= ContextMenu.ScrollButtonSpace);

				// A click just above the bottom separation hits the down button and scrolls by one
				// item.
				Mouse(menu, "OnMouseUp", new Point(10, menu.Height - ContextMenu.BottomSeparation - 2));
				Assert.False(menu.MenuItems[0].Visible);
				Assert.True(menu.MenuItems[2].Visible);
				menu.Close();

				// A title moves the items down by at least 20 pixels.
				menu = Show(form, commands, 1005, null, "Align");
				Assert.Equal("Align", menu.Title);
				Assert.True(menu.MenuItems[0].Location.Y >= 20);
				menu.Close();
			}
		}

		[Fact]
		public void TitledMenuScrollsLikeUntitled()
		{
			CommandCollection commands = CommandResources.Create();
			using (Form form = new Form())
			{
				var menu = Show(form, commands, 1009, null, "Many");
				// Many's entries are 1000, 1001, 1003, 1004 and 1007. Two are visible, and one
				// scroll step shows 1001 and 1003.
				Assert.Equal(new[] { 1000, 1001 }, menu.MenuItems.Where(i => i.Visible).Select(i => i.ID));
				Assert.True(menu.MenuItems[0].Location.Y >= 20 + ContextMenu.ScrollButtonSpace);

				Mouse(menu, "OnMouseUp", new Point(10, menu.Height - ContextMenu.BottomSeparation - 2));
				Assert.Equal(new[] { 1001, 1003 }, menu.MenuItems.Where(i => i.Visible).Select(i => i.ID));
				menu.Close();
			}
		}

		[Fact]
		public void DownButtonPaintsInPlaceOnPartialRepaint()
		{
			CommandCollection commands = CommandResources.Create();
			using (Form form = new Form())
			{
				var menu = Show(form, commands, 1009, null);
				using (Bitmap bitmap = new Bitmap(menu.Width, menu.Height))
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					// Repaints only the bottom 20 rows. The sampled point is the centre column,
					// three pixels into the down button, and it must show the ControlDark arrow
					// colour there.
					typeof(ContextMenu).GetMethod("OnPaint", BindingFlags.Instance | BindingFlags.NonPublic)
						.Invoke(menu, new object[] { new PaintEventArgs(g, new Rectangle(0, menu.Height - 20, menu.Width, 20)) });
					Point arrow = new Point(3 + (menu.Width - 7) / 2, menu.Height - ContextMenu.BottomSeparation - ContextMenu.ScrollButtonHeight + 3);
					Assert.Equal(SystemColors.ControlDark.ToArgb(), bitmap.GetPixel(arrow.X, arrow.Y).ToArgb());
				}
				menu.Close();
			}
		}

		[Fact]
		public void OutsideClickOwnerMoveAndHideClose()
		{
			CommandCollection commands = CommandResources.Create();
			using (Form form = new Form())
			{
				var menu = Show(form, commands, 1005, null);
				// Moves the cursor well outside the menu before the form click, so the click
				// counts as outside and closes the menu.
				Cursor.Position = new Point(menu.Right + 50, menu.Bottom + 50);
				Mouse(form, "OnMouseClick", Point.Empty);
				Assert.False(menu.Visible);

				menu = Show(form, commands, 1005, null);
				// Moving the owner's form closes the menu.
				form.Location = new Point(40, 40);
				Application.DoEvents();
				Assert.False(menu.Visible);

				menu = Show(form, commands, 1005, null);
				// Hiding the owner closes the menu.
				form.Controls[0].Visible = false;
				Application.DoEvents();
				Assert.False(menu.Visible);
			}
		}

		// A menu closed otherwise than by hiding its owner no longer hangs on the owner's
		// VisibleChanged.
		[Fact]
		public void ClosedMenuIsNotKeptByItsOwner()
		{
			CommandCollection commands = CommandResources.Create();
			using (Form form = new Form())
			{
				// The menu is shown and closed in a method that is not inlined, so no local
				// variable in this frame keeps the menu alive.
				WeakReference closed = ShowAndCloseOutside(form, commands);
				Show(form, commands, 1005, null).Close();
				// After a full collection, a dead weak reference shows nothing still holds the
				// closed menu.
				GC.Collect();
				GC.WaitForPendingFinalizers();
				Assert.False(closed.IsAlive);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static WeakReference ShowAndCloseOutside(Form form, CommandCollection commands)
		{
			var menu = Show(form, commands, 1005, null);
			Cursor.Position = new Point(menu.Right + 50, menu.Bottom + 50);
			Mouse(form, "OnMouseClick", Point.Empty);
			return new WeakReference(menu);
		}

		[Fact]
		public void PanelShowsAloneOrBesideItems()
		{
			CommandCollection commands = CommandResources.Create();
			using (Form form = new Form())
			{
				// A command that names a control type shows only the panel. The panel sits inside
				// a container in the menu, its owner is the button, and its context is the panel
				// itself because no context was passed.
				var menu = Show(form, commands, 1006, null);
				MenuPanel panel = MenuPanel.Last;
				Assert.True(menu.DisplaySubControlOnly);
				Assert.Same(menu, panel.Parent.Parent);
				Assert.Same(form.Controls[0], panel.Owner);
				Assert.Same(panel, panel.Context);
				menu.Close();
				// Closing the menu reaches the panel's OnClosed.
				Assert.True(panel.Closed);

				// Tools lists 1000, 1006 and 1007. Its SelectedItemIndex records 1006, the panel
				// starts to the right of the items, and the menu is wide enough for both.
				menu = Show(form, commands, 1008, null);
				panel = MenuPanel.Last;
				IContextMenuItem item = menu.MenuItems.Single(i => i.ID == 1006);
				Assert.Same(item, panel.MenuItem);
				Assert.Equal(1006, commands[1008].SelectedItemIndex);
				Assert.True(panel.Parent.Left >= item.Width);
				Assert.True(menu.Width >= item.Width + panel.Width);
				menu.Close();
			}
		}

		[Fact]
		public void MeasureAndOwnerDrawReachHandlers()
		{
			CommandCollection commands = CommandResources.Create();
			ICommandCollection cc = commands;
			CommandCollection.CmdUI = new CommandUI();
			List<IContextMenuItem> items = new List<IContextMenuItem>();
			((ICommand)commands[1008]).FillMenuSubItems(cc, items, null, false, null, null);
			Assert.Equal(GraphicsEx.LogicalToScreen(18), items[0].Height);

			DrawItemCmdEventArgs drawn = null;
			RenderItemCmdEventArgs rendered = null;
			// The MeasureItem handler sets the height only for the owner-drawn 1007, which is
			// third in Tools.
			cc.MeasureItem += (s, e) => e.ItemHeight = 30;
			cc.DrawItem += (s, e) => drawn = e;
			cc.RenderItem += (s, e) => rendered = e;
			items.Clear();
			((ICommand)commands[1008]).FillMenuSubItems(cc, items, null, false, null, null);
			Assert.Equal(30, items[2].Height);

			using (Bitmap bitmap = new Bitmap(100, 30))
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				// Painting the plain item raises no DrawItem. Painting the owner-drawn item raises
				// DrawItem with its id and the paint bounds, and RenderItem with index 7 and its
				// place 2 in Tools.
				items[0].OnPaint(new PaintEventArgs(g, new Rectangle(0, 0, 100, 30)));
				Assert.Null(drawn);
				items[2].OnPaint(new PaintEventArgs(g, new Rectangle(0, 0, 100, 30)));
			}
			Assert.Equal(1007, drawn.Param);
			Assert.Equal(new Rectangle(0, 0, 100, 30), drawn.Bounds);
			Assert.Equal(7, rendered.Index);
			Assert.Equal(2, rendered.SubIndex);
		}
	}
}

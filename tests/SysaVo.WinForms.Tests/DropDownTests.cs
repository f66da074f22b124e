/*
 * Tests DropDownImageButton and the DropDownForm panel it opens. The tests cover the grid of
 * options, selection by click, index and value, scrolling past a height limit, closing on
 * deactivation, and painting. The helpers show the button at fixed points, click it and take the
 * newest open DropDownForm as its panel, and call protected methods through reflection. Deactivate
 * sends activation messages straight to WndProc.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SysaVo.WinForms.Internal;
using SysaVo.WinForms.Internal.UI;
using Xunit;

namespace SysaVo.WinForms.Tests
{
	public class DropDownTests
	{
		static DropDownImageButton ShowButton(Form form, int count)
		{
			DropDownImageButton button = new DropDownImageButton();
			// Three per row, so seven options fill three rows.
			button.ItemsPerRow = 3;
			button.Location = new Point(10, 10);
			for (int i = 0; i < count; i++)
				button.Items.Add(new DropDownButtonOption { Image = new Bitmap(16, 16), Text = "Option " + i, Value = i });
			form.Controls.Add(button);
			form.StartPosition = FormStartPosition.Manual;
			form.Location = new Point(100, 100);
			form.Show();
			Application.DoEvents();
			return button;
		}

		static DropDownForm OpenPanel(DropDownImageButton button)
		{
			button.PerformClick();
			Application.DoEvents();
			return Application.OpenForms.OfType<DropDownForm>().Last();
		}

		static void Invoke(Control target, string method, params object[] args)
		{
			// The method is found by the runtime types of the arguments, so these must match the
			// parameter types exactly.
			target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(target, args);
			Application.DoEvents();
		}

		/// <summary>
		/// Sends the form what a window manager sends when the form is active and then another
		/// window becomes active (Xvfb runs none).
		/// </summary>
		static void Deactivate(Form form)
		{
			foreach (int state in new[] { 1 /* WA_ACTIVE */, 0 /* WA_INACTIVE */ })
			{
				Message m = Message.Create(form.Handle, 0x0006 /* WM_ACTIVATE */, (IntPtr)state, IntPtr.Zero);
				// Calls WndProc directly, so the message is handled at once and not queued.
				typeof(Form).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { m });
			}
			Application.DoEvents();
		}

		[Fact]
		public void ClickOpensGridPanelAndOptionClickSelects()
		{
			using (Form form = new Form())
			{
				DropDownImageButton button = ShowButton(form, 7);
				int changed = 0;
				button.SelectedValueChanged += delegate { changed++; };

				DropDownForm panel = OpenPanel(button);
				Assert.True(panel.Visible);
				// The panel opens right under the button, which is 23 pixels high.
				Assert.Equal(button.PointToScreen(new Point(0, 23)), panel.Location);
				// The button shows the checked highlight while the panel is open and goes back to
				// Control after a choice.
				Assert.Equal(ProfessionalColors.ButtonCheckedHighlight, button.BackColor);
				DropDownButtonItem[] items = panel.Controls[0].Controls.OfType<DropDownButtonItem>().ToArray();
				Size cell = items[0].Size;
				// Item 4 sits in row 4 / 3 = 1 and column 4 % 3 = 1, one cell right of the first
				// item and one cell down.
				Assert.Equal(new Point(cell.Width, cell.Height), items[4].Location);
				// Seven items fill three rows, so the panel is three cells wide and three cells
				// high plus 6.
				Assert.Equal(new Size(cell.Width * 3, cell.Height * 3 + 6), panel.Size);

				// Clicking an option sets its value, raises the event once, takes its image for
				// the button and disposes the panel.
				Invoke(items[4], "OnClick", EventArgs.Empty);
				Assert.Equal(4, button.SelectedValue);
				Assert.Equal(1, changed);
				Assert.Same(button.Items[4].Image, button.ButtonImage);
				Assert.True(panel.IsDisposed);
				Assert.Equal(SystemColors.Control, button.BackColor);
			}
		}

		[Fact]
		public void PanelPastMaxHeightScrolls()
		{
			using (Form form = new Form())
			{
				DropDownForm panel = OpenPanel(ShowButton(form, 30));
				// Thirty options make ten rows. The height stops at 200 and the inner panel
				// scrolls.
				Assert.Equal(200, panel.Height);
				Assert.True(((ScrollableControl)panel.Controls[0]).AutoScroll);
				panel.Close();
			}
		}

		[Fact]
		public void PanelClosesOnDeactivateUnlessInnerFormOpen()
		{
			using (Form form = new Form())
			{
				DropDownForm panel = OpenPanel(ShowButton(form, 3));
				Deactivate(panel);
				Assert.True(panel.IsDisposed);
			}

			// A panel opened from a button inside another DropDownForm keeps the outer form open
			// while the inner one is open. Once the inner one closes, deactivation closes the
			// outer form.
			using (DropDownForm outer = new DropDownForm())
			{
				DropDownImageButton button = ShowButton(outer, 3);
				DropDownForm inner = OpenPanel(button);
				Assert.NotSame(outer, inner);
				Deactivate(outer);
				Assert.True(outer.Visible);
				inner.Close();
				Deactivate(outer);
				Assert.True(outer.IsDisposed);
			}
		}

		[Fact]
		public void SelectionFromCodeAndUnknownClears()
		{
			using (DropDownImageButton button = new DropDownImageButton())
			{
				button.Items.Add(new DropDownButtonOption { Text = "a", Value = "A" });
				button.Items.Add(new DropDownButtonOption { Text = "b", Value = "B" });
				int changed = 0;
				button.SelectedValueChanged += delegate { changed++; };

				// Each of the five assignments below raises the event. Index 5 and value "Z" match
				// no option, so the selection clears.
				button.SelectedIndex = 1;
				Assert.Equal("B", button.SelectedValue);
				button.SelectedValue = "A";
				Assert.Equal(0, button.SelectedIndex);
				button.SelectedIndex = 5;
				Assert.Null(button.SelectedValue);
				button.SelectedValue = "A";
				button.SelectedValue = "Z";
				Assert.Equal(-1, button.SelectedIndex);
				Assert.Equal(5, changed);
			}
		}

		[Fact]
		public void ButtonKeepsHeightAndPaintsArrow()
		{
			using (DropDownImageButton button = new DropDownImageButton())
			{
				// The height stays 23 whatever height is asked for. The arrow is drawn 8 pixels
				// from the right edge on the middle row.
				button.SetBounds(0, 0, 60, 50);
				Assert.Equal(23, button.Height);
				using (Bitmap bitmap = new Bitmap(60, 23))
				{
					button.DrawToBitmap(bitmap, new Rectangle(0, 0, 60, 23));
					Assert.Equal(SystemColors.ControlText.ToArgb(), bitmap.GetPixel(60 - 8, 11).ToArgb());
				}
			}
		}

		[Fact]
		public void TextStaysInPlaceOnPartialRepaint()
		{
			using (DropDownImageButton button = new DropDownImageButton())
			{
				button.Items.Add(new DropDownButtonOption { Text = "Option", Value = 1 });
				button.SelectedIndex = 0;
				// Gives the first row with any drawn pixel. Clipping to the lower half must not
				// move the text.
				Func<Rectangle, int> top = clip =>
				{
					using (Bitmap bitmap = new Bitmap(120, 23))
					{
						using (Graphics g = Graphics.FromImage(bitmap))
							button.GetType().GetMethod("DrawInnerImage", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(button, new object[] { g, new Rectangle(5, 4, 97, 15), clip });
						return Enumerable.Range(0, 23).First(y => Enumerable.Range(0, 120).Any(x => bitmap.GetPixel(x, y).A != 0));
					}
				};
				Assert.Equal(top(new Rectangle(0, 0, 120, 23)), top(new Rectangle(0, 12, 120, 11)));
			}
		}

		[Fact]
		public void ItemSizesFromImageAndText()
		{
			DropDownButtonItem image = new DropDownButtonItem(new DropDownButtonOption { Image = new Bitmap(16, 16) });
			// An image alone gives 4 + 16 + 8 wide and 8 + 16 high; adding text makes the item
			// more than 20 pixels wider.
			Assert.Equal(new Size(4 + 16 + 8, 8 + 16), image.Size);
			DropDownButtonItem both = new DropDownButtonItem(new DropDownButtonOption { Image = new Bitmap(16, 16), Text = "Option" });
			Assert.True(both.Width > image.Width + 20);
			Assert.True(both.Height >= image.Height);
		}
	}
}

/*
 * A menu panel of four colour buttons side by side. A click on a button closes the menu that hosts
 * the panel and raises the static ColourPicked event with that button's colour as the sender. Its
 * IMenuControl members do nothing, except RequiredSize, which fits the row of swatches.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Demo
{
	/// <summary>
	/// The panel that the "Colour" command's menu shows: a click on a swatch reports the colour.
	/// </summary>
	public class ColorPanel : UserControl, IMenuControl
	{
		private static readonly Color[] Colors = { Color.Red, Color.Green, Color.Blue, Color.Orange };

		public ColorPanel()
		{
			for (int i = 0; i < Colors.Length; i++)
			{
				Button swatch = new Button();
				swatch.BackColor = Colors[i];
				// Swatches are 24 pixels square on a 28-pixel step, starting 4 in, so the third
				// one (i = 2) spans x 60 to 84.
				swatch.SetBounds(4 + 28 * i, 4, 24, 24);
				// The colour is read from the clicked button rather than captured from the loop,
				// so each handler reports its own swatch.
				swatch.Click += delegate(object sender, EventArgs e)
				{
					ContextMenu.Close();
					if (ColourPicked != null)
						ColourPicked(((Button)sender).BackColor, EventArgs.Empty);
				};
				Controls.Add(swatch);
			}
		}

		/// <summary>Raised with the colour clicked as the sender.</summary>
		public static event EventHandler ColourPicked;

		public bool ShouldShow(object context) { return true; }
		public void InitializeSubControls() { }
		public object Owner { get; set; }
		public void Reset() { }
		public IContextMenuItem MenuItem { get; set; }
		public void LoadContext(object context) { }
		public void OnClosed(EventArgs e) { }
		public void SetLocation(Point location) { }
		public new Internal.ContextMenu ContextMenu { get; set; }
		/// <summary>
		/// Matches the swatch layout: four swatches need 4 + 28 * 4 = 116 pixels of width, and a
		/// height of 32 leaves 4 pixels above and below each 24-pixel swatch.
		/// </summary>
		public Size RequiredSize { get { return new Size(4 + 28 * Colors.Length, 32); } }
		public int CommandId { get; set; }
		public bool HasDependantWindows { get { return false; } }
	}
}

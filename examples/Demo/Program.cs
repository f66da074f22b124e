/*
 * Builds an in-memory resource set that describes seven commands, hands it to a command collection
 * and runs a form that exercises it. BuildResources writes a binary "Commands" block with a count,
 * an offset table and one record per command, then a five-slot image strip and one text per
 * command keyed by its index. The form makes one button per command. Commands with sub items or a
 * panel type open a menu, and all other commands are pushed directly. The collection's
 * CommandEvent and CommandChange are printed in a status label. A colour drop-down and a markup
 * template whose size a slider sets sit below.
 */
using System;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using SysaVo.WinForms.Internal;
using SysaVo.WinForms.Internal.UI;
using SysaVo.WinForms.Internal.Vector;

namespace SysaVo.WinForms.Demo
{
	/// <summary>
	/// The library's example: a window with a button per command, a drop-down of colours and a
	/// painted markup template whose binding a slider sets.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// The first command id passed to Init; with seven records the id range handed over is 1000
		/// to 1006.
		/// </summary>
		private const int MinId = 1000;

		// Text, style, parent record, control type and sub records of each command.
		private static readonly object[][] Records =
		{
			new object[] { "Hello", CommandStyles.None, -1, "", new int[0] },
			new object[] { "Bold", CommandStyles.TwoState, -1, "", new int[0] },
			new object[] { "Left", CommandStyles.GroupHead, 5, "", new int[0] },
			new object[] { "Center", CommandStyles.Group, 5, "", new int[0] },
			new object[] { "Right", CommandStyles.Group, 5, "", new int[0] },
			new object[] { "Align", CommandStyles.None, -1, "", new[] { 2, 3, -1, 4 } },
			new object[] { "Colour", CommandStyles.None, -1, "SysaVo.{0}.Demo.ColorPanel, SysaVo.{0}.Demo", new int[0] },
		};

		/// <summary>
		/// Windows Forms needs a single-threaded apartment for its message loop and menus.
		/// </summary>
		[STAThread]
		public static void Main()
		{
			Application.EnableVisualStyles();
			// CmdUI is set through the type, so it is a static setting shared by every collection,
			// and it is set before this collection is built.
			CommandCollection.CmdUI = new CommandUI();
			// Init is called through ICommandCollection; the image width of 16 matches the strip's
			// 16-pixel slots, and the range ends at 1000 + 7 - 1 = 1006.
			CommandCollection commands = new CommandCollection();
			((ICommandCollection)commands).Init(BuildResources(), 16, MinId, MinId + Records.Length - 1, 5000);
			Application.Run(new DemoForm(commands));
		}

		/// <summary>
		/// The "Commands" records (count, offsets, then per record style, state, image slot,
		/// parent, fixed menu size, control type and sub records), an "Image" strip and the texts.
		/// </summary>
		private static ResourceSet BuildResources()
		{
			MemoryStream records = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(records);
			// The header holds the record count, then four zero bytes per record that reserve the
			// offset table, since offsets are known only after the records are written.
			writer.Write(Records.Length);
			writer.Write(new byte[4 * Records.Length]);
			int[] offsets = new int[Records.Length];
			for (int i = 0; i < Records.Length; i++)
			{
				// Each offset is a byte position from the start of the stream, past the 4-byte
				// count and the 28-byte table, so the first record starts at 4 + 4 * 7 = 32.
				offsets[i] = (int)records.Position;
				writer.Write((int)(CommandStyles)Records[i][1]);
				// Only record 2, Left, the head of the alignment group, starts checked.
				writer.Write(i == 2 ? (int)CommandStates.Checked : 0);
				// The first five records take image slots 0 to 4 of the strip; Align and Colour
				// get -1.
				writer.Write(i < 5 ? i : -1);
				writer.Write((int)Records[i][2]);
				// The fixed menu size is -1 for every record, which ICommand documents as no
				// scroll limit.
				writer.Write(-1);
				// BinaryWriter prefixes the string with its length; Colour's type name keeps its
				// {0} as written, and the other records write an empty string.
				writer.Write((string)Records[i][3]);
				// Sub records go out as a count and then the entries: Align's 2, 3, -1, 4 lists
				// Left and Center, a separator, then Right, as FillMenuSubItems turns a negative
				// entry into a separator.
				int[] subs = (int[])Records[i][4];
				writer.Write(subs.Length);
				foreach (int sub in subs)
					writer.Write(sub);
			}
			// Rewinds to byte 4, just after the count, so the loop below overwrites the zero
			// placeholders with the real offsets.
			records.Position = 4;
			foreach (int offset in offsets)
				writer.Write(offset);

			// Five 16-by-16 slots sit side by side; slot i holds a circle coloured (60i, 100, 255
			// - 50i), so slot 4 is (240, 100, 55).
			Bitmap strip = new Bitmap(16 * 5, 16);
			using (Graphics g = Graphics.FromImage(strip))
				for (int i = 0; i < 5; i++)
					g.FillEllipse(new SolidBrush(Color.FromArgb(60 * i, 100, 255 - 50 * i)), 16 * i + 2, 2, 12, 12);

			MemoryStream stream = new MemoryStream();
			ResourceWriter resources = new ResourceWriter(stream);
			// The record block is stored as one byte array, and each text goes under its record
			// index as a string key, "0" to "6".
			resources.AddResource("Commands", records.ToArray());
			resources.AddResource("Image", strip);
			for (int i = 0; i < Records.Length; i++)
				resources.AddResource(i.ToString(), (string)Records[i][0]);
			resources.Generate();
			// Generate has written the whole set; the stream is rewound so the reader starts at
			// its beginning.
			stream.Position = 0;
			return new ResourceSet(new ResourceReader(stream));
		}
	}

	/// <summary>
	/// A test window: a row of command buttons, a status line for command events, a colour
	/// drop-down and a painted badge that a slider resizes.
	/// </summary>
	internal sealed class DemoForm : Form
	{
		private readonly CommandCollection commands;
		private readonly Label status = new Label();
		private readonly DataTemplate template;
		private readonly Panel badge = new Panel();
		/// <summary>
		/// True when the last message shown came from CommandChange, so the next message is
		/// appended to it rather than replacing it.
		/// </summary>
		private bool changeShown;

		public DemoForm(CommandCollection commands)
		{
			this.commands = commands;
			Text = "SysaVo WinForms example";
			ClientSize = new Size(520, 260);
			ICommandCollection cc = commands;
			cc.CommandEvent += delegate(object sender, CommandsEventArgs e) { Show("CommandEvent", e); };
			cc.CommandChange += delegate(object sender, CommandsEventArgs e) { Show("CommandChange", e); };
			// ColourPicked passes the colour as its sender, which is why the first argument is
			// cast to Color.
			ColorPanel.ColourPicked += delegate(object colour, EventArgs e) { status.Text = "Colour panel: " + ((Color)colour).Name; };

			// Buttons are 68 wide on a 72-pixel step, so the seventh (index 6) spans x 442 to 510,
			// inside the 520-wide client area.
			for (int index = 0; index < commands.Count; index++)
			{
				ICommand command = cc.GetCommandFromIndex(index);
				Button button = new Button();
				button.Text = command.Text;
				// The command is stored in Tag so the one shared Click handler can find it.
				button.Tag = command;
				button.SetBounds(10 + 72 * index, 10, 68, 28);
				button.Click += OnCommandButton;
				Controls.Add(button);
			}

			status.SetBounds(10, 48, 500, 20);
			status.Text = "Push a command";
			Controls.Add(status);

			DropDownImageButton colours = new DropDownImageButton();
			colours.ItemsPerRow = 3;
			foreach (Color colour in new[] { Color.Red, Color.Green, Color.Blue, Color.Gold, Color.Purple })
			{
				Bitmap swatch = new Bitmap(16, 16);
				using (Graphics g = Graphics.FromImage(swatch))
					g.Clear(colour);
				DropDownButtonOption option = new DropDownButtonOption();
				option.Image = swatch;
				option.Value = colour;
				colours.Items.Add(option);
			}
			colours.SelectedValueChanged += delegate { status.Text = "Colour: " + colours.SelectedValue; };
			colours.Location = new Point(10, 80);
			Controls.Add(colours);

			// Badge.xml is read from the program's folder while the form is built;
			// File.ReadAllText throws here if the file is absent.
			template = new DataTemplate(File.ReadAllText(Path.Combine(Application.StartupPath, "Badge.xml")), null);
			// The size starts at 30, the same value the slider starts at below.
			template.Bindings["Size"].Value = 30f;
			badge.SetBounds(10, 120, 200, 80);
			badge.Paint += PaintBadge;
			Controls.Add(badge);
			TrackBar size = new TrackBar();
			size.SetBounds(220, 130, 200, 40);
			size.Minimum = 10;
			size.Maximum = 60;
			size.Value = 30;
			size.ValueChanged += delegate
			{
				// The binding is given a float, so the slider's int is cast; Invalidate makes the
				// badge repaint at the new size.
				template.Bindings["Size"].Value = (float)size.Value;
				badge.Invalidate();
			};
			Controls.Add(size);
		}

		private void PaintBadge(object sender, PaintEventArgs e)
		{
			// The panel's Graphics is wrapped for the template, which is drawn over the whole
			// panel at a scale of 1.
			using (GraphicsEx gx = new GraphicsEx(e.Graphics, false))
				template.Paint(gx, new RectangleF(0, 0, badge.Width, badge.Height), 1f, DataTemplatePaintFlags.None);
		}

		private void OnCommandButton(object sender, EventArgs e)
		{
			Control button = (Control)sender;
			ICommand command = (ICommand)button.Tag;
			ICommandCollection cc = commands;
			// Commands with sub items or a panel type open a menu under the button; every other
			// command is pushed directly, with its events fired.
			if (command.HasMenuSubItems || !string.IsNullOrEmpty(command.ControlTypeName))
			{
				// The menu opens once this click is over: the button's MouseClick that follows the
				// Click would count as a click outside the menu and close it.
				BeginInvoke((MethodInvoker)delegate
				{
					// The menu point is (0, button height), just below the button's left edge.
					cc.ShowCommandMenu(command, command.Index, button, new Point(0, button.Height), null, CommandMenuFlags.None, null, null, null, null);
				});
			}
			else
			{
				cc.PushCommand(button, command.Index, command, true, null);
			}
		}

		private void Show(string what, CommandsEventArgs e)
		{
			// The collection's indexer takes a command id, not an index; the text is left empty
			// when the lookup gives null.
			ICommand command = ((ICommandCollection)commands)[e.nID];
			string text = string.Format("{0}: {1} ({2}), {3}", what, e.nID, command == null ? "" : command.Text, e.nID2);
			// A two-state or group push raises CommandChange and then CommandEvent: both are shown.
			status.Text = changeShown ? status.Text + "; " + text : text;
			changeShown = what == "CommandChange";
		}
	}
}

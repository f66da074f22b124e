/*
 * Builds command resource sets in memory and checks how CommandCollection reads and changes them.
 * Commands come from a binary "Commands" blob the first time they are read. Pushing a command
 * raises command and change events and toggles two-state or group checks. Merging appends commands
 * and image slots, and edits survive a save and load through PersistBinaryWrite and
 * PersistBinaryRead. CommandResources writes a count, an offset table and the records. Create sets
 * the static CmdUI before Init, and record i is read back as id 1000 + i.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using SysaVo.WinForms.Internal;
using Xunit;

namespace SysaVo.WinForms.Tests
{
	/// <summary>
	/// Builds command resources in memory: the "Commands" records, an "Image" strip of 16-pixel slots and the texts "0", "1", ...
	/// </summary>
	static class CommandResources
	{
		/// <summary>
		/// The {0} placeholder is kept as it is; ControlTypeName is expected to equal this exact
		/// string.
		/// </summary>
		public const string PanelType = "SysaVo.{0}.Tests.MenuPanel, SysaVo.WinForms.Tests";
		/// <summary>
		/// Slots are painted in this order, so pixel checks can rely on slot 2 being blue. At most
		/// four slots can be built.
		/// </summary>
		public static readonly Color[] SlotColors = { Color.Red, Color.Lime, Color.Blue, Color.Yellow };

		/// <summary>Record: text, style, state, image slot, parent record, fixed menu size, control type, sub entries.</summary>
		public static object[] R(string text, CommandStyles style = CommandStyles.None, CommandStates state = CommandStates.None, int image = -1, int parent = -1, int fixedSize = -1, string type = "", params int[] subs)
		{
			// Element order matches what Build reads. The text at 0 becomes a string resource and
			// the rest goes into the binary record.
			return new object[] { text, style, state, image, parent, fixedSize, type, subs };
		}

		/// <summary>The standard set, ids 1000-1009 with minId 1000.</summary>
		public static ResourceSet Standard()
		{
			// Three image slots make a 48 by 16 strip. Sub entries and parent values are record
			// indexes, and -1 marks a separator. Parent 5 is the Align record.
			return Build(3,
				R("Open", image: 0),
				R("Bold", CommandStyles.TwoState, image: 1),
				R("Left", CommandStyles.GroupHead, CommandStates.Checked, parent: 5),
				R("Center", CommandStyles.Group, image: 2, parent: 5),
				R("Right", CommandStyles.Group, parent: 5),
				R("Align", subs: new[] { 2, 3, -1, 4 }),
				R("Panel", type: PanelType),
				R("Owner", CommandStyles.OwnerDraw),
				R("Tools", subs: new[] { 0, 6, 7 }),
				R("Many", fixedSize: 2, subs: new[] { 0, 1, 3, 4, 7 }));
		}

		public static ResourceSet Build(int images, params object[][] records)
		{
			MemoryStream commands = new MemoryStream();
			BinaryWriter w = new BinaryWriter(commands);
			// Writes the record count and then a zero placeholder for each record's offset; the
			// placeholders are filled in once all records are written.
			w.Write(records.Length);
			w.Write(new byte[4 * records.Length]);
			int[] offsets = new int[records.Length];
			for (int i = 0; i < records.Length; i++)
			{
				object[] r = records[i];
				// The offset is the record's byte position in the blob. With the ten standard
				// records, the first one starts at 4 + 4 * 10 = 44.
				offsets[i] = (int)commands.Position;
				w.Write((int)(CommandStyles)r[1]);
				w.Write((int)(CommandStates)r[2]);
				w.Write((int)r[3]);
				w.Write((int)r[4]);
				w.Write((int)r[5]);
				// BinaryWriter writes the string with a length prefix, so an empty type name still
				// takes a byte.
				w.Write((string)r[6]);
				int[] subs = (int[])r[7];
				w.Write(subs.Length);
				foreach (int sub in subs)
					w.Write(sub);
			}
			// Seeks back to just after the count and overwrites the placeholders with the real
			// offsets.
			commands.Position = 4;
			foreach (int offset in offsets)
				w.Write(offset);

			// The strip is 16 pixels wide per slot. SlotColors limits images to four.
			Bitmap strip = new Bitmap(16 * images, 16);
			using (Graphics g = Graphics.FromImage(strip))
				for (int i = 0; i < images; i++)
					using (Brush b = new SolidBrush(SlotColors[i]))
						g.FillRectangle(b, 16 * i, 0, 16, 16);

			MemoryStream stream = new MemoryStream();
			ResourceWriter rw = new ResourceWriter(stream);
			rw.AddResource("Commands", commands.ToArray());
			rw.AddResource("Image", strip);
			for (int i = 0; i < records.Length; i++)
				rw.AddResource(i.ToString(), (string)records[i][0]);
			rw.Generate();
			// Rewinds the stream so the reader starts at the generated header.
			stream.Position = 0;
			return new ResourceSet(new ResourceReader(stream));
		}

		public static CommandCollection Create()
		{
			CommandCollection.CmdUI = new CommandUI();
			// Init gets the resource set, 16, the id range 1000 to 1009, and 5000, the id that the
			// merge test shows merged commands start at.
			CommandCollection commands = new CommandCollection();
			((ICommandCollection)commands).Init(Standard(), 16, 1000, 1009, 5000);
			return commands;
		}
	}

	public class CommandTests
	{
		[Fact]
		public void InitReadsCommandsLazily()
		{
			CommandCollection.CmdUI = new CommandUI();
			CommandCollection commands = new CommandCollection();
			((ICommandCollection)commands).Init(CommandResources.Standard(), 16, 1000, 1009, 5000);
			// Reads the private slot array by reflection to show a slot stays null until that
			// command is first read.
			Command[] slots = (Command[])typeof(CommandCollection).GetField("m_commands", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(commands);
			Assert.Null(slots[3]);

			// Reading by id builds the command and caches it in slot id - 1000.
			Command center = commands[1003];
			Assert.Same(center, slots[3]);
			Assert.Equal(1003, center.ID);
			Assert.Equal("Center", center.Text);
			Assert.Equal(CommandStyles.Group, center.Style);
			Assert.Equal(2, center.ImageIndex);
			Assert.Equal(5, center.ParentIndex);
			// Sub entries that were record indexes come back as ids (index + 1000). The -1
			// separator stays -1.
			Assert.Equal(new[] { 1002, 1003, -1, 1004 }, commands[1005].SubCommands);
			Assert.True(commands[1005].HasMenuSubItems);
			Assert.Equal(CommandResources.PanelType, commands[1006].ControlTypeName);
			Assert.Equal(2, commands[1009].FixedMenuSize);
			Assert.Equal(10, commands.Count);
			// Three slots of 16 pixels give 48.
			Assert.Equal(new Size(48, 16), commands.Image.Size);
			// An id past the end of the range gives null.
			Assert.Null(commands[1010]);
		}

		[Fact]
		public void PushRaisesCommandEventAndToggles()
		{
			CommandCollection commands = CommandResources.Create();
			ICommandCollection cc = commands;
			List<CommandsEventArgs> events = new List<CommandsEventArgs>(), changes = new List<CommandsEventArgs>();
			cc.CommandEvent += (s, e) => events.Add(e);
			cc.CommandChange += (s, e) => changes.Add(e);

			// A plain command raises only CommandEvent, and PushCommand returns false.
			Assert.False(cc.PushCommand(this, 0, commands[1000], true, null));
			Assert.Equal(1000, events[0].nID);
			Assert.Empty(changes);

			// A TwoState push toggles Checked, and each toggle raises CommandChange.
			cc.PushCommand(this, 1, commands[1001], true, null);
			Assert.Equal(CommandStates.Checked, commands[1001].State & CommandStates.Checked);
			Assert.Equal(1001, changes[0].nID);
			cc.PushCommand(this, 1, commands[1001], true, null);
			Assert.Equal(CommandStates.None, commands[1001].State & CommandStates.Checked);
			Assert.Equal(2, changes.Count);
		}

		[Fact]
		public void PushInGroupChecksOneMember()
		{
			CommandCollection commands = CommandResources.Create();
			ICommandCollection cc = commands;
			CommandsEventArgs pushed = null, changed = null;
			cc.CommandEvent += (s, e) => pushed = e;
			cc.CommandChange += (s, e) => changed = e;

			// Pushing Right checks it and unchecks the head, Left. The change reports the new
			// member 1004 and the old one 1002. The command event is reported for the head, with 2
			// as the sub value GetGroupHead also gives for Right.
			cc.PushCommand(this, 4, commands[1004], true, null);
			Assert.NotEqual(CommandStates.None, commands[1004].State & CommandStates.Checked);
			Assert.Equal(CommandStates.None, commands[1002].State & CommandStates.Checked);
			Assert.Equal(1004, changed.nID);
			Assert.Equal(1002, changed.nID2);
			Assert.Equal(1002, pushed.nID);
			Assert.Equal(2, pushed.nID2);

			int sub;
			Assert.Equal(1002, cc.GetGroupHead(commands[1004], out sub));
			Assert.Equal(2, sub);

			// Checking Center unchecks Right, and nID2 reports Right as the member that was
			// checked before.
			cc.PushCommand(this, 3, commands[1003], true, null);
			Assert.Equal(CommandStates.None, commands[1004].State & CommandStates.Checked);
			Assert.Equal(1004, changed.nID2);
		}

		[Fact]
		public void MergeAppendsCommandsAndImages()
		{
			CommandCollection commands = CommandResources.Create();
			ICommandCollection cc = commands;
			ResourceSet second = CommandResources.Build(1,
				CommandResources.R("Cut", image: 0),
				CommandResources.R("Edit", subs: new[] { 0 }));

			// Merge returns the first id it gave out. Cut and Edit become 5000 and 5001, so Count
			// becomes 12. Cut's slot 0 becomes slot 3 after the three existing ones, the strip
			// grows to 64 pixels, and the next free id is 5002.
			Assert.Equal(5000, cc.Merge(second, 2));
			Assert.Equal(12, commands.Count);
			Assert.Equal("Cut", commands[5000].Text);
			Assert.Equal(3, commands[5000].ImageIndex);
			Assert.Equal(new[] { 5000 }, commands[5001].SubCommands);
			Assert.Equal(64, commands.Image.Width);
			Assert.Equal(5002, cc.ReserveCommands(1));

			// The appended slot gets index 4 and the strip grows to 80. ReplaceImage then
			// overwrites slot 0, whose centre is (8,8).
			Assert.Equal(4, commands.AppendImage(new Bitmap(16, 16)));
			Assert.Equal(80, commands.Image.Width);
			using (Bitmap green = new Bitmap(16, 16))
			{
				using (Graphics g = Graphics.FromImage(green))
					g.Clear(Color.Lime);
				commands.ReplaceImage(0, green);
			}
			Assert.Equal(Color.Lime.ToArgb(), ((Bitmap)commands.Image).GetPixel(8, 8).ToArgb());

			// The added command takes index 12, after the merged ones. Once it is removed, its id
			// no longer resolves and Count is 12 again.
			Command own = new Command(6000);
			commands.Add(own);
			Assert.Same(own, commands[6000]);
			Assert.Equal(12, own.Index);
			cc.Remove(6000);
			Assert.Null(commands[6000]);
			Assert.Equal(12, commands.Count);
		}

		// Saves the edits, loads them into a new collection and inits it with the same resources.
		static CommandCollection SavedAndLoaded(CommandCollection commands, int maxId)
		{
			// Both sides use the tag "CMDS". The writer is disposed before the stream is rewound
			// and read. Load runs before Init, and Init with the same resources supplies the
			// unedited commands, such as Center.
			MemoryStream stream = new MemoryStream();
			PersistBinaryWrite writer = new PersistBinaryWrite(stream);
			writer.Start(commands, "CMDS");
			((IPersistable)commands).Save(writer);
			writer.Dispose();

			stream.Position = 0;
			CommandCollection loaded = new CommandCollection();
			PersistBinaryRead reader = new PersistBinaryRead(stream);
			reader.Start(loaded, "CMDS");
			((IPersistable)loaded).Load(reader);
			((ICommandCollection)loaded).Init(CommandResources.Standard(), 16, 1000, maxId, 5000);
			return loaded;
		}

		[Fact]
		public void EditsAreSavedAndLoaded()
		{
			CommandCollection commands = CommandResources.Create();
			commands[1000].Text = "Open file";
			commands[1005].SubCommands.Add(1000);
			commands[1001].State |= CommandStates.Checked;
			Assert.Equal(new HashSet<Command> { commands[1000], commands[1001], commands[1005] }, new HashSet<Command>(commands.GetDirtyCommands()));
			// A change to the sub list marks the command with DirtyList as well as Dirty.
			Assert.Equal(CommandStates.Dirty | CommandStates.DirtyList, commands[1005].State);

			CommandCollection loaded = SavedAndLoaded(commands, 1009);

			Assert.Equal("Open file", loaded[1000].Text);
			Assert.Equal(CommandStates.Checked, loaded[1001].State & CommandStates.Checked);
			// The added sub entry is appended after the resource entries and keeps its id.
			Assert.Equal(new[] { 1002, 1003, -1, 1004, 1000 }, loaded[1005].SubCommands);
			Assert.Equal("Center", loaded[1003].Text);
		}

		// With maxId -1 the id range ends at the last resource command, so its edits are saved.
		[Fact]
		public void EditsAreSavedWithAnOpenIdRange()
		{
			CommandCollection.CmdUI = new CommandUI();
			CommandCollection commands = new CommandCollection();
			((ICommandCollection)commands).Init(CommandResources.Standard(), 16, 1000, -1, 5000);
			commands[1000].Text = "Open file";

			CommandCollection loaded = SavedAndLoaded(commands, -1);
			Assert.Equal("Open file", loaded[1000].Text);
		}

		[Fact]
		public void CopyToFillsAnArrayOfCount()
		{
			CommandCollection commands = new CommandCollection();
			Command own = new Command(6000);
			commands.Add(own);
			// A collection that was never given resources holds only the added command, so Count
			// is 1.
			Command[] items = new Command[commands.Count];
			commands.CopyTo(items, 0);
			Assert.Same(own, items[0]);
			Assert.Equal(new[] { own }, new List<Command>(commands));
		}

		[Fact]
		public void DirtyCommandsAreListedOnce()
		{
			CommandCollection commands = CommandResources.Create();
			commands[1000].Text = "Open file";
			commands[1003].Text = "Middle";
			commands[1009].Text = "Several";
			// Dirty commands are listed once each, in id order.
			Assert.Equal(new[] { commands[1000], commands[1003], commands[1009] }, commands.GetDirtyCommands());
		}

		[Fact]
		public void IgnoreDirtyAndSubCommandChecks()
		{
			CommandCollection commands = CommandResources.Create();
			((ICommandCollection)commands).IgnoreDirty = true;
			commands[1000].Text = "Quiet";
			((ICommandCollection)commands).IgnoreDirty = false;
			Assert.Null(commands.GetDirtyCommands());
			Assert.Equal(CommandStates.None, commands[1000].State);

			// Adding a sub entry to a command outside any collection throws
			// InvalidOperationException. An id the collection doesn't know throws
			// ArgumentOutOfRangeException.
			Assert.Throws<InvalidOperationException>(() => new Command(7000).SubCommands.Add(1000));
			Assert.Throws<ArgumentOutOfRangeException>(() => commands[1005].SubCommands.Add(4242));
		}

		[Fact]
		public void DescriptionComesFromDocumentation()
		{
			// The description is looked up by key in the documentation; an unknown key comes back
			// as the key itself.
			Assert.StartsWith("Sets or returns the font", new LocalizedDescriptionAttribute("CommandCollection.Font").Description.Trim());
			Assert.Equal("No.Such", new LocalizedDescriptionAttribute("No.Such").Description);
		}
	}
}

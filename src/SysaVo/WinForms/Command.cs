using System;
using System.Collections.Generic;
using System.IO;

using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms
{
	/// <summary>
	/// A command of a <see cref="CommandCollection"/>: its text, style, state, image and sub commands.
	/// </summary>
	public sealed class Command : ICommand, IPersistable
	{
		private CommandCollection m_owner;
		private int m_index;
		private int m_id;
		private CommandStates m_state;
		private CommandStyles m_style;
		private string m_text;
		private int m_imageIndex;
		private int m_parentIndex;
		private string m_controlTypeName;
		private int m_fixedMenuSize;
		private int m_selectedItemIndex;
		private SubCommandCollection m_subCommands;

		/// <summary>
		/// Initializes a new command with the specified id, for <see cref="CommandCollection.Add"/>.
		/// </summary>
		public Command(int id) : this(null, -1, id)
		{
			m_subCommands = new SubCommandCollection();
		}

		/// <summary>
		/// A blank command that Load fills.
		/// </summary>
		internal Command(CommandCollection owner) : this(owner, -1, 0)
		{
		}

		internal Command(CommandCollection owner, int index, int id)
		{
			m_owner = owner;
			m_index = index;
			m_id = id;
			m_imageIndex = -1;
			m_parentIndex = -1;
			m_fixedMenuSize = -1;
			m_selectedItemIndex = -1;
		}

		/// <summary>
		/// Reads the command at position <paramref name="slot"/> of the collection from record <paramref name="record"/> of the resources.
		/// </summary>
		internal Command(CommandCollection owner, ref ResourceReaderState resources, int slot, int record, int idBase, int imageBase) : this(owner, slot, idBase + record)
		{
			Init(ref resources, record, idBase, imageBase);
		}

		/// <summary>
		/// Reads the command from its record of the "Commands" resource: the record's offset stands at 4 + 4 * record,
		/// the record holds style, state, image slot, parent record, fixed menu size, control type name and the sub entries.
		/// The id is <paramref name="idBase"/> + record; a command with edits (Dirty) keeps them.
		/// </summary>
		internal void Init(ref ResourceReaderState resources, int record, int idBase, int imageBase)
		{
			m_id = idBase + record;
			if ((m_state & CommandStates.Dirty) != 0)
				return;

			BinaryReader reader = resources.GetReader();
			reader.BaseStream.Position = 4 + 4 * record;
			reader.BaseStream.Position = reader.ReadInt32();
			m_style = (CommandStyles)reader.ReadInt32();
			m_state = (CommandStates)reader.ReadInt32();
			int image = reader.ReadInt32();
			m_imageIndex = (image < 0) ? -1 : image + imageBase;
			int parent = reader.ReadInt32();
			// Records of a merged block sit at other positions of the collection than their record number.
			m_parentIndex = (parent < 0) ? -1 : parent + m_index - record;
			m_fixedMenuSize = reader.ReadInt32();
			string typeName = reader.ReadString();
			m_controlTypeName = (typeName.Length == 0) ? null : typeName;
			int count = reader.ReadInt32();
			if (m_subCommands == null)
				m_subCommands = new SubCommandCollection(m_id, m_owner);
			for (int i = 0; i < count; i++)
			{
				int entry = reader.ReadInt32();
				// Negative entries are separators and keep their value.
				m_subCommands.SetOrInsert(i, (entry < 0) ? entry : entry + idBase);
			}
			m_text = resources.GetResourceSet().GetString(record.ToString(m_owner.Culture));
		}

		internal void m_Attach(CommandCollection owner, int index)
		{
			m_owner = owner;
			m_index = index;
			m_subCommands.Commands = owner;
			m_subCommands.CommandId = m_id;
		}

		/// <summary>
		/// Marks the command changed with the given states, when its collection tracks changes.
		/// </summary>
		internal void SetState(CommandStates state)
		{
			if (m_owner != null && m_owner.UpdateDirtyFlags(m_id))
				m_state |= state | CommandStates.Dirty;
		}

		/// <summary>
		/// The position of the command in its collection; -1 when it belongs to none.
		/// </summary>
		public int Index
		{
			get { return m_index; }
		}

		public int ID
		{
			get { return m_id; }
		}

		public CommandStates State
		{
			get { return m_state; }
			set
			{
				m_state = value;
				SetState(CommandStates.Dirty);
			}
		}

		public CommandStyles Style
		{
			get { return m_style; }
		}

		public string Text
		{
			get { return m_text; }
			set
			{
				m_text = value;
				SetState(CommandStates.Dirty);
			}
		}

		/// <summary>
		/// The slot of the command's image in the collection's <see cref="CommandCollection.Image"/>; -1 for none.
		/// </summary>
		public int ImageIndex
		{
			get { return m_imageIndex; }
		}

		public SubCommandCollection SubCommands
		{
			get { return m_subCommands; }
		}

		ISubCommandList ICommand.SubCommands
		{
			get { return m_subCommands; }
		}

		public int ParentIndex
		{
			get { return m_parentIndex; }
		}

		public bool HasMenuSubItems
		{
			get { return m_subCommands != null && m_subCommands.Count > 0; }
		}

		public string ControlTypeName
		{
			get { return m_controlTypeName; }
		}

		public int FixedMenuSize
		{
			get { return m_fixedMenuSize; }
		}

		public int SelectedItemIndex
		{
			get { return m_selectedItemIndex; }
			set { m_selectedItemIndex = value; }
		}

		void ICommand.FillMenuSubItems(ICommandCollection cmdBar, IList<IContextMenuItem> items, CommandEventHandler handler, bool externalHandler, CommandEventHandler handlerSetup, ICommandContext context)
		{
			// An external handler takes the clicks; otherwise they go to the collection's own handler.
			CommandEventHandler clickHandler = externalHandler ? handler : handlerSetup;
			bool afterSeparator = false;
			for (int i = 0; i < m_subCommands.Count; i++)
			{
				int id = m_subCommands[i];
				if (id < 0)
				{
					afterSeparator = true;
					continue;
				}
				int index = cmdBar.GetCommandIndexFromID(id);
				items.Add(new CommandMenuItem(cmdBar, (Command)cmdBar.GetCommandFromIndex(index), i, afterSeparator, clickHandler, context));
				afterSeparator = false;
			}
		}

		#region IPersistable Members

		void IPersistable.Save(IPersistWriter writer)
		{
			writer.Write("Index", m_index);
			// The end marker of a list is only its index.
			if (m_index == -1)
				return;
			writer.Write("ID", m_id);
			writer.WriteEnum("State", (ulong)m_state, typeof(CommandStates));
			writer.WriteEnum("Style", (ulong)m_style, typeof(CommandStyles));
			writer.Write("Text", m_text);
			writer.Write("Image", m_imageIndex);
			writer.Write("ParentIndex", m_parentIndex);
			writer.Write("ControlTypeName", m_controlTypeName);
			writer.Write("FixedMenuSize", m_fixedMenuSize);
			writer.WriteObject("SubCommands", m_subCommands, typeof(SubCommandCollection));
		}

		void IPersistable.Load(IPersistReader reader)
		{
			bool found;

			reader.Read("Index", ref m_index);
			if (m_index == -1)
				return;
			reader.Read("ID", ref m_id);
			ulong value = reader.ReadEnum("State", typeof(CommandStates), out found);
			if (found)
				m_state = (CommandStates)value;
			value = reader.ReadEnum("Style", typeof(CommandStyles), out found);
			if (found)
				m_style = (CommandStyles)value;
			reader.Read("Text", ref m_text);
			reader.Read("Image", ref m_imageIndex);
			reader.Read("ParentIndex", ref m_parentIndex);
			reader.Read("ControlTypeName", ref m_controlTypeName);
			reader.Read("FixedMenuSize", ref m_fixedMenuSize);
			m_subCommands = new SubCommandCollection(m_id, m_owner);
			reader.ReadObject("SubCommands", m_subCommands, typeof(SubCommandCollection), out found);
		}

		#endregion
	}
}

using System.Collections.Generic;
using System.Collections;
using SysaVo.WinForms.Internal;
using System;

namespace SysaVo.WinForms
{
    /// <summary>
    /// Enumerates the commands stored in a command collection.
    /// </summary>
    internal sealed class CommandCollectionEnumerator : IEnumerator<Command>
    {
        private int m_index;
        private CommandCollection m_commands;

        public CommandCollectionEnumerator(CommandCollection commands)
        {
            m_commands = commands;
            // Starts before the first entry, so the first MoveNext moves to position 0.
            m_index = -1;
        }

        Command IEnumerator<Command>.Current
        {
            // Current calls GetOrCreateCommand with the position, so reading it before the first
            // MoveNext passes -1 and reading it past the end passes Count.
            get { return m_commands.GetOrCreateCommand(m_index); }
        }

        public bool MoveNext()
        {
            m_index++;
            // Count is read on every call, so commands added or removed while enumerating change
            // where the loop stops.
            return m_index < m_commands.Count;
        }

        public void Reset()
        {
            m_index = -1;
        }

        object IEnumerator.Current
        {
            get { return ((IEnumerator<Command>)this).Current; }
        }

        void IDisposable.Dispose()
        {
        }
    }

    /// <include file='Doc/CommandCollection.xml' path='docs/SubCommandCollection/Class[@name="SubCommandCollection"]/*' />
    public sealed class SubCommandCollection: 
		IList<int>, ICollection, ISubCommandList, IPersistable
    {
		private List<int> m_subIds;
        private int m_selectedIndex;
        private int m_childOf;
		private CommandCollection m_ownerCollection;
		private int m_ownerId;
        
        /// <include file='Doc/CommandCollection.xml' path='docs/SubCommandCollection/ctor[@name="null"]/*' />
        public SubCommandCollection()
        {
			m_subIds = new List<int>();
            m_selectedIndex = -1;
            m_childOf = -1;
        }

        internal SubCommandCollection(int ownerId, CommandCollection ownerCollection) : this()
        {
            m_ownerCollection = ownerCollection;
            m_ownerId = ownerId;
        }

        #region IPersistable Members

        void IPersistable.Save(IPersistWriter writer)
		{
			// Only the ids are saved; SelectedIndex and the prefix count are not kept.
			writer.WriteArray("Items", m_subIds.ToArray(), typeof(int[]), typeof(int));
		}

        void IPersistable.Load(IPersistReader reader)
		{
			bool found;

			int[] ids = (int[])reader.ReadArray("Items", null, typeof(int[]), typeof(int), out found);
			// The list is cleared even when "Items" is missing, so loading without that entry
			// leaves it empty; Load does not mark the owner dirty.
			m_subIds.Clear();
			if (found)
				m_subIds.AddRange(ids);
		}

        #endregion

        /// <summary>
		/// Replaces the value at the specified position, or inserts it
		/// when the position is at or past the end of the collection.
		/// </summary>
		/// <param name="index">The position you intend to set the value into.</param>
		/// <param name="commandId">The command id to set.</param>
		internal void SetOrInsert(int index, int commandId)
		{
			// Only an index equal to Count can be inserted; a larger index makes List.Insert
			// throw.
			if (index >= m_subIds.Count)
			{
				m_subIds.Insert(index, commandId);
				return;
			}
			m_subIds[index] = commandId;
		}

		/// <summary>
		/// Clears the stored ids and makes the first positions
		/// up to the specified count map to their own index.
		/// </summary>
		internal void SetPrefixCount(int commandId)
		{
			// The parameter becomes the prefix length used by the indexer, not an id that is
			// looked up.
			m_childOf = commandId;
			m_subIds.Clear();
			m_selectedIndex = 0;
		}

		/// <summary>
		/// This property will allow you get or set the id
		/// stored in this collection at the specified position
		/// </summary>
		public int this[int n]
		{
			get	
			{
				// -1 means SetPrefixCount was never called, so the stored ids are used; otherwise
				// positions below m_childOf read back as their own index, and the list (cleared by
				// SetPrefixCount) is ignored.
				if (m_childOf == -1)
				{
					if (n < m_subIds.Count)
					{
						return m_subIds[n];
					}
					else
					{
						// Reading past the end yields -1 instead of throwing.
						return -1;
					}
				}
				else if (n < m_childOf)
				{
					return n;
				}
				else
				{
					return -1;
				}
			}
			set
			{
				// The owner is marked before the write, so it is marked even if SetOrInsert
				// throws.
				this.MarkDirty();
				this.SetOrInsert(n, value);
			}
		}

		/// <summary>
		/// The index of the 'selected' id in this collection
		/// when the DropDownList stype is applied.
		/// </summary>
		public int SelectedIndex
		{
			get {return m_selectedIndex;}
			// Clamped to the range 0 to Count - 1; when the list is empty, Count - 1 is -1 and the
			// result is 0, so -1 cannot be set back here.
			set {m_selectedIndex = Math.Max(Math.Min(value, Count - 1), 0);}
		}

        /// <summary>
        /// References the current owner command id.
        /// </summary>
        internal int CommandId
        {
            get { return m_ownerId; }
            set { m_ownerId = value; }
        }

        /// <summary>
        /// References the current owner collection.
        /// </summary>
        internal CommandCollection Commands
        {
            get { return m_ownerCollection; }
            set { m_ownerCollection = value; }
        }

        /// <summary>
        /// Sets property dirty Read to signal
        /// the owner DataBound menus.
        /// </summary>
		void MarkDirty()
        {
            // A collection created with the public constructor has no owner, so edits are not
            // reported to anyone.
            if (m_ownerCollection == null)
                return;

            // This assumes m_ownerId names a command that exists; a missing command would fail on
            // SetState.
            Command cmd = m_ownerCollection[m_ownerId];
            cmd.SetState(CommandStates.DirtyList);
        }

        /// <summary>
		/// Verifies that the owner collection is set and that
		/// the given command id exists in it.
		/// </summary>
		void VerifyChildExists(int index)
		{
			if (m_ownerCollection == null)
				throw new InvalidOperationException("The command must be added to the Commands collection");

			// -1 is let through as a placeholder id without a lookup; any other id must already
			// exist in the owner collection.
			if (index != -1 && m_ownerCollection[index] == null)
				throw new ArgumentOutOfRangeException("commandId");
		}

		#region IList Members

		/// <summary>
		/// Determines the index of the given command id
		/// in this command collection.
		/// </summary>
		public int IndexOf(int commandId)
		{
			int count = m_subIds.Count;
			// Linear scan that returns the first match, so with duplicate ids only the earliest
			// position is found.
			for(int n=0; n<count; n++)
			{
				if (commandId == m_subIds[n])
				{
					return n;
				}
			}
			return -1;
		}

		/// <summary>
		/// This method inserts the given command
		/// id in the specified position.
		/// </summary>
		public void Insert(int index, int commandId)
		{
			// Insert and Add check the id and therefore need an owner; the indexer setter,
			// AddRange and Load skip the check and work without one.
			this.VerifyChildExists(commandId);
			m_subIds.Insert(index, commandId);
            MarkDirty();
        }

		/// <summary>
		/// This method removes the command at the specified position from this
		/// CommandCollection.
		/// </summary>
		public void RemoveAt(int index)
		{
			// Marked first, so an index out of range still flags the owner before List.RemoveAt
			// throws.
			this.MarkDirty();
			m_subIds.RemoveAt(index);
		}
		#endregion
        #region ICollection members
        /// <summary>
        /// This method removes the given command
        /// id from this command collection.
        /// </summary>
        bool ICollection<int>.Remove(int id)
        {
            int pos = this.IndexOf(id);

            if (pos >= 0)
            {
                this.RemoveAt(pos);
                return true;
            }
            return false;
        }
        #endregion
        #region IList members
        /// <summary>
        /// This method indicates whether the command
        /// is present in this collection or not.
        /// </summary>
        public bool Contains(int commandId)
        {
            return this.IndexOf(commandId) >= 0;
        }
        #endregion
        #region ICollection members
        /// <summary>
        /// This method copies the commands currently
        /// stored in this command collection into the
        /// specified array.
        /// This is a fast copy, no checking is made.
        /// </summary>
        public void CopyTo(int[] items, int index)
        {
            m_subIds.CopyTo(items, index);
        }

        /// <summary>
        /// This method removes all command ids from the
        /// command collection.
        /// </summary>
        public void Clear()
        {
            this.MarkDirty();
            m_subIds.Clear();
        }
        #endregion
        #region ICollection and IEnumerable Members
        /// <summary>
        /// This method adds the specified range of command ids into the current
        /// command collection.
        /// </summary>
        public void AddRange(int[] commands)
		{
			m_subIds.AddRange(commands);
			this.MarkDirty();
		}

		/// <summary>
		/// Adds the specified command id into the current
		/// command collection.
		/// </summary>
		public void Add(int commandId)
		{
			this.VerifyChildExists(commandId);
			m_subIds.Add(commandId);
			this.MarkDirty();
		}

		/// <summary>
		/// The number of command ids stored in this collection.
		/// </summary>
		public int Count
		{
			get {return m_subIds.Count;}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			// Both enumerators go over the raw ids and ignore the prefix mapping the indexer
			// applies.
			return m_subIds.GetEnumerator();
		}
		#endregion

		#region IList<int> Members

		IEnumerator<int> IEnumerable<int>.GetEnumerator()
		{
			return m_subIds.GetEnumerator();
		}

		#endregion

		#region ICollection<int> Members

		bool System.Collections.Generic.ICollection<int>.IsReadOnly
		{
			get { return false; }
		}
        #endregion
        #region ICollection members
        /// <summary>
        /// This method copies the commands currently
        /// stored in this command collection into the
        /// specified array.
        ///ARGS:
        /// Array to copy into
        /// Start position
        /// </summary>
        void System.Collections.ICollection.CopyTo(Array array, int start)
        {
            ((ICollection)m_subIds).CopyTo(array, start);
        }
		#endregion

		#region ICollection Members

		bool ICollection.IsSynchronized
		{
			get {return ((ICollection)m_subIds).IsSynchronized;}
		}

		object ICollection.SyncRoot
		{
			get {return ((ICollection)m_subIds).SyncRoot;}
		}
		#endregion
    }
}

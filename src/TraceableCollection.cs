using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// Collection that records its inserts and removals until <see cref="ClearOperations"/>.
	/// </summary>
	public class TraceableCollection<T> : Collection<T>, ITraceableCollection, IIndexableEnumerable
	{
		/// <summary>
		/// The recorded operations in order: <c>true</c> for an insert, <c>false</c> for a removal
		/// of the item at the index.
		/// </summary>
		private readonly List<KeyValuePair<bool, KeyValuePair<int, T>>> operations = new List<KeyValuePair<bool, KeyValuePair<int, T>>>();

		object IIndexableEnumerable.this[int index]
		{
			get { return this[index]; }
		}

		/// <summary>
		/// Undoes the recorded operations, last first, without raising the change notifications.
		/// </summary>
		public void AdjustToOperations()
		{
			for (int i = this.operations.Count - 1; i >= 0; i--)
			{
				KeyValuePair<int, T> operation = this.operations[i].Value;
				if (this.operations[i].Key)
				{
					this.Items.RemoveAt(operation.Key);
				}
				else
				{
					this.Items.Insert(operation.Key, operation.Value);
				}
			}
			this.operations.Clear();
		}

		/// <summary>
		/// Forgets the recorded operations.
		/// </summary>
		public void ClearOperations()
		{
			this.operations.Clear();
		}

		protected override void InsertItem(int index, T item)
		{
			base.InsertItem(index, item);
			this.Record(true, index, item);
		}

		protected override void RemoveItem(int index)
		{
			this.Record(false, index, this[index]);
			base.RemoveItem(index);
		}

		protected override void ClearItems()
		{
			for (int i = this.Count - 1; i >= 0; i--)
			{
				this.Record(false, i, this[i]);
			}
			base.ClearItems();
		}

		private void Record(bool insert, int index, T item)
		{
			this.operations.Add(new KeyValuePair<bool, KeyValuePair<int, T>>(insert, new KeyValuePair<int, T>(index, item)));
		}
	}
}

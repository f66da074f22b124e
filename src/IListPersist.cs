using System.Collections;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// A collection whose items are persisted under index paths instead of in enumeration order.
	/// </summary>
	public interface IListPersist : ICollection
	{
		/// <summary>Gives the index path and the stored item of an enumerated element.</summary>
		void EnumeratedItemToIndex(object item, out int[] indexes, out object position);

		/// <summary>Gives the item stored under an index path.</summary>
		object ItemFromIndex(int[] indexes);

		/// <summary>Stores an item under an index path.</summary>
		void SetItem(int[] indexes, object item);

		/// <summary>Removes all items.</summary>
		void Clear();

		/// <summary>Gives the names of the indexes and their number.</summary>
		int GetIndexes(out string[] names);
	}
}

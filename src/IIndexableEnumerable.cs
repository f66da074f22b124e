using System.Collections;
using System.Collections.Generic;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// An enumerable whose items can also be read by index.
	/// </summary>
	public interface IIndexableEnumerable : IEnumerable
	{
		/// <summary>The item at the index.</summary>
		object this[int index] { get; }
	}

	/// <summary>
	/// A typed enumerable whose items can also be read by index.
	/// </summary>
	public interface IIndexableEnumerable<T> : IEnumerable<T>, IIndexableEnumerable
	{
		/// <summary>The number of items.</summary>
		int Count { get; }

		/// <summary>The item at the index.</summary>
		new T this[int index] { get; }
	}
}

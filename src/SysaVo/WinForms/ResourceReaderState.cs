/*
 * Keeps a resource set, memory stream and binary reader together, each behind a plain getter and
 * setter; the struct itself opens, reads and disposes nothing.
 */
using System.IO;
using System.Resources;

namespace SysaVo.WinForms
{
	/// <summary>
	/// Holds the resource set, stream and reader used while reading resources.
	/// </summary>
	internal struct ResourceReaderState
	{
		private ResourceSet m_resourceSet;
		private MemoryStream m_stream;
		private BinaryReader m_reader;

		internal ResourceSet GetResourceSet()
		{
			return m_resourceSet;
		}

		/// <summary>
		/// As this is a struct, a setter changes only the instance it is called on, so any copy
		/// keeps its old values.
		/// </summary>
		internal void SetResourceSet(ResourceSet resourceSet)
		{
			m_resourceSet = resourceSet;
		}

		internal MemoryStream GetStream()
		{
			return m_stream;
		}

		internal void SetStream(MemoryStream stream)
		{
			m_stream = stream;
		}

		internal BinaryReader GetReader()
		{
			return m_reader;
		}

		internal void SetReader(BinaryReader reader)
		{
			m_reader = reader;
		}
	}
}

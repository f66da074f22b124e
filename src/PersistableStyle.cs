using System;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// Options of a persistent reader or writer.
	/// </summary>
	[Flags]
	public enum PersistableStyle
	{
		/// <summary>No options.</summary>
		None = 0,
		/// <summary>Values already held by the loaded objects are kept and reused.</summary>
		KeepOldValues = 1,
		/// <summary>The format is text that a person can read (elements by name).</summary>
		HumanReadable = 2,
		/// <summary>The stream was written in the Java layout (format version 1).</summary>
		Java = 4
	}
}

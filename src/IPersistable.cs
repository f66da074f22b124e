using System;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// An object that saves and loads its members through a persistent writer and reader.
	/// </summary>
	[CLSCompliant(false)]
	public interface IPersistable
	{
		/// <summary>Writes the members.</summary>
		void Save(IPersistWriter writer);

		/// <summary>Reads the members.</summary>
		void Load(IPersistReader reader);
	}
}

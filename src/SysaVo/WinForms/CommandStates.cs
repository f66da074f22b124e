using System;

namespace SysaVo.WinForms
{
	/// <summary>
	/// The run-time state of a <see cref="Command"/>. Values are bit flags and may be combined.
	/// </summary>
	[Flags]
	public enum CommandStates
	{
		None = 0,
		Checked = 1,
		/// <summary>
		/// The command was edited since it was read from the resources; only such commands are saved.
		/// </summary>
		Dirty = 2,
		/// <summary>
		/// The list of sub commands was edited.
		/// </summary>
		DirtyList = 4
	}
}

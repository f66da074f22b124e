using System.IO;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// An object that holds property managers, its own or those of nested objects, and saves and
	/// restores their set and dirty flags.
	/// </summary>
	public interface IPropertyManagerContainer
	{
		/// <summary>The nested containers, or <c>null</c> when there are none.</summary>
		PropertyManager.ContainerCollection PropertyManagers { get; }

		/// <summary>Writes the flag records at the level and index, and tells whether any property is set or dirty.</summary>
		void ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty);

		/// <summary>Restores the flags from the records written by ResolveNestedProperties.</summary>
		void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations);

		/// <summary>Clears the dirty flags.</summary>
		void ResetDirty();

		/// <summary>Marks the set properties dirty.</summary>
		void MakeSetDirty();
	}
}

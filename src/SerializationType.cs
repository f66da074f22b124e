namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// Which properties a writer saves and a reader expects; a setting of the reader or writer, not
	/// stored in the stream.
	/// </summary>
	public enum SerializationType
	{
		/// <summary>Every property is saved and read.</summary>
		CompatibilityMode,
		/// <summary>Only the properties changed since the last reset of the dirty flags are saved.</summary>
		SerializeDirtyProperties,
		/// <summary>Only the properties that are set are saved.</summary>
		SerializeSetProperties
	}
}

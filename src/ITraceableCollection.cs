namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// A collection that records its inserts and removals, so that a reader keeping old values can
	/// match the stored items to the indexes they had when they were saved.
	/// </summary>
	public interface ITraceableCollection
	{
		/// <summary>Undoes the recorded operations, bringing the items back to their saved indexes.</summary>
		void AdjustToOperations();

		/// <summary>Forgets the recorded operations.</summary>
		void ClearOperations();
	}
}

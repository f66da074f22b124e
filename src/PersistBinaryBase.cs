namespace SysaVo.WinForms.Internal
{
	#region PersistBinaryBase
	/// <summary>
	/// Base class for binary-type persistent savers (eg: to database or to file).
	/// </summary>
	public class PersistBinaryBase : SerializerBase
	{
		/// <summary>
		/// EmptyKey is the key value used when no reference key applies.
		/// </summary>
		protected const long EmptyKey = 0;

		/// <summary>
		/// The tag bytes mark what follows in the binary stream: null, a new object, a
		/// back-reference to one already written, or a collection. Changing these values makes
		/// streams written before the change unreadable.
		/// </summary>
		protected const byte NullTag = 0;
		protected const byte ObjectTag = 1;
		protected const byte ReferenceTag = 2;
		protected const byte CollectionTag = 3;

		/// <summary>
		/// Constructs a new object.
		/// </summary>
		public PersistBinaryBase()
		{
		}

		/// <summary>
		/// Opens the element given by its fully qualified name.
		/// </summary>
		/// <param name="name">The element fully qualified name.</param>
		/// <returns>
		/// <c>true</c> if the specified element was opened; otherwise <c>false</c>.
		/// </returns>
		public virtual bool OpenElement( string name )
		{
			// The base class has no element structure and always reports success. Derived savers
			// override this and CloseElement when their format has nested elements.
			return true;
		}

		/// <summary>
		/// Closes currently opened element, if it is possible.
		/// </summary>
		public virtual void CloseElement()
		{
		}
	}
	#endregion
}

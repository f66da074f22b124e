using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;

namespace SysaVo.WinForms.Internal
{
	#region PersistInit
	/// <summary>
	/// Persist Initializer
	/// </summary>
	[CLSCompliant( false )]
	public sealed class PersistInit : SerializerBase, IPersistReader
	{
		#region Private Fields
		private ObjectIDGenerator references;
		#endregion

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="PersistInit"/> class.
		/// </summary>
		public PersistInit() : this( PersistableStyle.None )
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PersistInit"/> class.
		/// </summary>
		/// <param name="flags">The save persitable style.</param>
		public PersistInit( PersistableStyle flags )
		{
			// The style flags are kept on the base class, where SerializerBase consumers can
			// inspect them. This reader itself never branches on them.
			this.Style = flags;
			// A new map is made per instance, so visited objects are tracked for one walk only.
			// Reusing an instance across walks would skip every object already seen.
			this.references = new ObjectIDGenerator();
		}
		#endregion

		#region Methods
		/// <summary>
		/// Reads a <see cref="byte"/> property.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="value">A reference to the property value.</param>
		/// <returns><c>true</c> if andy value was read; otherwise <c>false</c>.</returns>
		public bool Read( string propertyName, ref byte value )
		{
			// Every typed Read returns false and leaves value untouched, so the caller keeps the
			// default it already holds. The other scalar overloads below follow the same rule.
			return false;
		}

		/// <summary>
		/// Reads a <see cref="bool"/> value.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="value">A reference to the property value.</param>
		/// <returns><c>true</c> if andy value was read; otherwise <c>false</c>.</returns>
		public bool Read( string propertyName, ref bool value )
		{
			return false;
		}

		/// <summary>
		/// Reads a <see cref="short"/> value.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="value">A reference to the property value.</param>
		/// <returns><c>true</c> if andy value was read; otherwise <c>false</c>.</returns>
		public bool Read( string propertyName, ref short value )
		{
			return false;
		}

		/// <summary>
		/// Reads a <see cref="ushort"/> value.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="value">A reference to the property value.</param>
		/// <returns><c>true</c> if andy value was read; otherwise <c>false</c>.</returns>
		[CLSCompliant( false )]
		public bool Read( string propertyName, ref ushort value )
		{
			return false;
		}

		/// <summary>
		/// Reads an <see cref="int"/> value.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="value">A reference to the property value.</param>
		/// <returns><c>true</c> if andy value was read; otherwise <c>false</c>.</returns>
		public bool Read( string propertyName, ref int value )
		{
			return false;
		}

		/// <summary>
		/// Reads an <see cref="uint"/> value.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="value">A reference to the property value.</param>
		/// <returns><c>true</c> if andy value was read; otherwise <c>false</c>.</returns>
		[CLSCompliant( false )]
		public bool Read( string propertyName, ref uint value )
		{
			return false;
		}

		/// <summary>
		/// Reads a <see cref="long"/> value.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="value">A reference to the property value.</param>
		/// <returns><c>true</c> if andy value was read; otherwise <c>false</c>.</returns>
		public bool Read( string propertyName, ref long value )
		{
			return false;
		}

		/// <summary>
		/// Reads a <see cref="ulong"/> value.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="value">A reference to the property value.</param>
		/// <returns><c>true</c> if andy value was read; otherwise <c>false</c>.</returns>
		[CLSCompliant( false )]
		public bool Read( string propertyName, ref ulong value )
		{
			return false;
		}

		/// <summary>
		/// Reads a <see cref="double"/> value.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="value">A reference to the property value.</param>
		/// <returns><c>true</c> if andy value was read; otherwise <c>false</c>.</returns>
		public bool Read( string propertyName, ref double value )
		{
			return false;
		}

		/// <summary>
		/// Reads a <see cref="float"/> value.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="value">A reference to the property value.</param>
		/// <returns><c>true</c> if andy value was read; otherwise <c>false</c>.</returns>
		public bool Read( string propertyName, ref float value )
		{
			return false;
		}

		/// <summary>
		/// Reads a <see cref="string"/> value.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="value">A reference to the property value.</param>
		/// <returns><c>true</c> if andy value was read; otherwise <c>false</c>.</returns>
		public bool Read( string propertyName, ref string value )
		{
			return false;
		}

		/// <summary>
		/// Reads a <see cref="Font"/> value.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="value">A reference to the property value.</param>
		/// <returns><c>true</c> if andy value was read; otherwise <c>false</c>.</returns>
        public bool Read( string propertyName, ref System.Drawing.Font value )
		{
			return false;
		}

		/// <summary>
		/// Reads a <see cref="DateTime"/> value.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="value">A reference to the property value.</param>
		/// <returns><c>true</c> if andy value was read; otherwise <c>false</c>.</returns>
		public bool Read( string propertyName, ref System.DateTime value )
		{
			return false;
		}

		/// <summary>
		/// Reads a <see cref="Color"/> value.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="value">A reference to the property value.</param>
		/// <returns><c>true</c> if andy value was read; otherwise <c>false</c>.</returns>
        public bool Read( string propertyName, ref System.Drawing.Color value )
		{
			return false;
		}

		/// <summary>
		/// Reads a <see cref="Point"/> value.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="value">A reference to the property value.</param>
		/// <returns><c>true</c> if andy value was read; otherwise <c>false</c>.</returns>
        public bool Read( string propertyName, ref System.Drawing.Point value )
		{
			return false;
		}

		/// <summary>
		/// Reads a <see cref="Size"/> value.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="value">A reference to the property value.</param>
		/// <returns><c>true</c> if andy value was read; otherwise <c>false</c>.</returns>
        public bool Read( string propertyName, ref System.Drawing.Size value )
		{
			return false;
		}

		/// <summary>
		/// Reads a <see cref="Image"/> value.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="value">A reference to the property value.</param>
		/// <returns><c>true</c> if andy value was read; otherwise <c>false</c>.</returns>
		public bool Read( string propertyName, ref System.Drawing.Image value )
		{
			return false;
		}

		/// <summary>
		/// Reads a <see cref="CultureInfo"/> value.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="value">A reference to the property value.</param>
		/// <returns><c>true</c> if andy value was read; otherwise <c>false</c>.</returns>
		public bool Read( string propertyName, ref System.Globalization.CultureInfo value )
		{
			return false;
		}

		/// <summary>
		/// Reads a <see cref="Type"/> value.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="value">A reference to the property value.</param>
		/// <returns><c>true</c> if andy value was read; otherwise <c>false</c>.</returns>
		public bool Read( string propertyName, ref System.Type value )
		{
			return false;
		}

		/// <summary>
		/// Reads an enumerator value.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="enumType">The type of the enumeration.</param>
		/// <param name="wasRead">Indicates whether or not an enumerator value was read.</param>
		/// <returns>
		/// The read value if <paramref name="wasRead"/> is <c>true</c>.
		/// </returns>
		public ulong ReadEnum( string propertyName, System.Type enumType, out bool wasRead )
		{
			// No enum value is ever read, and the 0 returned must be ignored because wasRead is
			// false.
			wasRead = false;
			return 0;
		}

		/// <summary>
		/// Reads a serializable object reference.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="reference">A reference to serializable object.</param>
		/// <param name="type">The serializable object type.</param>
		/// <param name="wasRead">Indicates whether or not an object value was read.</param>
		/// <returns>
		/// A reference to the read object if <paramref name="wasRead"/> is <c>true</c>.
		/// </returns>
		public object ReadObject( string propertyName, object reference, Type type, out bool wasRead )
		{
			bool firstTime;

			wasRead = false;

			// A null reference yields null, and wasRead stays false for every path through this
			// method, because nothing is ever read from a store.
			if ( reference == null )
				return null;

			// Objects are told apart by identity. The id is taken before Load runs, so a repeat
			// visit (a shared child, or a child's Load reaching this same object again) returns
			// the object without calling Load, and the walk stops instead of recursing without end.
			this.references.GetId( reference, out firstTime );
			if ( !firstTime )
				return reference;

			IPersistable obj = reference as IPersistable;

			// An object that is not IPersistable is still recorded but has nothing to reset, so it
			// is returned unchanged.
			if ( obj != null )
				obj.Load( this );

			return reference;
		}

		/// <summary>
		/// Reads a collection of objects.
		/// </summary>
		/// <param name="propertyName">The property name.</param>
		/// <param name="collection">The collection to be filled.</param>
		/// <param name="collectionType">The collection type.</param>
		/// <param name="itemType">The type of the item object.</param>
		/// <param name="wasRead">Indicates whether or not a collection's values were read.</param>
		/// <returns>
		/// The read collection if <paramref name="wasRead"/> is <c>true</c>.
		/// </returns>
		[CLSCompliant( false )]
		public ICollection ReadCollection( string propertyName, ICollection collection, Type collectionType, Type itemType, out bool wasRead )
		{
			wasRead = false;

			// A null collection is passed back as null without being touched.
			if ( collection == null )
				return null;

			// Lists that implement IListPersist clear themselves through their own Clear. Any
			// other collection is cast to IList, so a collection that is neither throws an
			// InvalidCastException here.
			IListPersist pers = collection as IListPersist;

			if ( pers == null )
				( (IList)collection ).Clear();
			else
				pers.Clear();

			// Load runs after Clear, so a collection that is also IPersistable restores its
			// defaults onto an already empty list.
			IPersistable pers2 = collection as IPersistable;

			if ( pers2 != null )
				pers2.Load( this );

			return collection;
		}

		/// <summary>
		/// Reads an array of objects.
		/// </summary>
		/// <param name="propertyName">The property name.</param>
		/// <param name="array">The array to be filled.</param>
		/// <param name="arrayType">The array type.</param>
		/// <param name="itemType">The type of the item object.</param>
		/// <param name="wasRead">Indicates whether or not an array's values were read.</param>
		/// <returns>
		/// The read array if <paramref name="wasRead"/> is <c>true</c>.
		/// </returns>
		public Array ReadArray( string propertyName, Array array, Type arrayType, Type itemType, out bool wasRead )
		{
			wasRead = false;
			// A null array returns null, and wasRead stays false.
			if ( array == null )
				return null;

			// Each element goes through ReadObject, so elements shared with other parts of the
			// tree are loaded only once. The array itself is not cleared, and its length and
			// contents stay as they were.
			foreach ( object obj in array )
				ReadObject( propertyName, obj, itemType, out wasRead );

			return array;
		}

		/// <summary>
		/// Starts load process.
		/// </summary>
		/// <param name="mainObject">The main load serializable object.</param>
		/// <param name="signature">A signature of object.</param>
		/// <returns><c>true</c> if start is OK; otherwise <c>false</c></returns>
		public bool Start( object mainObject, string signature )
		{
			// Start always succeeds and never checks the signature, since there is no stored data
			// to match against.
			return true;
		}

		/// <summary>
		/// Opens the element given by its fully qualified name.
		/// </summary>
		/// <param name="name">The element fully qualified name.</param>
		/// <returns>
		/// <c>true</c> if the specified element was opened; otherwise <c>false</c>.
		/// </returns>
		public bool OpenElement( string name )
		{
			// Every element counts as open, so callers proceed into nested objects and still reach
			// their Load steps.
			return true;
		}

		/// <summary>
		/// Closes currently opened element, if it is possible.
		/// </summary>
		public void CloseElement()
		{
		}

		#region IDisposable Members

		/// <summary>
		/// IDisposable Members
		/// </summary>
		public void Dispose()
		{
		}
		#endregion

		#endregion
	}
	#endregion
}

using System;
using System.Collections;
using System.Drawing;
using System.Globalization;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// Reads persisted values. Each Read returns <c>true</c> when a value was read and leaves the
	/// caller's value otherwise.
	/// </summary>
	[CLSCompliant(false)]
	public interface IPersistReader : IPersistBase
	{
		bool Read(string propertyName, ref bool value);
		bool Read(string propertyName, ref byte value);
		bool Read(string propertyName, ref short value);
		bool Read(string propertyName, ref ushort value);
		bool Read(string propertyName, ref int value);
		bool Read(string propertyName, ref uint value);
		bool Read(string propertyName, ref long value);
		bool Read(string propertyName, ref ulong value);
		bool Read(string propertyName, ref double value);
		bool Read(string propertyName, ref float value);
		bool Read(string propertyName, ref string value);
		bool Read(string propertyName, ref Type value);
		bool Read(string propertyName, ref DateTime value);
		bool Read(string propertyName, ref CultureInfo value);
		bool Read(string propertyName, ref Color value);
		bool Read(string propertyName, ref Font value);
		bool Read(string propertyName, ref Image value);

		/// <summary>Reads an enum value as its bits.</summary>
		ulong ReadEnum(string propertyName, Type enumType, out bool wasRead);

		/// <summary>Reads an object, reusing <paramref name="reference"/> where it fits.</summary>
		object ReadObject(string propertyName, object reference, Type type, out bool wasRead);

		/// <summary>Reads a collection of items.</summary>
		ICollection ReadCollection(string propertyName, ICollection collection, Type collectionType, Type itemType, out bool wasRead);

		/// <summary>Reads an array.</summary>
		Array ReadArray(string propertyName, Array array, Type arrayType, Type itemType, out bool wasRead);
	}
}

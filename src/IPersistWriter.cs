/*
 * Declares the writing half of persistence: each value is written under a property name. There is
 * one overload per primitive, string, culture and common drawing type, plus enum, object,
 * collection and array writers that take the declared types. The unsigned overloads are not
 * CLS-compliant, which the attribute on the interface marks.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// Writes persisted values.
	/// </summary>
	[CLSCompliant(false)]
	public interface IPersistWriter : IPersistBase
	{
		/// <summary>
		/// Overloads are chosen by the static type of the value, so an int variable that holds a
		/// small number still goes through the int form, not the byte form.
		/// </summary>
		void Write(string propertyName, bool value);
		void Write(string propertyName, byte value);
		void Write(string propertyName, short value);
		void Write(string propertyName, ushort value);
		void Write(string propertyName, int value);
		void Write(string propertyName, uint value);
		void Write(string propertyName, long value);
		void Write(string propertyName, ulong value);
		void Write(string propertyName, double value);
		void Write(string propertyName, float value);
		void Write(string propertyName, string value);
		void Write(string propertyName, Type value);
		void Write(string propertyName, DateTime value);
		void Write(string propertyName, CultureInfo value);
		void Write(string propertyName, Color value);
		void Write(string propertyName, Font value);
		void Write(string propertyName, Image value);

		/// <summary>Writes an enum value given as its bits.</summary>
		void WriteEnum(string propertyName, ulong value, Type enumType);

		/// <summary>Writes an object; an <see cref="IPersistable"/> saves its members.</summary>
		void WriteObject(string propertyName, object value, Type type);

		/// <summary>Writes a collection of items.</summary>
		void WriteCollection(string propertyName, ICollection collection, Type collectionType, Type itemType);

		/// <summary>Writes an array.</summary>
		void WriteArray(string propertyName, Array array, Type arrayType, Type itemType);
	}
}

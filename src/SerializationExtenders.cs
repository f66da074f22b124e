/*
 * Extension methods that store drawing geometry, TimeSpan, point arrays, primitive values, typed
 * values and dictionaries through IPersistWriter and read them back through IPersistReader. Each
 * compound value is wrapped in an element named after the property, with its members inside, so
 * every Write has a Read that must open and close the same nesting in the same order. Reads take
 * the target by ref or return it, and overwrite only the parts actually found, so the caller's
 * prior value acts as the default. WriteGeneric and ReadGeneric choose a path from a TypeCode and
 * fall through to the enum, array, collection and object handlers on the writer and reader.
 * WriteDictionary and ReadDictionary use that generic pair for each key and value.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SysaVo.WinForms.Internal
{
    /// <summary>
    /// The paired methods share element and child names such as Width, Height, X, Y, Location,
    /// Size, Exists, Count and Items, and these names are the stored layout, so renaming one on
    /// either side stops the other side from finding it.
    /// </summary>
    [System.CLSCompliant(false)]
    public static class SerializationExtenders
    {
        #region Geometric

        /// <summary>
        /// Stores Width and then Height as child values inside an element named propertyName, and
        /// the Size reader looks for the same two names.
        /// </summary>
        public static void Write(this IPersistWriter writer, string propertyName, System.Drawing.Size size)
        {
            writer.OpenElement(propertyName);
            writer.Write("Width", size.Width);
            writer.Write("Height", size.Height);
            writer.CloseElement();
        }

        /// <summary>
        /// Returns false without touching size when the element is absent. Otherwise each component
        /// is assigned only if its read succeeds, and the result is true when at least one
        /// succeeded. For example, stored Width 5 with no Height gives size.Width 5, Height
        /// unchanged, and true.
        /// </summary>
        public static bool Read(this IPersistReader reader, string propertyName, ref System.Drawing.Size size)
        {
            if (!reader.OpenElement(propertyName))
                return false;

            int width = 0;
            int height = 0;

            bool wasRead = reader.Read("Width", ref width);

            if (wasRead)
                size.Width = width;

            bool heightRead = reader.Read("Height", ref height);

            if (heightRead)
                size.Height = height;

            // The element is closed even when both reads failed, keeping the reader's nesting
            // balanced with the OpenElement above.
            reader.CloseElement();

            return wasRead || heightRead;
        }

        /// <summary>
        /// Float counterpart of the Size writer, using the same Width and Height names.
        /// </summary>
        public static void Write(this IPersistWriter writer, string propertyName, System.Drawing.SizeF size)
        {
            writer.OpenElement(propertyName);
            writer.Write("Width", size.Width);
            writer.Write("Height", size.Height);
            writer.CloseElement();
        }

        /// <summary>
        /// Follows the Size reader: a partial read updates only the components found, and the
        /// result is true if either was found.
        /// </summary>
        public static bool Read(this IPersistReader reader, string propertyName, ref System.Drawing.SizeF size)
        {
            if (!reader.OpenElement(propertyName))
                return false;

            float width = 0;
            float height = 0;

            bool wasRead = reader.Read("Width", ref width);

            if (wasRead)
                size.Width = width;

            bool heightRead = reader.Read("Height", ref height);

            if (heightRead)
                size.Height = height;

            reader.CloseElement();

            return wasRead || heightRead;
        }

        /// <summary>
        /// Stores X and then Y inside the property element, and the point-array and generic writers
        /// reuse this overload for each point.
        /// </summary>
        public static void Write(this IPersistWriter writer, string propertyName, System.Drawing.Point point)
        {
            writer.OpenElement(propertyName);
            writer.Write("X", point.X);
            writer.Write("Y", point.Y);
            writer.CloseElement();
        }

        /// <summary>
        /// Same partial-update rule as the size readers: a missing X or Y leaves that coordinate of
        /// point as it was passed in.
        /// </summary>
        public static bool Read(this IPersistReader reader, string propertyName, ref System.Drawing.Point point)
        {
            if (!reader.OpenElement(propertyName))
                return false;

            int x = 0;
            int y = 0;

            bool wasRead = reader.Read("X", ref x);

            if (wasRead)
                point.X = x;

            bool yRead = reader.Read("Y", ref y);

            if (yRead)
                point.Y = y;

            reader.CloseElement();

            return wasRead || yRead;
        }

        /// <summary>
        /// Float counterpart of the Point writer with the same X and Y names.
        /// </summary>
        public static void Write(this IPersistWriter writer, string propertyName, System.Drawing.PointF point)
        {
            writer.OpenElement(propertyName);
            writer.Write("X", point.X);
            writer.Write("Y", point.Y);
            writer.CloseElement();
        }

        /// <summary>
        /// Returns false only when the element is missing or when neither coordinate is found.
        /// </summary>
        public static bool Read(this IPersistReader reader, string propertyName, ref System.Drawing.PointF point)
        {
            if (!reader.OpenElement(propertyName))
                return false;

            float x = 0;
            float y = 0;

            bool wasRead = reader.Read("X", ref x);

            if (wasRead)
                point.X = x;

            bool yRead = reader.Read("Y", ref y);

            if (yRead)
                point.Y = y;

            reader.CloseElement();

            return wasRead || yRead;
        }

        /// <summary>
        /// Nests two elements inside the property element, Location with X and Y and Size with
        /// Width and Height, by calling the Point and Size writers.
        /// </summary>
        public static void Write(this IPersistWriter writer, string propertyName, System.Drawing.Rectangle rect)
        {
            writer.OpenElement(propertyName);
            Write(writer, "Location", rect.Location);
            Write(writer, "Size", rect.Size);
            writer.CloseElement();
        }

        /// <summary>
        /// Delegates to the Point and Size readers. A missing Location or Size sub-element leaves
        /// that half of rect unchanged, and the result is true if either half was found.
        /// </summary>
        public static bool Read(this IPersistReader reader, string propertyName, ref System.Drawing.Rectangle rect)
        {
            if (!reader.OpenElement(propertyName))
                return false;

            System.Drawing.Point location = new System.Drawing.Point();
            System.Drawing.Size size = new System.Drawing.Size();

            // location starts at (0,0), so a Location element holding only X = 7 sets
            // rect.Location to (7,0), not to rect's old Y.
            bool wasRead = Read(reader, "Location", ref location);

            if (wasRead)
                rect.Location = location;

            bool sizeRead = Read(reader, "Size", ref size);

            if (sizeRead)
                rect.Size = size;

            reader.CloseElement();

            return wasRead || sizeRead;
        }

        /// <summary>
        /// Float counterpart, nesting the PointF and SizeF elements under Location and Size.
        /// </summary>
        public static void Write(this IPersistWriter writer, string propertyName, System.Drawing.RectangleF rect)
        {
            writer.OpenElement(propertyName);
            Write(writer, "Location", rect.Location);
            Write(writer, "Size", rect.Size);
            writer.CloseElement();
        }

        public static bool Read(this IPersistReader reader, string propertyName, ref System.Drawing.RectangleF rect)
        {
            if (!reader.OpenElement(propertyName))
                return false;

            System.Drawing.PointF location = new System.Drawing.PointF();
            System.Drawing.SizeF size = new System.Drawing.SizeF();

            bool wasRead = Read(reader, "Location", ref location);

            if (wasRead)
                rect.Location = location;

            bool sizeRead = Read(reader, "Size", ref size);

            if (sizeRead)
                rect.Size = size;

            reader.CloseElement();

            return wasRead || sizeRead;
        }

        #endregion

        #region TimeSpan

        /// <summary>
        /// Stores the span as its tick count under Value, so it round-trips exactly. For example,
        /// 1.5 seconds is stored as 15000000 ticks.
        /// </summary>
        public static void Write(this IPersistWriter writer, string propertyName, TimeSpan timeSpan)
        {
            writer.OpenElement(propertyName);
            writer.Write("Value", timeSpan.Ticks);
            writer.CloseElement();
        }

        /// <summary>
        /// Returns true whenever the element exists. The Value read's result is not checked, so an
        /// element without Value sets timeSpan to zero ticks.
        /// </summary>
        public static bool Read(this IPersistReader reader, string propertyName, ref TimeSpan timeSpan)
        {
            if (reader.OpenElement(propertyName))
            {
                bool wasRead = true;
                long ticks = 0;
                reader.Read("Value", ref ticks);
                timeSpan = new TimeSpan(ticks);
                reader.CloseElement();
                return wasRead;
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region Point Array
        /// <summary>
        /// A null array writes only Exists false. Otherwise the writer stores Exists true, the
        /// length, and each point in its own element named by its index as text: "0", "1", and so
        /// on.
        /// </summary>
        public static void Write(this IPersistWriter writer, string propertyName, System.Drawing.Point[] pointArray)
        {
            writer.OpenElement(propertyName);
            bool exists = (pointArray != null);

            writer.Write("Exists", exists);

            if (exists)
            {
                int i;
                System.Drawing.Point[] points = pointArray;
                i = points.Length;

                // The length is stored under a null name, and the reader asks for the same null
                // name, so both sides must keep it that way.
                writer.Write((string)null, i);

                for (int j = 0; j < points.Length; j++)
                {
                    Write(writer, j.ToString(), points[j]);
                }
            }

            writer.CloseElement();
        }

        /// <summary>
        /// Returns the stored Exists flag, or false when the element is missing. pointArray is
        /// replaced only when the count is read and is positive, so a stored null or empty array
        /// leaves the caller's array in place.
        /// </summary>
        public static bool Read(this IPersistReader reader, string propertyName, ref System.Drawing.Point[] pointArray)
        {
            if (!reader.OpenElement(propertyName))
                return false;

            bool exists = false;
            // exists starts false, so an element with no Exists entry reads as holding no array.
            reader.Read("Exists", ref exists);

            if (exists)
            {
                int count = 0;
                bool res = reader.Read((string)null, ref count);

                if (res && count > 0)
                {
                    pointArray = new System.Drawing.Point[count];

                    for (int i = 0; i < count; i++)
                    {
                        System.Drawing.Point point = new System.Drawing.Point();
                        // The per-point result is ignored, so a missing index element leaves that
                        // entry at (0,0).
                        Read(reader, i.ToString(), ref point);
                        pointArray[i] = point;
                    }
                }
            }

            reader.CloseElement();
            return exists;
        }
        #endregion

        #region PointF Array
        /// <summary>
        /// Same layout as the Point array writer, with PointF items.
        /// </summary>
        public static void Write(this IPersistWriter writer, string propertyName, System.Drawing.PointF[] pointArray)
        {
            writer.OpenElement(propertyName);
            bool exists = (pointArray != null);

            writer.Write("Exists", exists);

            if (exists)
            {
                int i;
                System.Drawing.PointF[] points = pointArray;
                i = points.Length;

                writer.Write((string)null, i);

                for (int j = 0; j < points.Length; j++)
                {
                    Write(writer, j.ToString(), points[j]);
                }
            }

            writer.CloseElement();
        }

        /// <summary>
        /// Same rules as the Point array reader: it returns the Exists flag and replaces pointArray
        /// only for a positive count.
        /// </summary>
        public static bool Read(this IPersistReader reader, string propertyName, ref System.Drawing.PointF[] pointArray)
        {
            if (!reader.OpenElement(propertyName))
                return false;

            bool exists = false;
            reader.Read("Exists", ref exists);

            if (exists)
            {
                int count = 0;
                bool res = reader.Read((string)null, ref count);

                if (res && count > 0)
                {
                    pointArray = new System.Drawing.PointF[count];

                    for (int i = 0; i < count; i++)
                    {
                        System.Drawing.PointF point = new System.Drawing.PointF();
                        Read(reader, i.ToString(), ref point);
                        pointArray[i] = point;
                    }
                }
            }

            reader.CloseElement();
            return exists;
        }
        #endregion

        #region Generic

        /// <summary>
        /// Dispatches on typeCode, not on type, so the caller chooses the path, and WriteGeneric
        /// supplies a code that sends enums to the default branch. Empty and DBNull write nothing.
        /// Each value is unboxed with an exact cast, so value must be the boxed type named by
        /// typeCode, or the cast throws InvalidCastException.
        /// </summary>
        public static void Write(this IPersistWriter writer, string propertyName, object value, System.Type type, System.TypeCode typeCode)
        {
            switch (typeCode)
            {
                case System.TypeCode.Empty:
                case System.TypeCode.DBNull:
                    break;

                case System.TypeCode.Boolean:
                    writer.Write(propertyName, (bool)value);
                    break;

                case System.TypeCode.Byte:
                    writer.Write(propertyName, (byte)value);
                    break;

                case System.TypeCode.Char:
                    // A char is stored as its UTF-16 code unit, for example 'A' as 65, and the
                    // Char read case turns the ushort back into a char.
                    writer.Write(propertyName, (ushort)(char)value);
                    break;

                case System.TypeCode.DateTime:
                    writer.Write(propertyName, (System.DateTime)value);
                    break;

                case System.TypeCode.Decimal:
                    // A decimal is stored as a double and converted back on reading, so digits
                    // beyond a double's precision come back rounded. For example, 0.5m returns as
                    // 0.5m.
                    writer.Write(propertyName, (double)(decimal)value);
                    break;

                case System.TypeCode.Double:
                    writer.Write(propertyName, (double)value);
                    break;

                case System.TypeCode.Int16:
                    writer.Write(propertyName, (short)value);
                    break;

                case System.TypeCode.Int32:
                    writer.Write(propertyName, (int)value);
                    break;

                case System.TypeCode.Int64:
                    writer.Write(propertyName, (long)value);
                    break;

                case System.TypeCode.SByte:
                    // An sbyte is stored as its byte bit pattern, so -1 becomes 255, and the SByte
                    // read case casts it back.
                    writer.Write(propertyName, (byte)(sbyte)value);
                    break;

                case System.TypeCode.Single:
                    writer.Write(propertyName, (float)value);
                    break;

                case System.TypeCode.String:
                    writer.Write(propertyName, (string)value);
                    break;

                case System.TypeCode.UInt16:
                    writer.Write(propertyName, (ushort)value);
                    break;

                case System.TypeCode.UInt32:
                    writer.Write(propertyName, (uint)value);
                    break;

                case System.TypeCode.UInt64:
                    writer.Write(propertyName, (ulong)value);
                    break;

                // Handles TypeCode.Object and the enums routed here. The checks run in order:
                // arrays are matched before the ICollection test that arrays would also pass, and
                // Image uses IsAssignableFrom, so subclasses such as Bitmap take the image path.
                // Anything unmatched goes to WriteObject.
                default:
                    // Enums are widened to ulong by their underlying type. A UInt64-based enum
                    // converts directly. Others go through long and keep the bits, so an int-based
                    // value of -1 is written as 18446744073709551615.
                    if (type.IsEnum)
                        writer.WriteEnum(propertyName, System.Type.GetTypeCode(type) == System.TypeCode.UInt64 ? Convert.ToUInt64(value) : unchecked((ulong)Convert.ToInt64(value)), type);

                    else if (type.IsArray)
                        writer.WriteArray(propertyName, (Array)value, type, type != null ? type.GetElementType() : null);

                    else if (type == typeof(System.Drawing.Font))
                        writer.Write(propertyName, (System.Drawing.Font)value);

                    else if (type == typeof(System.Drawing.Color))
                        writer.Write(propertyName, (System.Drawing.Color)value);

                    else if (typeof(System.Drawing.Image).IsAssignableFrom(type))
                        writer.Write(propertyName, (System.Drawing.Image)value);

                    else if (type == typeof(System.Drawing.Point))
                        Write(writer, propertyName, (System.Drawing.Point)value);

                    else if (type == typeof(System.Drawing.PointF))
                        Write(writer, propertyName, (System.Drawing.PointF)value);

                    else if (type == typeof(System.Globalization.CultureInfo))
                        writer.Write(propertyName, (System.Globalization.CultureInfo)value);

                    else if (type == typeof(System.TimeSpan))
                        Write(writer, propertyName, (System.TimeSpan)value);

                    else if (typeof(System.Collections.ICollection).IsAssignableFrom(type))
                        writer.WriteCollection(propertyName, (System.Collections.ICollection)value, type, type.GetElementType());

                    else
                        writer.WriteObject(propertyName, value, type);

                    break;
            }
        }

        /// <summary>
        /// Mirror of the generic writer. It returns value unchanged when nothing is read, so the
        /// value passed in serves as the default, and it sets wasRead from the underlying read.
        /// Empty and DBNull return null with wasRead true because the writer stores nothing for
        /// them. Each primitive case reads into a local of the stored width and boxes the result as
        /// the type named by typeCode.
        /// </summary>
        public static object Read(this IPersistReader reader, string propertyName, object value, System.Type type, System.TypeCode typeCode, out bool wasRead)
        {
            wasRead = false;

            switch (typeCode)
            {
                case System.TypeCode.Empty:
                case System.TypeCode.DBNull:
                    value = null;
                    wasRead = true;
                    break;

                // Object and any code not listed share this path. Font, Point, PointF, Color,
                // CultureInfo and TimeSpan are tested by exact type before the IsEnum, IsArray,
                // Image and ICollection checks, and anything unmatched is read by ReadObject,
                // which receives the current value.
                case System.TypeCode.Object:
                default:
                    if (type == typeof(System.Drawing.Font))
                    {
                        System.Drawing.Font font = null;
                        wasRead = reader.Read(propertyName, ref font);

                        if (wasRead)
                            value = font;
                    }
                    else if (type == typeof(System.Drawing.Point))
                    {
                        System.Drawing.Point point = new System.Drawing.Point();
                        wasRead = Read(reader, propertyName, ref point);

                        if (wasRead)
                            value = point;
                    }
                    else if (type == typeof(System.Drawing.PointF))
                    {
                        System.Drawing.PointF point = new System.Drawing.PointF();
                        wasRead = Read(reader, propertyName, ref point);

                        if (wasRead)
                            value = point;
                    }
                    else if (type == typeof(System.Drawing.Color))
                    {
                        System.Drawing.Color color = System.Drawing.Color.Empty;
                        wasRead = reader.Read(propertyName, ref color);

                        if (wasRead)
                            value = color;
                    }
                    else if (type == typeof(System.Globalization.CultureInfo))
                    {
                        System.Globalization.CultureInfo ci = null;
                        wasRead = reader.Read(propertyName, ref ci);

                        if (wasRead)
                            value = ci;
                    }
                    else if (type == typeof(System.TimeSpan))
                    {
                        System.TimeSpan timeSpan = new System.TimeSpan();
                        wasRead = Read(reader, propertyName, ref timeSpan);

                        if (wasRead)
                            value = timeSpan;
                    }
                    else if (type.IsEnum)
                    {
                        // The enum arrives as the ulong the writer produced, and Enum.ToObject
                        // rebuilds a value of the enum type from it.
                        ulong u64 = reader.ReadEnum(propertyName, type, out wasRead);

                        if (wasRead)
                            value = Enum.ToObject(type, u64);
                    }
                    else if (type.IsArray)
                    {
                        // The current value is cast to Array, so value must be null or an array,
                        // or the cast throws InvalidCastException.
                        System.Array array = reader.ReadArray(propertyName, (System.Array)value, type, type != null ? type.GetElementType() : null, out wasRead);

                        if (wasRead)
                            value = array;
                    }
                    else if (typeof(System.Drawing.Image).IsAssignableFrom(type))
                    {
                        System.Drawing.Image image = null;
                        wasRead = reader.Read(propertyName, ref image);

                        if (wasRead)
                            value = image;
                    }
                    else if (typeof(System.Collections.ICollection).IsAssignableFrom(type))
                    {
                        // The current value is cast to ICollection, so value must be null or
                        // implement that interface.
                        System.Collections.ICollection collection = reader.ReadCollection(propertyName, (System.Collections.ICollection)value, type, type.GetElementType(), out wasRead);

                        if (wasRead)
                            value = collection;
                    }
                    else
                    {
                        object rval = reader.ReadObject(propertyName, value, type, out wasRead);

                        if (wasRead)
                            value = rval;
                    }
                    break;

                case System.TypeCode.Boolean:
                    {
                        bool val = false;
                        wasRead = reader.Read(propertyName, ref val);

                        if (wasRead)
                            value = val;
                        break;
                    }
                case System.TypeCode.Byte:
                    {
                        byte val = 0;
                        wasRead = reader.Read(propertyName, ref val);

                        if (wasRead)
                            value = val;
                        break;
                    }
                case System.TypeCode.Char:
                    {
                        ushort val = 0;
                        wasRead = reader.Read(propertyName, ref val);

                        if (wasRead)
                            value = (char)val;
                        break;
                    }
                case System.TypeCode.DateTime:
                    {
                        System.DateTime val = new System.DateTime();
                        wasRead = reader.Read(propertyName, ref val);

                        if (wasRead)
                            value = val;
                        break;
                    }
                case System.TypeCode.Decimal:
                    {
                        // Reads the double the writer stored for a decimal. The cast to decimal
                        // throws OverflowException for a double outside decimal's range.
                        double val = 0;
                        wasRead = reader.Read(propertyName, ref val);

                        if (wasRead)
                            value = (decimal)val;
                        break;
                    }
                case System.TypeCode.Double:
                    {
                        double val = 0;
                        wasRead = reader.Read(propertyName, ref val);

                        if (wasRead)
                            value = (double)val;
                        break;
                    }
                case System.TypeCode.Int16:
                    {
                        short val = 0;
                        wasRead = reader.Read(propertyName, ref val);

                        if (wasRead)
                            value = val;
                        break;
                    }
                case System.TypeCode.Int32:
                    {
                        int val = 0;
                        wasRead = reader.Read(propertyName, ref val);

                        if (wasRead)
                            value = (int)val;
                        break;
                    }
                case System.TypeCode.Int64:
                    {
                        long val = 0;
                        wasRead = reader.Read(propertyName, ref val);

                        if (wasRead)
                            value = val;
                        break;
                    }
                case System.TypeCode.SByte:
                    {
                        // Read as a byte, matching the byte form the writer uses for sbyte, and
                        // cast back, so the boxed result is an sbyte.
                        byte val = 0;
                        wasRead = reader.Read(propertyName, ref val);

                        if (wasRead)
                            value = (sbyte)val;
                        break;
                    }
                case System.TypeCode.Single:
                    {
                        float val = 0;
                        wasRead = reader.Read(propertyName, ref val);

                        if (wasRead)
                            value = val;
                        break;
                    }
                case System.TypeCode.String:
                    {
                        string val = null;
                        wasRead = reader.Read(propertyName, ref val);

                        if (wasRead)
                            value = val;
                        break;
                    }
                case System.TypeCode.UInt16:
                    {
                        ushort val = 0;
                        wasRead = reader.Read(propertyName, ref val);

                        if (wasRead)
                            value = val;
                        break;
                    }
                case System.TypeCode.UInt32:
                    {
                        uint val = 0;
                        wasRead = reader.Read(propertyName, ref val);

                        if (wasRead)
                            value = val;
                        break;
                    }
                case System.TypeCode.UInt64:
                    {
                        ulong val = 0;
                        wasRead = reader.Read(propertyName, ref val);

                        if (wasRead)
                            value = val;
                        break;
                    }
            }

            return value;
        }

        /// <summary>
        /// With no declared type, the runtime type of value is stored under propertyName + "_Type"
        /// so ReadGeneric can recover it. A null value with no type gives TypeCode.Empty, and
        /// only a null "_Type" is written.
        /// </summary>
        public static void WriteGeneric(this IPersistWriter writer, string propertyName, object value, System.Type type)
        {
            if (type == null)
            {
                bool b = (value != null);

                if (b)
                {
                    type = value.GetType();
                }

                // The _Type entry is written only on this path, when no type is declared, so
                // ReadGeneric must likewise be given no type before it looks for that entry.
                writer.Write(propertyName + "_Type", type);
            }

            Write(writer, propertyName, value, type, GetGenericTypeCode(type));
        }

        /// <summary>
        /// Type.GetTypeCode returns TypeCode.Empty for a null type, which routes a null value to
        /// the no-op case. An enum's code would be its underlying integer's, so enums take the
        /// Object code that leads to WriteEnum and ReadEnum.
        /// </summary>
        private static System.TypeCode GetGenericTypeCode(System.Type type)
        {
            return type != null && type.IsEnum ? System.TypeCode.Object : System.Type.GetTypeCode(type);
        }

        /// <summary>
        /// Counterpart of WriteGeneric: with a null type it first reads the type from propertyName
        /// + "_Type", then reads the value with the same code choice WriteGeneric made. If that
        /// read leaves type null, the code is Empty and the result is null with wasRead true.
        /// </summary>
        public static object ReadGeneric(this IPersistReader reader, string propertyName, System.Type type, object value, out bool wasRead)
        {
            bool isNull = (type == null);

            if (isNull)
            {
                reader.Read(propertyName + "_Type", ref type);
            }

            object rval = Read(reader, propertyName, value, type, GetGenericTypeCode(type), out wasRead);
            return rval;
        }
        #endregion

        #region IDictionary

        /// <summary>
        /// Inside the property element, the writer stores Count, then an Items element holding one
        /// ItemN element per entry in key enumeration order. Each ItemN holds a Key and a Value
        /// written by WriteGeneric. A null dictionary stores Count -1 and no Items element, which
        /// ReadDictionary maps back to null.
        /// </summary>
        public static void WriteDictionary(this IPersistWriter writer, string propertyName, System.Collections.IDictionary dictionary, System.Type keyType, System.Type valueType)
        {
            writer.OpenElement(propertyName);

            {
                if (dictionary != null)
                {
                    writer.Write("Count", dictionary.Count);

                    writer.OpenElement("Items");

                    int i = 0;

                    foreach (object key in dictionary.Keys)
                    {
                        // Item names are zero-based and consecutive, Item0, Item1, and so on.
                        // ReadDictionary regenerates them from Count, so the count and the names
                        // must stay in step.
                        writer.OpenElement(string.Format("Item{0}", i));
                        object value = dictionary[key];
                        // When keyType or valueType is null, WriteGeneric stores each item's
                        // runtime type beside it, so the entries can hold mixed types.
                        WriteGeneric(writer, "Key", key, keyType);
                        WriteGeneric(writer, "Value", value, valueType);
                        writer.CloseElement();
                        i++;
                    }

                    writer.CloseElement();
                }
                else
                {
                    writer.Write("Count", -1);
                }
            }

            writer.CloseElement();
        }

        /// <summary>
        /// The return value replaces the caller's dictionary. Count -1 yields null, and a missing
        /// Count reads as 0, which yields an empty dictionary. A missing element leaves the caller's
        /// dictionary as it is.
        /// </summary>
        public static System.Collections.IDictionary ReadDictionary(this IPersistReader reader, string propertyName, System.Collections.IDictionary dictionary, System.Type keyType, System.Type valueType, out bool wasRead)
        {
            wasRead = true;

            int count = 0;
            if (!reader.OpenElement(propertyName))
            {
                wasRead = false;
                return dictionary;
            }
            reader.Read("Count", ref count);

            // Items is opened only for a non-negative count, matching the writer, which omits that
            // element for a null dictionary.
            if (count >= 0)
            {
                if (dictionary == null)
                {
                    // With no dictionary to fill, a Dictionary of keyType to valueType is created,
                    // so both types must be non-null here or MakeGenericType throws.
                    System.Type dictionaryType = typeof(System.Collections.Generic.Dictionary<,>).MakeGenericType(keyType, valueType);
                    dictionary = (System.Collections.IDictionary)System.Activator.CreateInstance(dictionaryType);
                }
                else if ((reader.Style & PersistableStyle.KeepOldValues) == 0)
                {
                    // Unless the reader's style includes KeepOldValues, an existing dictionary is
                    // emptied first. With the flag set, the old entries remain and stored keys
                    // overwrite matching ones.
                    dictionary.Clear();
                }

                reader.OpenElement("Items");

                for (int i = 0; i < count; i++)
                {
                    reader.OpenElement(string.Format("Item{0}", i));
                    // wasRead is overwritten by each ReadGeneric call, so after the loop it holds
                    // the result of the last Value read. It stays true when count is 0.
                    object key = ReadGeneric(reader, "Key", keyType, null, out wasRead);
                    object value = ReadGeneric(reader, "Value", valueType, null, out wasRead);
                    // The indexer assigns rather than adds, so a key repeated in the stored items
                    // keeps its last value instead of throwing.
                    dictionary[key] = value;
                    reader.CloseElement();
                }

                reader.CloseElement();
            }
            else
            {
                dictionary = null;
            }

            // Closes the property element opened at the start; for a non-negative count, the Items
            // element has already been closed above.
            reader.CloseElement();
            return dictionary;
        }
        #endregion
    }
}

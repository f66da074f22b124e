/*
 * Serializes values and object graphs to a binary stream through one BinaryWriter. The value
 * overloads ignore the property name, so the output is only the sequence of values in call order.
 * One ObjectIDGenerator numbers object references, types and assemblies: the first sight of one
 * writes its ID and its content, later sights write just the ID, and null writes 0. WriteObject,
 * WriteCollection and WriteArray go through AddObject, which hands this writer to
 * IPersistable.Save, so nested objects recurse back into these methods. Start writes a header, and
 * Dispose only flushes.
 */
namespace SysaVo.WinForms.Internal {
    using System.IO;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Runtime.Serialization;

    [CLSCompliant(false)]
    public sealed class PersistBinaryWrite : PersistBinaryBase, IPersistWriter, IPersistBase, IDisposable {
        /// <summary>
        /// Destination of every byte; the Writer property hands out this same instance, and Dispose
        /// flushes it without closing it.
        /// </summary>
        private BinaryWriter writer;
        /// <summary>
        /// Numbers objects, types and assemblies by reference identity in one shared sequence
        /// starting at 1, which leaves 0 free to mark null. For example, if a new type is the very
        /// first thing written, it gets ID 1 and its assembly ID 2.
        /// </summary>
        private ObjectIDGenerator idGenerator;

        /// <summary>
        /// Wraps the stream in a BinaryWriter with its default UTF-8 encoding, which sets how
        /// strings and signature characters are encoded.
        /// </summary>
        public PersistBinaryWrite(Stream stream) : this(new BinaryWriter(stream)) {
        }

        public PersistBinaryWrite(BinaryWriter writer) {
            this.writer = writer;
            this.idGenerator = new ObjectIDGenerator();
        }

        /// <summary>
        /// None of these value overloads writes the property name; each writes the raw value in
        /// BinaryWriter's little-endian form, e.g. a Boolean as one byte and an Int32 as four.
        /// </summary>
        public void Write(String propertyName, Boolean b) {
            this.writer.Write(b);
        }

        public void Write(String propertyName, Byte n) {
            this.writer.Write(n);
        }

        public void Write(String propertyName, Int16 n) {
            this.writer.Write(n);
        }

        public void Write(String propertyName, UInt16 n) {
            this.writer.Write(n);
        }

        public void Write(String propertyName, Int32 n) {
            this.writer.Write(n);
        }

        public void Write(String propertyName, UInt32 n) {
            this.writer.Write(n);
        }

        public void Write(String propertyName, Int64 n) {
            this.writer.Write(n);
        }

        public void Write(String propertyName, UInt64 n) {
            this.writer.Write(n);
        }

        public void Write(String propertyName, Double d) {
            this.writer.Write(d);
        }

        public void Write(String propertyName, Single f) {
            this.writer.Write(f);
        }

        /// <summary>
        /// A flag byte of 0 for null or 1 for present comes first, since BinaryWriter.Write(String)
        /// has no null form; a present string then follows with its length prefix. So null costs
        /// one byte and an empty string two.
        /// </summary>
        public void Write(String propertyName, String s) {
            if (s == null) {
                this.writer.Write((Byte)0);
                return;
            } else {
                this.writer.Write((Byte)1);
            }
            this.writer.Write(s);
        }

        /// <summary>
        /// Goes through AddType, so a type already written costs only its 8-byte ID.
        /// </summary>
        public void Write(String propertyName, Type type) {
            this.AddType(type);
        }

        /// <summary>
        /// The Kind goes out as one byte (Unspecified 0, Utc 1, Local 2) ahead of the 64-bit Ticks,
        /// so UTC and local values stay distinct; no time zone offset is written.
        /// </summary>
        public void Write(String propertyName, DateTime value) {
            this.writer.Write((Byte)value.Kind);
            this.writer.Write(value.Ticks);
        }

        /// <summary>
        /// A null culture writes only a null-flag string. Otherwise its name follows, then two
        /// strings and two Int32 patterns from NumberFormat, so changed separators and symbols
        /// travel with it. The invariant culture's name is empty, not null, so it writes all five
        /// values.
        /// </summary>
        public void Write(String propertyName, CultureInfo culture) {
            String name = culture == null ? null : culture.Name;
            this.Write(propertyName, name);
            if (name == null) {
                return;
            }
            this.Write(propertyName, culture.NumberFormat.NumberGroupSeparator);
            this.Write(propertyName, culture.NumberFormat.NumberNegativePattern);
            this.Write(propertyName, culture.NumberFormat.CurrencySymbol);
            this.Write(propertyName, culture.NumberFormat.CurrencyNegativePattern);
        }

        /// <summary>
        /// Three forms, told apart by the first Int16: a system color writes its KnownColor value,
        /// which is not negative; an empty color writes -2; any other color writes -1 and then its
        /// A, R, G and B bytes. A named non-system color such as Red takes the ARGB form, keeping
        /// its value but not its name.
        /// </summary>
        public void Write(String propertyName, Color color) {
            if (color.IsSystemColor) {
                this.writer.Write((Int16)color.ToKnownColor());
            } else if (color.IsEmpty) {
                this.writer.Write((Int16)(-2));
            } else {
                this.writer.Write((Int16)(-1));
                this.writer.Write(color.A);
                this.writer.Write(color.R);
                this.writer.Write(color.G);
                this.writer.Write(color.B);
            }
        }

        /// <summary>
        /// A font's contents are written once: AddReference writes its ID, and only on first sight
        /// do the version 1, name, point size and style follow. Style goes through WriteEnum and so
        /// takes eight bytes. A null font writes just 0L.
        /// </summary>
        public void Write(String propertyName, Font font) {
            if (this.AddReference(font)) {
                Int32 v = 1;
                var style = font.Style;
                var name = font.Name;
                var size = font.SizeInPoints;
                this.Write(propertyName, v);
                this.Write(propertyName, name);
                this.Write(propertyName, size);
                this.WriteEnum(propertyName, (UInt32)style, typeof(FontStyle));
            }
        }

        /// <summary>
        /// Stores the encoded image bytes behind an Int32 length, and a null image writes length 0.
        /// The image is saved in its own RawFormat; if that throws ArgumentException or
        /// COMException it is saved as PNG instead.
        /// </summary>
        public void Write(String propertyName, Image image) {
            if (image == null) {
                this.writer.Write(0);
                return;
            }
            var ms = new MemoryStream();
            try {
                image.Save(ms, image.RawFormat);
            } catch (ArgumentException) {
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            } catch (System.Runtime.InteropServices.COMException) {
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            }
            var array = ms.ToArray();
            this.writer.Write(array.Length);
            this.writer.Write(array);
        }

        /// <summary>
        /// The enum type is ignored: the value always takes eight bytes, whatever the enum's
        /// underlying size.
        /// </summary>
        public void WriteEnum(String propertyName, UInt64 n, Type enumType) {
            this.writer.Write(n);
        }

        /// <summary>
        /// A null object writes 0L and a repeated one only its ID; with a null type, AddObject
        /// writes the runtime type before any IPersistable state.
        /// </summary>
        public void WriteObject(String propertyName, Object obj, Type type) {
            this.OpenElement(propertyName);
            this.AddObject(obj, type);
            this.CloseElement();
        }

        /// <summary>
        /// Items are written only for a collection seen for the first time, after its ID, optional
        /// type and any IPersistable state; a repeat or null writes just the ID or 0L.
        /// </summary>
        public void WriteCollection(String propertyName, ICollection collection, Type collectionType, Type itemType) {
            this.OpenElement(propertyName);
            if (this.AddObject(collection, collectionType)) {
                this.WriteCollection(collection, collectionType, itemType);
            }
            this.CloseElement();
        }

        /// <summary>
        /// Unlike the collection path, a Boolean comes first, and for a null array it is the only
        /// value written; otherwise the ID follows, and the items come only on the first sight of
        /// that array.
        /// </summary>
        public void WriteArray(String propertyName, Array array, Type arrayType, Type itemType) {
            this.OpenElement(propertyName);
            var hasArray = array != null;
            this.writer.Write(hasArray);
            if (hasArray && this.AddObject(array, arrayType)) {
                this.WriteArray(array, itemType);
            }
            this.CloseElement();
        }

        /// <summary>
        /// Header layout: the signature characters with no length prefix, a zero UInt16 and a zero
        /// Int32, then, after the base Start call, the main assembly name and namespace as
        /// length-prefixed strings. With no prefix, the signature's size is set only by the string
        /// the caller passes. Always returns true.
        /// </summary>
        public Boolean Start(Object mainObject, String signature) {
            UInt16 reserved16 = 0;
            Int32 reserved32 = 0;
            this.writer.Write(signature.ToCharArray());
            this.writer.Write(reserved16);
            this.writer.Write(reserved32);

            this.Start(mainObject);
            this.writer.Write(MainAssemblyName);
            this.writer.Write(MainNamespace);
            return true;
        }

        /// <summary>
        /// Flushes buffered data but closes neither the BinaryWriter nor its stream, which stay
        /// with the caller.
        /// </summary>
        public void Dispose() {
            this.writer.Flush();
        }

        public BinaryWriter Writer {
            get { return this.writer; }
        }

        /// <summary>
        /// Returns false for null or an already written object, so callers skip its contents. The
        /// runtime type is written only when the caller gives none, and an IPersistable then saves
        /// its members through this writer, which can recurse into AddObject for nested objects.
        /// </summary>
        private Boolean AddObject(Object obj, Type objType) {
            if (!this.AddReference(obj)) {
                return false;
            }
            if (objType == null) {
                this.AddType(obj.GetType());
            }
            var persist = obj as IPersistable;
            if (persist != null) {
                persist.Save(this);
            }
            return true;
        }

        /// <summary>
        /// Writes 0L for null, otherwise the generator's ID for this exact instance; the result
        /// says whether this is its first sight, which decides whether the caller writes the
        /// contents. Equal but distinct instances get different IDs.
        /// </summary>
        private Boolean AddReference(Object obj) {
            if (obj == null) {
                this.writer.Write(0L);
                return false;
            }

            Boolean isNew;
            var id = this.idGenerator.GetId(obj, out isNew);
            this.writer.Write(id);
            return isNew;
        }

        /// <summary>
        /// A type is written as its ID, and only on first sight do the assembly and names follow.
        /// The assembly gets its own ID and, the first time, its simple name without version, or an
        /// empty string for MainAssembly. A nested type A.B.Outer+Inner gets the name Outer+Inner,
        /// since FullName joins nested names with a plus sign.
        /// </summary>
        private Boolean AddType(Type type) {
            if (type == null) {
                this.writer.Write(0L);
                return false;
            }
            Boolean isNew;
            var id = this.idGenerator.GetId(type, out isNew);
            this.writer.Write(id);
            if (!isNew) {
                return false;
            }

            var assembly = type.Assembly;
            Boolean isNewAssembly;
            var id1 = this.idGenerator.GetId(assembly, out isNewAssembly);
            this.writer.Write(id1);
            if (isNewAssembly) {
                if (assembly == MainAssembly) {
                    this.writer.Write(String.Empty);
                } else {
                    this.writer.Write(assembly.GetName().Name);
                }
            }

            var ns = type.Namespace ?? String.Empty;
            // The namespace and the name are stored apart; the + 1 skips the dot. For "A.B.Widget"
            // with namespace "A.B", the name written is "Widget"; a type of no namespace keeps its name.
            var name = ns.Length == 0 ? type.FullName : type.FullName.Substring(ns.Length + 1);
            this.writer.Write(ns);
            this.writer.Write(name);
            return true;
        }

        private void WriteCollection(ICollection collection, Type collectionType, Type itemType) {
            var pc = collection as IListPersist;
            TypeCode typeCode;
            // With no item type, WriteObject works out each element's type code and writes it per
            // element; with one, the code is fixed here once and no element carries it.
            if (itemType == null) {
                typeCode = TypeCode.Object;
            } else {
                typeCode = Type.GetTypeCode(itemType);
            }
            // Count goes out before the loop, so it must match the number of elements the
            // enumeration yields.
            this.writer.Write(collection.Count);
            foreach (var element in collection) {
                Object item = element;
                if (pc != null) {
                    Int32[] indices;
                    // IListPersist maps each element to its index path and stored item. The
                    // indices are written first, and an element without indices writes an empty
                    // path and no item.
                    pc.EnumeratedItemToIndex(element, out indices, out item);
                    // The path takes the private array form: an Int32 count and then raw Int32
                    // values, with no flag or ID.
                    this.WriteArray(indices ?? new Int32[0], typeof(Int32));
                    if (indices == null) {
                        continue;
                    }
                }
                this.WriteObject(item, itemType, typeCode);
            }
        }

        /// <summary>
        /// Only the first dimension's length is written as the count. With no item type, each
        /// element goes through WriteObject with its own type code; otherwise the array must really
        /// have that element type, since every primitive case casts it to that array type.
        /// </summary>
        private void WriteArray(Array array, Type itemType) {
            var count = array.GetLength(0);
            this.writer.Write(count);
            if (itemType == null) {
                foreach (var item in array) {
                    this.WriteObject(item, null, TypeCode.Object);
                }
                return;
            }
            // Primitive and Decimal items are written raw with no per-item marker; DateTime takes
            // the Kind and Ticks form; DBNull writes nothing past the count; any other code, such
            // as Object, sends each item through WriteObject with the known type.
            var typeCode = Type.GetTypeCode(itemType);
            switch (typeCode) {
                case TypeCode.DBNull:
                    break;
                case TypeCode.Boolean:
                    var arr1 = (Boolean[])array;
                    for (var i = 0; i < count; ++i) {
                        this.writer.Write(arr1[i]);
                    }
                    break;
                case TypeCode.Char:
                    var arr2 = (Char[])array;
                    for (var i = 0; i < count; ++i) {
                        this.writer.Write(arr2[i]);
                    }
                    break;
                case TypeCode.SByte:
                    var arr3 = (SByte[])array;
                    for (var i = 0; i < count; ++i) {
                        this.writer.Write(arr3[i]);
                    }
                    break;
                case TypeCode.Byte:
                    var arr4 = (Byte[])array;
                    for (var i = 0; i < count; ++i) {
                        this.writer.Write(arr4[i]);
                    }
                    break;
                case TypeCode.Int16:
                    var arr5 = (Int16[])array;
                    for (var i = 0; i < count; ++i) {
                        this.writer.Write(arr5[i]);
                    }
                    break;
                case TypeCode.UInt16:
                    var arr6 = (UInt16[])array;
                    for (var i = 0; i < count; ++i) {
                        this.writer.Write(arr6[i]);
                    }
                    break;
                case TypeCode.Int32:
                    var arr7 = (Int32[])array;
                    for (var i = 0; i < count; ++i) {
                        this.writer.Write(arr7[i]);
                    }
                    break;
                case TypeCode.UInt32:
                    var arr8 = (UInt32[])array;
                    for (var i = 0; i < count; ++i) {
                        this.writer.Write(arr8[i]);
                    }
                    break;
                case TypeCode.Int64:
                    var arr9 = (Int64[])array;
                    for (var i = 0; i < count; ++i) {
                        this.writer.Write(arr9[i]);
                    }
                    break;
                case TypeCode.UInt64:
                    var arr10 = (UInt64[])array;
                    for (var i = 0; i < count; ++i) {
                        this.writer.Write(arr10[i]);
                    }
                    break;
                case TypeCode.Single:
                    var arr11 = (Single[])array;
                    for (var i = 0; i < count; ++i) {
                        this.writer.Write(arr11[i]);
                    }
                    break;
                case TypeCode.Double:
                    var arr12 = (Double[])array;
                    for (var i = 0; i < count; ++i) {
                        this.writer.Write(arr12[i]);
                    }
                    break;
                case TypeCode.Decimal:
                    var arr13 = (Decimal[])array;
                    for (var i = 0; i < count; ++i) {
                        this.writer.Write(arr13[i]);
                    }
                    break;
                case TypeCode.DateTime:
                    var arr14 = (DateTime[])array;
                    for (var i = 0; i < count; ++i) {
                        this.Write(null, arr14[i]);
                    }
                    break;
                case TypeCode.String:
                    var arr15 = (String[])array;
                    for (var i = 0; i < count; ++i) {
                        // Strings take the null-flag form, so a null item is kept.
                        this.Write(null, arr15[i]);
                    }
                    break;
                default:
                    foreach (var item in array) {
                        this.WriteObject(item, itemType, typeCode);
                    }
                    break;
            }
        }

        /// <summary>
        /// With no known type, one TypeCode byte comes first: Empty (0) for null, or the value's
        /// own code, e.g. 9 for an Int32. Enums are forced to Object because Type.GetTypeCode
        /// reports an enum's underlying integral code, which would make it look like a plain
        /// number.
        /// </summary>
        private void WriteObject(Object obj, Type objType, TypeCode typeCode) {
            var typeUnknown = objType == null;
            if (typeUnknown) {
                if (obj == null) {
                    typeCode = TypeCode.Empty;
                } else {
                    objType = obj.GetType();
                    typeCode = objType.IsEnum ? TypeCode.Object : Type.GetTypeCode(objType);
                }
                this.writer.Write((Byte)typeCode);
            }
            // For Object a kind byte follows, 0 for an enum, 1 for Color, 3 for an array and 2
            // otherwise, and the type is written only when it was not known, never for Color.
            if (typeCode == TypeCode.Object) {
                if (objType.IsEnum) {
                    this.writer.Write((Byte)0);
                    if (typeUnknown) {
                        this.AddType(objType);
                    }
                } else if (obj is Color) {
                    this.writer.Write((Byte)1);
                } else if (objType.IsArray) {
                    this.writer.Write((Byte)3);
                    if (typeUnknown) {
                        this.AddType(objType);
                    }
                } else {
                    this.writer.Write((Byte)2);
                    if (typeUnknown) {
                        this.AddType(objType);
                    }
                }
            }
            // The value goes out under the fixed name "item" with the type and code settled above;
            // for an untyped null both are null and Empty.
            SerializationExtenders.Write(this, "item", obj, objType, typeCode);
        }
    }
}

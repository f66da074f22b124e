/*
 * Restores a saved object graph from a binary stream by reading fixed-layout values in exactly the
 * order they were written, since the format carries no property names. Start checks the signature
 * and reads the header, which sets the main assembly name and the saved namespace that type
 * resolution needs later. Objects, fonts, arrays, types and assemblies share one table of 64-bit
 * keys: key 0 stands for null, a known key returns the earlier instance, and a new key is followed
 * by its data and registered, so repeated and circular references resolve to one instance.
 * Collections and arrays are filled item by item through a helper that reads a type code, a marker
 * and a type as needed, then hands off to the serialization extenders.
 */
namespace SysaVo.WinForms.Internal
{
    using System;
    using System.IO;
    using System.Drawing;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Reflection;

    #region class PersistBinaryRead

    /// <summary>This class reads persisted data from a binary stream.</summary>
    [CLSCompliant(false)]
    public sealed class PersistBinaryRead : PersistBinaryBase, IPersistReader, IPersistBase, IDisposable
    {
        /// <summary>
        /// Source of every value; each Read call advances it, so calls must mirror the writer's
        /// order exactly.
        /// </summary>
        private BinaryReader reader;
        /// <summary>
        /// Maps stream keys to instances already read: objects, fonts, arrays, types and assemblies
        /// all share it, so their keys must not collide, since Add throws on a duplicate. Key 0 is
        /// never stored; it means null.
        /// </summary>
        private Dictionary<long, object> objects;
        /// <summary>
        /// Namespace recorded in the header by Start; ReadType swaps it for MainNamespace on
        /// main-assembly types and dereferences it, so Start must run before any type is read.
        /// </summary>
        private string savedNamespace;
        private bool matchAssembly = true;

        /// <summary>Constructs the object with a given stream as argument.</summary>
        public PersistBinaryRead(Stream stream)
            : this(new BinaryReader(stream))
        {
        }

        /// <summary>Constructs the object with a given reader as argument.</summary>
        public PersistBinaryRead(BinaryReader reader)
        {
            // Dispose has an empty body, so the reader and its stream stay open and remain the
            // caller's to close.
            this.reader = reader;
            this.objects = new Dictionary<long, object>();
        }

        /// <summary>Specifies to match the assembly when reading objects.</summary>
        public bool MatchAssembly
        {
            get { return this.matchAssembly; }
            set { this.matchAssembly = value; }
        }

        /// <summary>Reads a <c>bool</c> value.</summary>
        public bool Read(string propertyName, ref bool value)
        {
            // The property name is ignored in every overload here: the layout is positional, so a
            // value is identified only by where it falls in the stream.
            value = this.reader.ReadBoolean();
            return true;
        }

        /// <summary>Reads a <c>byte</c> value.</summary>
        public bool Read(string propertyName, ref byte value)
        {
            value = this.reader.ReadByte();
            return true;
        }

        /// <summary>Reads a <c>short</c> value.</summary>
        public bool Read(string propertyName, ref short value)
        {
            value = this.reader.ReadInt16();
            return true;
        }

        /// <summary>Reads a <c>ushort</c> value.</summary>
        public bool Read(string propertyName, ref ushort value)
        {
            value = this.reader.ReadUInt16();
            return true;
        }

        /// <summary>Reads a <c>int</c> value.</summary>
        public bool Read(string propertyName, ref int value)
        {
            value = this.reader.ReadInt32();
            return true;
        }

        /// <summary>Reads a <c>uint</c> value.</summary>
        public bool Read(string propertyName, ref uint value)
        {
            value = this.reader.ReadUInt32();
            return true;
        }

        /// <summary>Reads a <c>long</c> value.</summary>
        public bool Read(string propertyName, ref long value)
        {
            value = this.reader.ReadInt64();
            return true;
        }

        /// <summary>Reads a <c>ulong</c> value.</summary>
        public bool Read(string propertyName, ref ulong value)
        {
            value = this.reader.ReadUInt64();
            return true;
        }

        /// <summary>Reads a <c>double</c> value.</summary>
        public bool Read(string propertyName, ref double value)
        {
            value = this.reader.ReadDouble();
            return true;
        }

        /// <summary>Reads a <c>float</c> value.</summary>
        public bool Read(string propertyName, ref float value)
        {
            value = this.reader.ReadSingle();
            return true;
        }

        /// <summary>Reads a <c>string</c> value.</summary>
        public bool Read(string propertyName, ref string value)
        {
            // A leading flag byte separates null from a string: 0 means null and nothing follows;
            // any other value is followed by the length-prefixed string, so an empty string stays
            // distinct from null.
            byte byteValue = this.reader.ReadByte();

            if (byteValue == 0)
            {
                value = null;
            }
            else
            {
                value = this.reader.ReadString();
            }

            return true;
        }

        /// <summary>Reads a <see cref="Type"/> object.</summary>
        public bool Read(string propertyName, ref Type value)
        {
            // Goes through the shared key table, so a type written more than once is resolved only
            // the first time.
            value = this.ReadType();
            return true;
        }

        /// <summary>Reads a <see cref="Color"/> object.</summary>
        public bool Read(string propertyName, ref Color value)
        {
            value = this.ReadColor();
            return true;
        }

        /// <summary>Reads a <see cref="Font"/> object.</summary>
        public bool Read(string propertyName, ref Font value)
        {
            long key;
            bool exists;
            // Fonts are shared by key: a known key returns the same Font instance, and key 0
            // reports exists with a null value, so the else branch yields null.
            object keyValue = this.ReadObject(out exists, out key);

            if (!exists)
            {
                int index = 0;
                int count = 0;
                this.Read(propertyName, ref count);
                // Layout after a new key: the name count, that many strings, the size as a float,
                // then the style as an 8-byte enum.
                string[] names = new string[count];

                while (index < count)
                {
                    this.Read(propertyName, ref names[index]);
                    index++;
                }

                float size = default(float);
                this.Read(propertyName, ref size);

                FontStyle style = (FontStyle)this.ReadEnum(propertyName, typeof(FontStyle), out exists);

                // Only the first name is used and the size is taken in points. Example: names
                // {"A","B"} and size 9 give a 9-point font named A.
                value = new Font(names[0], size, style, GraphicsUnit.Point);
                // The key is nonzero here, because key 0 reports exists and takes the other
                // branch.
                this.objects.Add(key, value);
                return true;
            }
            else
            {
                value = (Font)keyValue;
                return true;
            }
        }

        /// <summary>Reads a <see cref="Image"/> object.</summary>
        public bool Read(string propertyName, ref Image value)
        {
            // Images carry no key: a 32-bit length precedes the encoded bytes, and length 0 means
            // null with nothing more read.
            int length = this.reader.ReadInt32();

            if (length == 0)
            {
                value = null;
            }
            else
            {
                byte[] buffer = this.reader.ReadBytes(length);

                MemoryStream ms = new MemoryStream(buffer);

                // The MemoryStream is not disposed here, which Image.FromStream needs, as it may
                // read from the stream while the image lives.
                value = Image.FromStream(ms);
            }

            return true;
        }

        /// <summary>Reads a <see cref="DateTime"/> object.</summary>
        public bool Read(string propertyName, ref DateTime value)
        {
            // Kind comes first as one byte, then the 64-bit tick count; together they rebuild the
            // value with its Local, Utc or Unspecified kind.
            DateTimeKind kind = (DateTimeKind)this.reader.ReadByte();
            long ticks = this.reader.ReadInt64();

            value = new DateTime(ticks, kind);

            return true;
        }

        /// <summary>Reads a <see cref="CultureInfo"/> object: its name, then the number-format overrides.</summary>
        public bool Read(string propertyName, ref CultureInfo value)
        {
            string name = null;
            this.Read(propertyName, ref name);

            // A null name ends the record; nothing else follows for a null culture.
            if (name == null)
            {
                value = null;
                return true;
            }

            // Four overrides follow in fixed order: group separator, negative number pattern,
            // currency symbol, currency negative pattern; text and pattern are reused for each
            // pair.
            CultureInfo culture = new CultureInfo(name);
            string text = null;
            int pattern = 0;
            this.Read(propertyName, ref text);
            culture.NumberFormat.NumberGroupSeparator = text;
            this.Read(propertyName, ref pattern);
            culture.NumberFormat.NumberNegativePattern = pattern;
            this.Read(propertyName, ref text);
            culture.NumberFormat.CurrencySymbol = text;
            this.Read(propertyName, ref pattern);
            culture.NumberFormat.CurrencyNegativePattern = pattern;

            value = culture;
            return true;
        }

        /// <summary>Where we are reading an enum.</summary>
        public ulong ReadEnum(string propertyName, Type enumType, out bool wasRead)
        {
            // Every enum takes eight bytes read as ulong whatever its underlying type; enumType is
            // not consulted, and the caller casts the result, as the Font reader does with
            // FontStyle.
            wasRead = true;

            return this.reader.ReadUInt64();
        }

        /// <summary>Reads an object.</summary>
        public object ReadObject(string propertyName, object reference, Type type, out bool wasRead)
        {
            // wasRead is set without condition; a null result comes from key 0 or a type that
            // could not be resolved.
            wasRead = true;

            // OpenElement and CloseElement bracket the read so element nesting matches the
            // writer's; the reference passed in is reused when its runtime type matches the stored
            // one.
            this.OpenElement(propertyName);

            bool exists;
            object value = this.ReadObject(propertyName, type, reference, out exists);

            this.CloseElement();

            return value;
        }

        /// <summary>Reads a collection of items to the underlying format.</summary>
        public ICollection ReadCollection(string propertyName, ICollection collection,
            Type collectionType, Type itemType, out bool wasRead)
        {
            wasRead = true;

            this.OpenElement(propertyName);

            bool exists;

            // The collection itself is resolved first through the key table; its items follow only
            // when the key is new.
            collection = (ICollection)this.ReadObject(propertyName, collectionType, collection, out exists);

            // A repeated key returns the earlier collection, already filled, and key 0 gives null
            // with exists set, so in both cases no item data is read.
            if (!exists)
            {
                if (collection != null)
                {
                    // IListPersist collections take items by index path; anything else is cast to
                    // IList, which throws InvalidCastException if the type implements neither.
                    IListPersist list = collection as IListPersist;

                    if (list != null)
                    {
                        this.ReadCollection(list, itemType);
                    }
                    else
                    {
                        this.ReadCollection((IList)collection, itemType);
                    }
                }
            }

            this.CloseElement();

            return collection;
        }

        /// <summary>Reads an array to the underlying format.</summary>
        public Array ReadArray(string propertyName, Array array, Type arrayType, Type itemType, out bool wasRead)
        {
            wasRead = true;

            this.OpenElement(propertyName);
            // A boolean precedes every array, so a null array takes one byte and no key.
            bool hasValue = this.reader.ReadBoolean();

            Array value = null;

            if (hasValue)
            {
                bool exists;
                long key;
                // After hasValue the key decides: a known key returns the shared array, and key 0
                // gives null.
                value = (Array)this.ReadObject(out exists, out key);

                if (!exists)
                {
                    // When the caller gives no array type, a type record is read from the stream
                    // before the element count.
                    value = this.ReadArray(arrayType ?? this.ReadType(), itemType);
                    // Registered after all elements are read, unlike objects in ReadObject, which
                    // are registered before Load.
                    this.objects.Add(key, value);
                }
            }

            this.CloseElement();

            return value;
        }

        /// <summary>Checks the signature and reads the header.</summary>
        public bool Start(object mainObject, string signature)
        {
            int index = 0;
            int count = signature.Length;
            // ReadChars decodes with the reader's encoding, so the signature is compared as text;
            // a mismatch returns false with the stream already past the compared characters.
            char[] chars = this.reader.ReadChars(count);

            while (index < count)
            {
                if (chars[index] != signature[index])
                {
                    return false;
                }
                index++;
            }

            // Base setup runs only once the signature matches, and before the header fields are
            // read.
            this.Start(mainObject);

            ushort version = this.reader.ReadUInt16();
            // The flags field is read to keep the stream aligned; nothing here acts on it.
            int flags = this.reader.ReadInt32();

            // Only the low byte of the version selects the format. Example: 0x0201 gives format
            // byte 1, which adds the Java style; 0x0102 gives 2 and leaves the style alone.
            byte formatVersion = (byte)(version & 0x000000ff);

            if (formatVersion == 1)
            {
                this.Style |= PersistableStyle.Java;
            }

            // Types later saved with an empty assembly name or with this name resolve to
            // MainAssembly.
            this.MainAssemblyName = this.reader.ReadString();
            this.savedNamespace = this.reader.ReadString();

            return true;
        }

        /// <summary>Disposes the object.</summary>
        public void Dispose()
        {
        }

        /// <summary>The binary reader object.</summary>
        public BinaryReader Reader
        {
            // Reads made directly through this reader move the same position that this class's own
            // reads depend on.
            get { return this.reader; }
        }

        private object ReadObject(string name, Type type, object reference, out bool exists)
        {
            long key;
            // Key 0 or a key already in the table ends the read here, returning null or the
            // earlier instance.
            object value = this.ReadObject(out exists, out key);

            if (exists)
            {
                return value;
            }

            if (type == null)
            {
                // With no type from the caller, a type record follows the key in the stream.
                type = this.ReadType();
            }

            // A type that is absent or not found yields null without creating an object.
            if (type == null)
            {
                return null;
            }

            // An existing reference is reused only on an exact runtime-type match; a subclass or
            // any other type is replaced by a new instance from SerializerBase.
            if (reference == null || reference.GetType() != type)
            {
                EventHandler handler = null;

                if (type.Assembly != this.MainAssembly)
                {
                    // Types outside the main assembly get CreateObjectDelegate as the creation
                    // handler.
                    handler = new EventHandler(this.CreateObjectDelegate);
                }

                reference = SerializerBase.GetUninitializedObject(type, handler, this.MainAssembly);
            }

            if (key != 0)
            {
                this.objects.Add(key, reference); // ensure this happens before Load() so loops are read properly
            }

            IPersistable persistable = reference as IPersistable;

            if (persistable != null)
            {
                // Load reads the object's own fields from this reader; an object that is not
                // IPersistable is returned as created, with no further data read.
                persistable.Load(this);
            }

            return reference;
        }

        private object ReadObject(out bool exists, out long key)
        {
            // Every object record starts with a 64-bit key.
            key = this.reader.ReadInt64();

            if (key == 0)
            {
                exists = true;
                return null;
            }

            object value;
            // exists is false for a new key, and the caller must then read the object's data and
            // register the key.
            exists = this.objects.TryGetValue(key, out value);
            return value;
        }

        private Type ReadType()
        {
            // Type records use the same key table: 0 means no type, and a known key returns the
            // cached Type with nothing more read.
            long key = this.reader.ReadInt64();

            if (key == 0)
            {
                return null;
            }

            object value;

            if (this.objects.TryGetValue(key, out value))
            {
                return (Type)value;
            }

            // A new type is followed by its assembly key, itself cached; the assembly name is
            // present only the first time that key appears.
            long assemblyKey = this.reader.ReadInt64();

            Assembly assembly;
            object assemblyValue;

            if (this.objects.TryGetValue(assemblyKey, out assemblyValue))
            {
                assembly = (Assembly)assemblyValue;
            }
            else
            {
                string assemblyName = this.reader.ReadString();

                // An empty name or the header's main assembly name maps to the loaded main
                // assembly rather than being resolved by name.
                if (assemblyName.Length == 0 || assemblyName == this.MainAssemblyName)
                {
                    assembly = this.MainAssembly;
                }
                else
                {
                    assembly = this.ResolveAssembly(assemblyName, true);
                }

                this.objects.Add(assemblyKey, assembly);
            }

            string typeNamespace = this.reader.ReadString();
            string typeName = this.reader.ReadString();

            // A main object of no namespace saved an empty one, which has nothing to replace.
            if (assembly == this.MainAssembly && this.savedNamespace.Length != 0)
            {
                // Example: saved namespace "Old.App", main namespace "New.App" and stored
                // "Old.App.Shapes" give "New.App.Shapes"; Replace substitutes every occurrence,
                // not only a leading one.
                typeNamespace = typeNamespace.Replace(this.savedNamespace, this.MainNamespace);
            }
            else
            {
                // Types from other assemblies pass through SerializerBase.ResolveNamespace
                // instead.
                typeNamespace = SerializerBase.ResolveNamespace(typeNamespace);
            }

            // A type with no namespace is looked up by its bare name.
            string name = typeNamespace.Length == 0 ? typeName : typeNamespace + "." + typeName;

            Type type = assembly.GetType(name);

            if (type == null)
            {
                // When GetType misses, every type in the assembly is scanned for an exact FullName
                // match.
                Type[] types = assembly.GetTypes();

                int index = 0;
                int count = types.Length;

                while (index < count)
                {
                    if (types[index].FullName == name)
                    {
                        type = types[index];
                        break;
                    }
                    index++;
                }
            }

            if (type == null)
            {
                // A type that is not found is traced, not cached, and returned as null.
                TraceManager.TraceEvent(TraceEventType.Error, "Serializing: Type is null {0}{1}", typeNamespace, typeName);
            }
            else
            {
                this.objects.Add(key, type);
            }

            return type;
        }

        private void ReadCollection(IList collection, Type itemType)
        {
            // With KeepOldValues the existing items are updated in place; otherwise the list is
            // cleared and refilled.
            bool keepOldValues = (this.Style & PersistableStyle.KeepOldValues) != 0;

            TypeCode code = TypeCode.Object;

            if (itemType != null)
            {
                // Without an item type, code stays Object and each item carries its own type code
                // in the stream.
                code = Type.GetTypeCode(itemType);
            }

            ITraceableCollection traceable = collection as ITraceableCollection;

            if (!keepOldValues)
            {
                collection.Clear();
            }
            else if (traceable != null)
            {
                // AdjustToOperations runs before reading when old values are kept; ClearOperations
                // runs after a full refill.
                traceable.AdjustToOperations();
            }

            int expected = this.reader.ReadInt32();
            int index = 0;

            while (index < expected)
            {
                object oldValue = null;

                try
                {
                    // Any failure fetching the old item is swallowed, leaving oldValue null, so
                    // the item is read without one.
                    if (keepOldValues && index < collection.Count)
                    {
                        oldValue = collection[index];
                    }
                }
                catch
                {
                }

                // The old item goes to the read together with the known item type and code.
                object value = this.ReadObject(oldValue, itemType, code);

                if (!keepOldValues)
                {
                    collection.Add(value);
                }
                else if (value != oldValue)
                {
                    // Replacement happens only when the read returns a different instance; a
                    // longer stored list appends past the current end, and a shorter one leaves
                    // the trailing old items in place.
                    if (index < collection.Count)
                    {
                        collection[index] = value;
                    }
                    else
                    {
                        collection.Add(value);
                    }
                }
                index++;
            }

            if (!keepOldValues && traceable != null)
            {
                traceable.ClearOperations();
            }
        }

        private void ReadCollection(IListPersist collection, Type itemType)
        {
            // The same keep-or-clear rule as the IList overload, but items are placed by index
            // path rather than by position.
            bool keepOldValues = (this.Style & PersistableStyle.KeepOldValues) != 0;

            TypeCode code = TypeCode.Object;

            if (itemType != null)
            {
                code = Type.GetTypeCode(itemType);
            }

            int[] indexes;
            object position;
            // Called with null before any change; a null index array marks a collection that takes
            // no indexed items.
            collection.EnumeratedItemToIndex(null, out indexes, out position);

            ITraceableCollection traceable = collection as ITraceableCollection;

            if (!keepOldValues)
            {
                collection.Clear();
            }
            else if (traceable != null)
            {
                traceable.AdjustToOperations();
            }

            if (indexes == null)
            {
                // Clearing the local reference still reads every element record, so the stream
                // stays aligned, but nothing is stored.
                collection = null;
            }

            int elements = this.reader.ReadInt32();
            int count = 0;

            while (count < elements)
            {
                object oldItem = null;
                bool found = true;

                try
                {
                    // Each element begins with its index path, read as an int array: a count
                    // followed by that many 32-bit ints.
                    indexes = (int[])this.ReadArray(typeof(int[]), typeof(int));

                    // An empty path stands for an element written without indexes and without item.
                    if (indexes == null || indexes.Length == 0)
                    {
                        found = false;
                    }

                    if (keepOldValues)
                    {
                        // Any failure reading the path or fetching the old item, including on a
                        // nulled collection, is swallowed and leaves oldItem null.
                        oldItem = collection.ItemFromIndex(indexes);
                    }
                }
                catch
                {
                }

                if (found)
                {
                    object item = this.ReadObject(oldItem, itemType, code);

                    // A collection that reports no indexes takes no item; the item is still read.
                    if (collection != null && (!keepOldValues || item != oldItem))
                    {
                        collection.SetItem(indexes, item);
                    }
                }
                count++;
            }

            if (!keepOldValues && traceable != null)
            {
                traceable.ClearOperations();
            }
        }

        private Array ReadArray(Type arrayType, Type itemType)
        {
            // The count comes first; the array created here is returned only for DBNull items and
            // for items read one object at a time.
            int elements = this.reader.ReadInt32();
            Array array = Array.CreateInstance(arrayType.GetElementType(), elements);

            TypeCode code = TypeCode.Object;

            if (itemType != null)
            {
                code = Type.GetTypeCode(itemType);

                // Enums take the per-item path, since their type code would be that of the
                // underlying integer.
                switch (itemType.IsEnum ? TypeCode.Object : code)
                {
                    case TypeCode.DBNull:
                        // DBNull items carry no data, so the array keeps its default elements.
                        return array;

                    case TypeCode.Boolean:
                        bool[] booleans = new bool[elements];
                        for (int index = 0; index < elements; index++) booleans[index] = this.reader.ReadBoolean();
                        // Primitive cases read raw values back to back and return a new typed
                        // array in place of the one created above.
                        return booleans;

                    case TypeCode.Char:
                        char[] chars = new char[elements];
                        for (int index = 0; index < elements; index++) chars[index] = this.reader.ReadChar();
                        return chars;

                    case TypeCode.SByte:
                        sbyte[] sbytes = new sbyte[elements];
                        for (int index = 0; index < elements; index++) sbytes[index] = this.reader.ReadSByte();
                        return sbytes;

                    case TypeCode.Byte:
                        byte[] bytes = new byte[elements];
                        for (int index = 0; index < elements; index++) bytes[index] = this.reader.ReadByte();
                        return bytes;

                    case TypeCode.Int16:
                        short[] shorts = new short[elements];
                        for (int index = 0; index < elements; index++) shorts[index] = this.reader.ReadInt16();
                        return shorts;

                    case TypeCode.UInt16:
                        ushort[] ushorts = new ushort[elements];
                        for (int index = 0; index < elements; index++) ushorts[index] = this.reader.ReadUInt16();
                        return ushorts;

                    case TypeCode.Int32:
                        int[] ints = new int[elements];
                        for (int index = 0; index < elements; index++) ints[index] = this.reader.ReadInt32();
                        return ints;

                    case TypeCode.UInt32:
                        uint[] uints = new uint[elements];
                        for (int index = 0; index < elements; index++) uints[index] = this.reader.ReadUInt32();
                        return uints;

                    case TypeCode.Int64:
                        long[] longs = new long[elements];
                        for (int index = 0; index < elements; index++) longs[index] = this.reader.ReadInt64();
                        return longs;

                    case TypeCode.UInt64:
                        ulong[] ulongs = new ulong[elements];
                        for (int index = 0; index < elements; index++) ulongs[index] = this.reader.ReadUInt64();
                        return ulongs;

                    case TypeCode.Single:
                        float[] floats = new float[elements];
                        for (int index = 0; index < elements; index++) floats[index] = this.reader.ReadSingle();
                        return floats;

                    case TypeCode.Double:
                        double[] doubles = new double[elements];
                        for (int index = 0; index < elements; index++) doubles[index] = this.reader.ReadDouble();
                        return doubles;

                    case TypeCode.Decimal:
                        decimal[] decimals = new decimal[elements];
                        for (int index = 0; index < elements; index++) decimals[index] = this.reader.ReadDecimal();
                        return decimals;

                    case TypeCode.DateTime:
                        DateTime[] dates = new DateTime[elements];
                        // Dates and strings reuse the single-value readers, so each string keeps
                        // its null flag and each date its kind byte.
                        for (int index = 0; index < elements; index++) this.Read(null, ref dates[index]);
                        return dates;

                    case TypeCode.String:
                        string[] strings = new string[elements];
                        for (int index = 0; index < elements; index++) this.Read(null, ref strings[index]);
                        return strings;
                }
            }

            int xi = 0;
            for (; xi < elements; xi++)
            {
                // Other items go through the item reader, which may read a type code, a marker and
                // a type for each element.
                object item = this.ReadObject(null, itemType, code);
                array.SetValue(item, xi);
            }

            return array;
        }

        private object ReadObject(object item, Type itemType, TypeCode itemCode)
        {
            bool typeMissing = itemType == null;

            if (typeMissing)
            {
                // Without a known item type, a type code byte precedes each item.
                itemCode = (TypeCode)this.reader.ReadByte();
            }

            if (itemCode == TypeCode.Object)
            {
                // Object items always carry a marker byte, even when the type is known: 1 means a
                // Color, and any other value falls back to the given type or to a type record read
                // next.
                byte value = this.reader.ReadByte();

                if (value == 1)
                {
                    itemType = typeof(Color);
                }
                else if (typeMissing)
                {
                    itemType = this.ReadType();
                }
            }

            bool exists;
            // The resolved type and code go to SerializationExtenders, which reads the value
            // itself.
            return SerializationExtenders.Read(this, "item", item, itemType, itemCode, out exists);
        }

        private Color ReadColor()
        {
            // A 16-bit tag chooses the form: -1 for explicit ARGB bytes, -2 for Color.Empty, and
            // any other value for a KnownColor.
            short value = this.reader.ReadInt16();

            switch (value)
            {
                case -1:
                    byte alpha = this.reader.ReadByte();
                    byte red = this.reader.ReadByte();
                    byte green = this.reader.ReadByte();
                    byte blue = this.reader.ReadByte();

                    if (alpha == 0)
                    {
                        // An alpha of 0 gives Transparent whatever the RGB bytes are. Example:
                        // bytes 0,255,0,0 read as Transparent, while 255,255,0,0 give opaque red.
                        return Color.Transparent;
                    }

                    return Color.FromArgb((int)alpha, (int)red, (int)green, (int)blue);

                case -2:
                    return Color.Empty;

                default:
                    // The tag is cast straight to KnownColor, so it must follow that enumeration's
                    // numbering.
                    return Color.FromKnownColor((KnownColor)((int)value));
            }
        }
    }

    #endregion
}

/*
 * Reads values back from a human-readable, element-based persist format into objects, while a
 * derived class does the actual node and attribute access through the abstract members. Start
 * resets two stacks: one of open element scopes, and one of assemblies used to resolve type names,
 * seeded with MainAssembly. OpenElement pushes a scope for a named child node and CloseElement
 * pops it, so nested reads of objects, collections, arrays, fonts and types must pair each
 * successful open with exactly one close. The numeric, boolean, string and date reads fetch the
 * element text and parse it with Culture; on a miss or a parse failure the caller's value is left
 * as it was and false is returned. Objects are reused or created through GetObject and then filled
 * through IPersistable.Load, which calls back into these same reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Timers;
using System.Globalization;


namespace SysaVo.WinForms.Internal
{
    [CLSCompliant( false )]
    public abstract class PersistTextRead : SerializerBase, IPersistReader, IPersistBase, IDisposable
    {
        /// <summary>
        /// One entry of the open-element stack, pairing the expanded node with whether reading a
        /// type attribute inside it pushed an assembly that CloseElement must pop again.
        /// </summary>
        private sealed class ElementScope
        {
            /// <summary>
            /// The node returned by ExpandNode; it is handed back to CollapseNode on close, or to
            /// CloseValue from Close.
            /// </summary>
            public object Node;
            /// <summary>
            /// Set by GetTypeFromText; at most one assembly is pushed per scope, because a second
            /// push first pops the earlier one.
            /// </summary>
            public bool AssemblyPushed;
        }

        /// <summary>
        /// The top entry is the assembly that type names without their own assembly attribute are
        /// resolved against; after Start the bottom entry is MainAssembly.
        /// </summary>
        private Stack<Assembly> m_assemblies;
        /// <summary>
        /// Open element scopes; the top entry is the node whose children and attributes the
        /// abstract members currently address.
        /// </summary>
        private Stack<ElementScope> m_objects;
        private CultureInfo m_culture;

        #region Abstract members
        /// <summary>
        /// Returns the text of the named element, or null when it is absent; every scalar read
        /// treats null as "not present". Item readers pass a null name to get the text of the item
        /// node itself.
        /// </summary>
        protected abstract string GetElementValue( string name );

        /// <summary>
        /// Makes the node current for reads and returns it, or null when it cannot be opened, in
        /// which case OpenElement fails.
        /// </summary>
        protected abstract object ExpandNode( object node );

        /// <summary>
        /// Undoes ExpandNode for a node; it is called for every node that was expanded, whether or
        /// not its item was read.
        /// </summary>
        protected abstract void CollapseNode( object parent );

        protected abstract string GetNodeName( object node );

        /// <summary>
        /// Looks up a child of the current node by name; null makes OpenElement return false.
        /// </summary>
        protected abstract object FindNode( string name );

        /// <summary>
        /// Called by Close for each scope still open when reading ends.
        /// </summary>
        protected abstract void CloseValue( object oldValue );

        /// <summary>
        /// Returns an attribute of the current node, or null when it is missing; the type, assembly
        /// and index lookups rely on that null.
        /// </summary>
        protected abstract string GetAttributeValue( string name );

        /// <summary>
        /// The child nodes of the current node, enumerated by the three GetItems overloads.
        /// </summary>
        protected abstract IEnumerable Childs
        {
            get;
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Only a default constructor for this class.
        /// </summary>
        protected PersistTextRead()
        {
            // KeepOldValues makes GetObject return an existing reference unchanged, so loading
            // fills the objects the caller passes in instead of replacing them.
            base.Style = PersistableStyle.KeepOldValues | PersistableStyle.HumanReadable;
            m_assemblies = new Stack<Assembly>();
            m_objects = new Stack<ElementScope>();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Getting or setting a culture which should be used to read Persist Streams.
        /// </summary>
        /// <seealso cref="CultureInfo"/>
        public CultureInfo Culture
        {
            // When this is null, the parse calls fall back to the current thread culture, as .NET
            // does for a null format provider.
            get { return m_culture; }
            set { m_culture = value; }
        }
        #endregion

        #region Functions
        /// <summary>
        /// Function which should be called before the first <see cref="IPersistBase.Read"/> or <see cref="IPersistBase.OpenElement"/> function
        /// is executed.
        /// </summary>
        /// <seealso cref="IPersistBase.Read"/>
        /// <seealso cref="IPersistBase.OpenElement"/>
        /// <param name="mainObject">The main object to be loaded with <see cref="IPersistBase.Read"/> into another object by calling <see cref="IPersistBase.Load"/>.</param>
        /// <param name="signature">The signature of the Persist Stream or null.</param>
        /// <returns>True if the interface can be handled otherwise false.</returns>
        /// <seealso cref="Close"/>
        /// <seealso cref="IPersistBase"/>
        /// <seealso cref="IPersistWriter"/>
        public virtual bool Start( object mainObject, string signature )
        {
            // Both stacks are reset so that state left by an earlier read cannot affect which
            // assembly resolves type names.
            Start( mainObject );
            m_assemblies.Clear();
            m_assemblies.Push( MainAssembly );
            m_objects.Clear();
            return true;
        }

        /// <summary>
        /// Function which should be called when Persist Stream reading should be closed.
        /// </summary>
        public virtual void Close()
        {
            // A Stack enumerates from the top, so the innermost scopes still open are handed to
            // CloseValue first.
            foreach ( ElementScope scope in m_objects )
            {
                if ( scope != null )
                {
                    CloseValue( scope.Node );
                }
            }
            m_objects.Clear();
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        public void Dispose()
        {
            // Disposing only ends reading, so a using block around a read ends it the same way
            // Close does.
            Close();
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        /// <seealso cref="IPersistReader.Read(string, ref bool)"/>
        public bool Read( string propertyName, ref bool value )
        {
            string strValue = GetElementValue( propertyName );
            if ( strValue == null )
            {
                return false;
            }
            bool boolValue;
            // Boolean.TryParse accepts "True" or "False" in any letter case and ignores
            // surrounding white space; any other text returns false with value unchanged.
            if ( Boolean.TryParse( strValue, out boolValue ) )
            {
                value = boolValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        /// <seealso cref="IPersistReader.Read(string, ref byte)"/>
        public bool Read( string propertyName, ref byte value )
        {
            string strValue = GetElementValue( propertyName );
            if ( strValue == null )
            {
                return false;
            }
            byte byteValue;
            // NumberStyles.Any allows signs, thousands separators, a currency symbol, parentheses
            // and an exponent, all interpreted through Culture; a result out of range, such as
            // "300" for a byte, fails and leaves value unchanged.
            if ( Byte.TryParse( strValue, NumberStyles.Any, Culture, out byteValue ) )
            {
                value = byteValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        /// <seealso cref="IPersistReader.Read(string, ref short)"/>
        public bool Read( string propertyName, ref short value )
        {
            string strValue = GetElementValue( propertyName );
            if ( strValue == null )
            {
                return false;
            }
            short shortValue;
            if ( Int16.TryParse( strValue, NumberStyles.Any, Culture, out shortValue ) )
            {
                value = shortValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        /// <seealso cref="IPersistReader.Read(string, ref ushort)"/>
        public bool Read( string propertyName, ref ushort value )
        {
            string strValue = GetElementValue( propertyName );
            if ( strValue == null )
            {
                return false;
            }
            ushort ushortValue;
            if ( UInt16.TryParse( strValue, NumberStyles.Any, Culture, out ushortValue ) )
            {
                value = ushortValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        /// <seealso cref="IPersistReader.Read(string, ref int)"/>
        public bool Read( string propertyName, ref int value )
        {
            string strValue = GetElementValue( propertyName );
            if ( strValue == null )
            {
                return false;
            }
            int intValue;
            // With an English culture, text such as "1,234" parses to 1234; the group separator is
            // whatever Culture defines.
            if ( Int32.TryParse( strValue, NumberStyles.Any, Culture, out intValue ) )
            {
                value = intValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        /// <seealso cref="IPersistReader.Read(string, ref uint)"/>
        public bool Read( string propertyName, ref uint value )
        {
            string strValue = GetElementValue( propertyName );
            if ( strValue == null )
            {
                return false;
            }
            uint intValue;
            if ( UInt32.TryParse( strValue, NumberStyles.Any, Culture, out intValue ) )
            {
                value = intValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        /// <seealso cref="IPersistReader.Read(string, ref long)"/>
        public bool Read( string propertyName, ref long value )
        {
            string strValue = GetElementValue( propertyName );
            if ( strValue == null )
            {
                return false;
            }
            long longValue;
            if ( Int64.TryParse( strValue, NumberStyles.Any, Culture, out longValue ) )
            {
                value = longValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        /// <seealso cref="IPersistReader.Read(string, ref ulong)"/>
        public bool Read( string propertyName, ref ulong value )
        {
            string strValue = GetElementValue( propertyName );
            if ( strValue == null )
            {
                return false;
            }
            ulong ulongValue;
            if ( UInt64.TryParse( strValue, NumberStyles.Any, Culture, out ulongValue ) )
            {
                value = ulongValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        /// <seealso cref="IPersistReader.Read(string, ref double)"/>
        public bool Read( string propertyName, ref double value )
        {
            string strValue = GetElementValue( propertyName );
            if ( strValue == null )
            {
                return false;
            }
            double dangle;
            // The failure path of every numeric read is the same: value is not written, so the
            // caller's default survives.
            if ( Double.TryParse( strValue, NumberStyles.Any, Culture, out dangle ) )
            {
                value = dangle;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        /// <seealso cref="IPersistReader.Read(string, ref float)"/>
        public bool Read( string propertyName, ref float value )
        {
            string strValue = GetElementValue( propertyName );
            if ( strValue == null )
            {
                return false;
            }
            float fangle;
            if ( Single.TryParse( strValue, NumberStyles.Any, Culture, out fangle ) )
            {
                value = fangle;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        /// <seealso cref="IPersistReader.Read(string, ref string)"/>
        public bool Read( string propertyName, ref string value )
        {
            string strValue = GetElementValue( propertyName );
            if ( strValue == null )
            {
                return false;
            }
            // An empty string counts as read; only a missing element returns false.
            value = strValue;
            return true;
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        /// <seealso cref="IPersistReader.Read(string, ref CultureInfo)"/>
        public bool Read( string propertyName, ref CultureInfo value )
        {
            string culture = GetElementValue( propertyName );
            if ( culture == null )
            {
                return false;
            }
            // An unknown culture name makes this constructor throw. A culture created this way is
            // writable, which the number format assignments below depend on.
            value = new CultureInfo( culture );
            string groupBySeparator = value.NumberFormat.NumberGroupSeparator;
            int negativePattern = value.NumberFormat.NumberNegativePattern;
            string currencySymbol = value.NumberFormat.CurrencySymbol;
            // Each local starts at the culture's own setting, and a failed Read leaves it
            // unchanged, so only the stored overrides end up replacing anything.
            int currencyNegativePattern = value.NumberFormat.CurrencyNegativePattern;
            // The element holds only the name; an override of the number format is a value of its own,
            // and the culture keeps its own format where none is stored.
            Read( propertyName + ".NumberGroupSeparator", ref groupBySeparator );
            Read( propertyName + ".NumberNegativePattern", ref negativePattern );
            Read( propertyName + ".CurrencySymbol", ref currencySymbol );
            Read( propertyName + ".CurrencyNegativePattern", ref currencyNegativePattern );
            value.NumberFormat.NumberGroupSeparator = groupBySeparator;
            value.NumberFormat.NumberNegativePattern = negativePattern;
            value.NumberFormat.CurrencySymbol = currencySymbol;
            value.NumberFormat.CurrencyNegativePattern = currencyNegativePattern;
            return true;
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        /// <seealso cref="IPersistReader.Read(string, ref Type)"/>
        public bool Read( string propertyName, ref Type value )
        {
            // The type text is held in attributes of its own element, so that element is opened
            // and becomes the current node for GetTypeFromText.
            if ( !OpenElement( propertyName ) )
                return false;
            value = this.GetTypeFromText();
            CloseElementIfOpened( propertyName );
            return true;
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        /// <seealso cref="IPersistReader.Read(string, ref Color)"/>
        public bool Read( string propertyName, ref Color value )
        {
            string text = GetElementValue( propertyName );
            if ( text == null )
                return false;
            // The conversion from text is done by StringToColor; a missing element leaves value
            // unchanged.
            value = StringToColor( text );
            return true;
        }

        /// <seealso cref="IPersistReader.Read(string, ref Font)"/>
        public bool Read( string propertyName, ref Font value )
        {
            bool bold = false, underline = false, strikeout = false, italic = false;
            string font = null;
            float size = 0;
            FontStyle fontStyle;
            bool dummy;

            if ( !OpenElement( propertyName ) )
                return false;

            // With no existing font, the defaults are DefaultFontName at size 8 with no style;
            // otherwise the existing font supplies every value that is not stored.
            if ( value == null )
            {
                bold = false;
                italic = false;
                underline = false;
                strikeout = false;
                font = DefaultFontName;
                size = 8;
            }
            else
            {
                font = value.Name;
                bold = value.Bold;
                underline = value.Underline;
                strikeout = value.Strikeout;
                italic = value.Italic;
                size = value.Size;
            }

            // These names are looked up inside the font element that was just opened, not next to
            // it.
            string name = null;
            if ( Read( "Name", ref name ) )
                font = name;

            float readSize = 0;
            if ( Read( "Size", ref readSize ) )
                size = readSize;

            // dummy is only assigned to a style flag when its own Read succeeds, so a missing
            // Italic, for example, keeps the previous italic setting.
            dummy = false;
            if ( Read( "Bold", ref dummy ) )
                bold = dummy;
            if ( Read( "Italic", ref dummy ) )
                italic = dummy;
            if ( Read( "Underline", ref dummy ) )
                underline = dummy;
            if ( Read( "Strikeout", ref dummy ) )
                strikeout = dummy;

            // Flags are OR-ed onto Regular; for example, bold and underline stored as true give
            // Bold | Underline.
            fontStyle = FontStyle.Regular;
            if ( bold )
                fontStyle |= FontStyle.Bold;
            if ( italic )
                fontStyle |= FontStyle.Italic;
            if ( underline )
                fontStyle |= FontStyle.Underline;
            if ( strikeout )
                fontStyle |= FontStyle.Strikeout;

            // The size is always taken in points, and the element is closed only after the font is
            // built.
            value = new Font( font, size, fontStyle, GraphicsUnit.Point );
            CloseElement();
            return true;
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        /// <seealso cref="IPersistReader.Read(string, ref Image)"/>
        public bool Read( string propertyName, ref Image value )
        {
            string fileName = null;
            if ( !Read( propertyName, ref fileName ) )
                return false;
            // Only a file name is stored, and the image is loaded from that path; a missing or
            // unreadable file makes Image.FromFile throw.
            value = Image.FromFile( fileName );
            return true;
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        /// <seealso cref="IPersistReader.Read(string, ref DateTime)"/>
        public bool Read( string propertyName, ref DateTime value )
        {
            string text = GetElementValue( propertyName );
            if ( text == null )
                return false;
            bool flag;
            DateTime date;
            // RoundtripKind keeps the kind of the stored text, so a trailing "Z" gives a UTC
            // value; on failure value stays unchanged and false is returned.
            flag = DateTime.TryParse( text, Culture, DateTimeStyles.RoundtripKind, out date );
            if ( flag )
                value = date;
            return flag;
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        /// <seealso cref="IPersistReader.ReadEnum"/>
        public ulong ReadEnum( string propertyName, Type enumType, out bool wasRead )
        {
            ulong value;
            string text;

            wasRead = false;
            text = GetElementValue( propertyName );
            if ( text == null )
                return 0;

            try
            {
                // The parsed value is returned as raw bits in a ulong. An int underlying type is
                // sign-extended, so -1 becomes all bits set; ulong is converted directly, and any
                // other type goes through Int64. Parsing ignores case and also accepts numeric and
                // comma-separated flag text.
                if ( Enum.GetUnderlyingType( enumType ) == typeof( int ) )
                    value = ( ulong ) ( int ) Enum.Parse( enumType, text, true );
                else if ( Enum.GetUnderlyingType( enumType ) == typeof( ulong ) )
                    value = Convert.ToUInt64( Enum.Parse( enumType, text, true ) );
                else
                    value = ( ulong ) Convert.ToInt64( Enum.Parse( enumType, text, true ) );
                wasRead = true;
                return value;
            }
            catch ( ArgumentException )
            {
                // Text that names no member of the enum ends here with 0 and wasRead still false.
                return 0;
            }
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        /// <seealso cref="IPersistReader.ReadObject"/>
        public object ReadObject( string propertyName, object reference, Type type, out bool wasRead )
        {
            // A null name means the value sits in the current scope itself, as collection items
            // do, so nothing is opened here and nothing is closed at the end.
            if ( propertyName != null && !OpenElement( propertyName ) )
            {
                wasRead = false;
                return reference;
            }
            wasRead = true;
            // With no expected type, the type is read from attributes of the current node, which
            // may also switch the resolving assembly for the rest of this scope.
            if ( type == null )
                type = GetTypeFromText();
            // Load runs on the returned object, which may be the caller's own reference when
            // KeepOldValues is set.
            reference = GetObject( reference, type );
            IPersistable persistObject = reference as IPersistable;
            if ( persistObject != null )
                persistObject.Load( this );
            // Closing last keeps the element current while Load reads the object's members.
            CloseElementIfOpened( propertyName );
            return reference;
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        /// <seealso cref="IPersistReader.ReadCollection"/>
        public ICollection ReadCollection( string propertyName, ICollection collection, Type collectionType, Type itemType, out bool wasRead )
        {
            // wasRead is set to true before the open attempt, and stays true even when no
            // collection object results.
            wasRead = true;
            if ( propertyName != null && !OpenElement( propertyName ) )
            {
                wasRead = false;
                return collection;
            }
            if ( collectionType == null )
                collectionType = GetTypeFromText();
            // The result must be an ICollection, otherwise this cast throws.
            collection = ( ICollection ) GetObject( collection, collectionType );
            if ( collection != null )
            {
                // An IListPersist collection is filled in place at positions given by index
                // attributes; any other collection must also be an IList, which is cleared and
                // refilled in document order.
                IListPersist listPersist = collection as IListPersist;
                if ( listPersist != null )
                    GetItems( listPersist, itemType );
                else
                    GetItems( ( IList ) collection, itemType );
            }
            // The collection's own members are loaded after its items, inside the same element.
            IPersistable persistObject = collection as IPersistable;
            if ( persistObject != null )
                persistObject.Load( this );
            CloseElementIfOpened( propertyName );
            return collection;
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        /// <seealso cref="IPersistReader.ReadArray"/>
        public Array ReadArray( string propertyName, Array array, Type arrayType, Type itemType, out bool wasRead )
        {
            wasRead = true;
            if ( propertyName != null && !OpenElement( propertyName ) )
            {
                wasRead = false;
                return array;
            }
            if ( arrayType == null )
                arrayType = GetTypeFromText();
            array = GetItems( array, arrayType, itemType );
            CloseElementIfOpened( propertyName );
            return array;
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        /// <seealso cref="IPersistReader.OpenElement"/>
        public bool OpenElement( string name )
        {
            // Both the lookup and the expansion must succeed; nothing is pushed if either returns
            // null.
            object element = FindNode( name );
            if ( element == null )
                return false;
            object node = ExpandNode( element );
            if ( node == null )
                return false;
            // Each successful open adds one scope, and it must be popped by exactly one
            // CloseElement.
            ElementScope scope = new ElementScope();
            scope.Node = node;
            m_objects.Push( scope );
            return true;
        }

        /// <seealso cref="IPersistReader.CloseElement"/>
        public void CloseElement()
        {
            // Pop throws on an empty stack, so CloseElement is valid only after a successful
            // OpenElement.
            ElementScope lastScope = m_objects.Pop();
            // The assembly is popped before the node collapses, so type names read later resolve
            // against the enclosing scope's assembly again.
            if ( lastScope.AssemblyPushed )
                m_assemblies.Pop();
            CollapseNode( lastScope.Node );
        }
        #endregion

        #region Private functions
        private void CloseElementIfOpened( string name )
        {
            // This matches the open condition in the callers: only a named element was opened, so
            // only that case is closed.
            if ( name != null )
                CloseElement();
        }

        private object GetObject( object reference, Type type )
        {
            // With KeepOldValues set, as the constructor does, any non-null reference is kept even
            // if the stored type differs.
            if ( reference != null && ( Style & PersistableStyle.KeepOldValues ) != 0 )
                return reference;
            // Without a stored or expected type, the type of the reference is used; with neither,
            // there is nothing to create and null is returned.
            if ( type == null && reference != null )
                type = reference.GetType();
            if ( type == null )
                return null;
            // Without KeepOldValues, a reference is still reused when its exact runtime type
            // matches; a derived or different type is replaced by a new object.
            if ( reference != null && reference.GetType() == type )
                return reference;
            // The new object is created through the base class helper with CreateObjectDelegate
            // and MainAssembly.
            return GetUninitializedObject( type, CreateObjectDelegate, MainAssembly );
        }

        private Type GetTypeFromText()
        {
            string strType = GetAttributeValue( "type" );
            string strAssembly = GetAttributeValue( "assembly" );
            // An assembly is resolved and pushed only when both attributes are present; with only
            // a type attribute, the name is resolved against the assembly already on top.
            if ( strType != null && strAssembly != null )
            {
                Assembly assembly = ResolveAssembly( strAssembly, true );
                // Items are read in their collection's scope, which keeps one pushed assembly.
                if ( m_objects.Peek().AssemblyPushed )
                    m_assemblies.Pop();
                // For example, after Start the stack holds MainAssembly; a collection element
                // naming assembly A pushes A, an item in it naming B replaces A with B, and
                // closing the collection pops B, leaving MainAssembly.
                m_assemblies.Push( assembly );
                m_objects.Peek().AssemblyPushed = true;
            }
            return GetTypeFromAssembly( m_assemblies.Peek(), strType );
        }

        private void GetItems( IList list, Type itemType )
        {
            bool dummy;

            // Clearing first means the stored items replace the list's contents instead of being
            // appended to them.
            list.Clear();
            foreach ( object child in Childs )
            {
                string tagName = GetNodeName( child );
                // Any child whose name begins with "item", in any letter case, counts as an item;
                // other children are skipped.
                if ( !tagName.StartsWith( "item", true, Culture ) )
                    continue;

                object node = ExpandNode( child );
                object value = null;
                // Built-in item types are converted from the item's own text with their
                // TypeConverter and Culture; other items are read as objects in the current scope.
                if ( itemType != null && IsBuiltInType( itemType ) )
                {
                    TypeConverter converter = TypeDescriptor.GetConverter( itemType );
                    string text = GetElementValue( null );
                    value = converter.ConvertFrom( null, Culture, text );
                }
                else
                {
                    // When the item type is known, a fresh object is created first so that
                    // ReadObject has something to load into.
                    if ( itemType != null )
                        value = GetUninitializedObject( itemType, CreateObjectDelegate, MainAssembly );
                    value = ReadObject( null, value, itemType, out dummy );
                }
                // Null results are not added, so the list can end up shorter than the number of
                // item nodes.
                if ( value != null )
                    list.Add( value );
                CollapseNode( node );
            }
        }

        private void GetItems( IListPersist listPersist, Type itemType )
        {
            string[] raw;
            bool dummy;

            // GetIndexes gives the number of indexes and the attribute names that hold them; the
            // same index buffer is reused for every item.
            int count = listPersist.GetIndexes( out raw );
            int[] indeces = new int[count];
            foreach ( object child in Childs )
            {
                string tagName = GetNodeName( child );
                if ( string.Compare( tagName, "item", true, Culture ) != 0 )
                    continue;

                object node = ExpandNode( child );
                int index = 0;
                // Attributes are read in order and reading stops at the first missing one; values
                // are parsed with Culture.
                for ( int i = 0; i < raw.Length; i++ )
                {
                    string obj = GetAttributeValue( raw[i] );
                    if ( obj == null )
                        break;
                    indeces[index++] = int.Parse( obj, Culture );
                }
                // Only an item that supplied all its indexes is loaded; for example, with count 2
                // and only the first attribute present, the item is skipped.
                if ( index == count )
                {
                    object item = listPersist.ItemFromIndex( indeces );
                    // The existing item found at those indexes is loaded in place, so nothing is
                    // added to or removed from the collection.
                    ReadObject( null, item, itemType, out dummy );
                }
                CollapseNode( node );
            }
        }

        private Array GetItems( Array array, Type arrayType, Type itemType )
        {
            List<object> items = new List<object>();
            List<int> indexes = new List<int>();
            int maxIndex = -1;
            bool dummy;

            // Unlike the list readers, every child is treated as an item here, whatever its name.
            foreach ( object child in Childs )
            {
                object node = ExpandNode( child );
                int index;
                try
                {
                    // A missing index attribute makes int.Parse throw ArgumentNullException and
                    // non-numeric text throws FormatException; both put the item at index 0.
                    index = int.Parse( GetAttributeValue( "index" ), Culture );
                }
                catch ( FormatException )
                {
                    index = 0;
                }
                catch ( ArgumentNullException )
                {
                    index = 0;
                }
                // The highest index decides whether the array must grow; a later item with the
                // same index overwrites an earlier one when values are set.
                if ( index > maxIndex )
                    maxIndex = index;
                indexes.Add( index );

                object value = null;
                if ( itemType != null && IsBuiltInType( itemType ) )
                {
                    TypeConverter converter = TypeDescriptor.GetConverter( itemType );
                    string converterText = GetElementValue( null );
                    value = converter.ConvertFrom( null, Culture, converterText );
                }
                else
                {
                    // An existing element at that index is handed to ReadObject so it can be
                    // reused or reloaded.
                    if ( array != null && index < array.Length )
                        value = array.GetValue( index );
                    value = ReadObject( null, value, itemType, out dummy );
                }
                items.Add( value );
                CollapseNode( node );
            }

            // For example, an existing array of length 2 with items at indexes 0 and 3 gives
            // maxIndex 3, so a new array of length 4 is created and the old elements are copied
            // into it first.
            if ( array == null || maxIndex >= array.Length )
            {
                // With no items and no array, maxIndex is -1 and an empty array is created; an
                // existing array is returned unchanged when no item lies past its end.
                Array finalArray = Array.CreateInstance( arrayType.GetElementType(), maxIndex + 1 );
                if ( array != null )
                    array.CopyTo( finalArray, 0 );
                array = finalArray;
            }

            int j = 0;
            foreach ( object item in items )
            {
                // Values are placed at their recorded indexes, not in document order, and
                // positions with no item keep their earlier contents.
                array.SetValue( item, indexes[j] );
                j++;
            }
            return array;
        }
        #endregion

    }
}

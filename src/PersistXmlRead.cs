using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Xml;

namespace SysaVo.WinForms.Internal
{
	
	[CLSCompliant(false)]
	public sealed class PersistXmlRead : PersistTextRead
	{
		// reads persisted values from XML using XmlReader

		private XmlReader reader;

		// members
		private bool isArray = false;

		public PersistXmlRead(Stream stream, CultureInfo culture)
		{
			var settings = new XmlReaderSettings();
			settings.IgnoreWhitespace = true;
			settings.IgnoreComments = true;
			settings.CheckCharacters = false;
			settings.CloseInput = true;

			reader = XmlReader.Create(stream, settings);

			this.Culture = culture;
		}

		public override bool Start(object mainObject, string signature)
		{
			// read header
			if (!base.Start(mainObject, signature))
				return false;

			// settings
			reader.MoveToContent();
			string s = reader.GetAttribute("Culture");

			// Culture
			if (!string.IsNullOrEmpty(s))
			{
				this.Culture = new CultureInfo(s);
			}

			// end
			reader.Read();
			return true;
		}

		/// <summary>
		/// Forward-only cursor: the bool isArray marks that the reader still sits on an element
		/// already handed out, so the next lookup must step past it first.
		/// </summary>
		protected override object FindNode(string name)
		{
			// the node was already returned once, move past it
			if (isArray)
			{
				isArray = false;
				if (!reader.Read())
					return null;
			}

			// Only the element under the cursor is compared; a name that is not next yields null
			// without moving, so values must be read in the order they were written.
			if (reader.MoveToContent() != XmlNodeType.Element)
				return null;

			// check current
			if (!string.Equals(name, reader.Name, StringComparison.OrdinalIgnoreCase))
				return null;

			isArray = true;
			return name;
		}

		protected override string GetElementValue(string name)
		{
			// find required node
			if (name != null && FindNode(name) == null)
				return null;

			reader.MoveToContent();

			// there is no value in an empty element
			if (reader.IsEmptyElement)
				return null;

			// Stepping into the element consumes it, so the flag is cleared to keep the next
			// FindNode from skipping a sibling.
			reader.Read();
			isArray = false;
			if (reader.MoveToContent() != XmlNodeType.Text)
			{
				// an element with no text: a named lookup steps past its end tag
				if (name != null && reader.NodeType == XmlNodeType.EndElement)
					reader.Read();
				return null;
			}

			// node was found
			string value = reader.Value;

			// With a null name the caller handles the end tag itself; only a named lookup consumes
			// the rest of the element here.
			if (name != null)
			{
				// skip to the end of the element
				while (reader.Read())
				{
					if (reader.MoveToContent() == XmlNodeType.EndElement)
					{
						reader.Read();
						break;
					}
				}
			}

			return value;
		}

		protected override object ExpandNode(object node)
		{
			// we use no children as array elements
			this.isArray = !reader.IsEmptyElement;
			return node;
		}

		protected override void CollapseNode(object oldValue)
		{
			if (oldValue == null)
				return;

			if (isArray)
			{
				isArray = false;
				if (!reader.Read())
					return;
			}

			// note: when reading array
			// we may not reach the node that started an array
			// so we should read all the nodes to leave the array
			while (reader.MoveToContent() != XmlNodeType.EndElement &&
				!reader.IsStartElement() &&
				!reader.IsEmptyElement)
			{
				if (!reader.Read())
					return;
			}

			isArray = string.Equals((string)oldValue, reader.Name, StringComparison.OrdinalIgnoreCase);
		}

		protected override string GetNodeName(object node)
		{
			return (string)node;
		}

		protected override string GetAttributeValue(string name)
		{
			return reader.GetAttribute(name);
		}

		// override EnumChilds to return xml elements (not attributes)
		protected override IEnumerable Childs
		{
			get { return new XmlChildEnumerator(reader); } // return the same reader
		}

		// when closing the pair
		protected override void CloseValue(object oldValue)
		{
		}

		public override void Close()
		{
			if (reader != null)
			{
				reader.Close();
			}

			base.Close();
		}

		#region enumerable helper class

		private sealed class XmlChildEnumerator : IEnumerator, IEnumerable
		{
			private XmlReader reader;

			public XmlChildEnumerator(XmlReader reader)
			{
				this.reader = reader;
			}

			// IEnumerator
			object IEnumerator.Current
			{
				get { return reader.Name; }
			}

			/// <summary>
			/// Stops at the parent's end tag; an empty element without attributes holds no value
			/// and also ends the enumeration.
			/// </summary>
			bool IEnumerator.MoveNext()
			{
				if (!reader.Read())
					return false;

				if (reader.MoveToContent() == XmlNodeType.EndElement)
					return false;

				if (!reader.IsEmptyElement)
					return true;

				return reader.AttributeCount > 0;
			}

			void IEnumerator.Reset()
			{
				// The enumerator shares the forward-only reader, so it cannot rewind.
				throw new NotSupportedException();
			}

			// IEnumerable
			public IEnumerator GetEnumerator()
			{
				return this;
			}
		}

		#endregion
	}
}

using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;

namespace SysaVo.WinForms.Internal
{
	internal sealed partial class XmlNodeReader : PersistTextRead
	{
		/// <summary>
		/// Reads the whole stream into a DOM up front with external resolution turned off; if
		/// parsing throws XmlException the document stays null, so Start fails and every lookup
		/// returns null, while the stream is kept so Close can release it.
		/// </summary>
		public XmlNodeReader(Stream stream, CultureInfo culture)
		{
			this.stream = stream;
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.XmlResolver = null;
			try
			{
				xmlDocument.Load(stream);
				this.currentNode = xmlDocument.DocumentElement;
			}
			catch (XmlException)
			{
				xmlDocument = null;
			}
			this.document = xmlDocument;
			base.Culture = culture;
		}

		/// <summary>
		/// Each successful start rewinds the cursor to the root element, so a reader can be started
		/// again after earlier navigation.
		/// </summary>
		public override bool Start(object data, string attName)
		{
			if (base.Start(data, attName) && this.document != null)
			{
				this.currentNode = this.document.DocumentElement;
				return true;
			}
			return false;
		}

		protected override object FindNode(string text)
		{
			if (this.document == null)
			{
				return null;
			}
			// Only direct children of the current node are searched, case-insensitively under the
			// reader's culture, and the first match wins when names repeat.
			IEnumerator enumerator = this.currentNode.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					XmlNode xmlNode = (XmlNode)enumerator.Current;
					if (string.Compare(text, xmlNode.Name, true, base.Culture) == 0)
					{
						return xmlNode;
					}
				}
			}
			finally
			{
				if (enumerator is IDisposable disposable)
				{
					disposable.Dispose();
				}
			}
			return null;
		}

		protected override string GetElementValue(string text)
		{
			XmlNode xmlNode = this.currentNode;
			// A null name reads the current node itself; otherwise the named child, and InnerText
			// joins all descendant text before trimming.
			if (text != null)
			{
				xmlNode = (XmlNode)this.FindNode(text);
			}
			if (xmlNode == null)
			{
				return null;
			}
			return xmlNode.InnerText.Trim();
		}

		protected override object ExpandNode(object data)
		{
			// The previous node is returned so the caller can hand it back to CollapseNode; expand
			// and collapse calls must nest in pairs.
			XmlNode result = this.currentNode;
			this.currentNode = (XmlNode)data;
			return result;
		}

		protected override void CollapseNode(object data)
		{
			this.currentNode = (XmlNode)data;
		}

		protected override string GetNodeName(object data)
		{
			return ((XmlNode)data).Name;
		}

		protected override string GetAttributeValue(string text)
		{
			// There is no node after a parse failure, and a text or comment child has no attributes.
			XmlAttribute xmlAttribute = this.currentNode?.Attributes?[text];
			if (xmlAttribute != null)
			{
				return xmlAttribute.Value;
			}
			return null;
		}

		[SpecialName]
		private IEnumerable EnumerateChildren()
		{
			return new XmlNodeReader.ChildNodeEnumerator(this.currentNode);
		}

		protected override void CloseValue(object data)
		{
		}

		/// <summary>
		/// The reader owns the stream and closes it along with itself.
		/// </summary>
		public override void Close()
		{
			base.Close();
			this.stream.Close();
			this.stream.Dispose();
		}

		internal sealed partial class ChildNodeEnumerator : IEnumerator, IEnumerable
		{
			public ChildNodeEnumerator(XmlNode node)
			{
				// Starting at -1 makes the first MoveNext land on index 0.
				this.position = -1;
				this.children = node.ChildNodes;
			}

			object IEnumerator.Current
			{
				get
				{
					return this.children[this.position];
				}
			}

			bool IEnumerator.MoveNext()
			{
				this.position++;
				return this.position < this.children.Count;
			}

			void IEnumerator.Reset()
			{
				this.position = -1;
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				// The enumerator hands back itself, so a second enumeration continues from the
				// same position.
				return this;
			}
		}
	}
}

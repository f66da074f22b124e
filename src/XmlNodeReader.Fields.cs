/*
 * Fields of an XML node reader: its stream, document and current node; Childs gives the current
 * node's direct children through EnumerateChildren.
 */
using System.Collections;
using System.IO;
using System.Xml;

namespace SysaVo.WinForms.Internal
{
	internal sealed partial class XmlNodeReader
	{
		private Stream stream;
		private XmlNode currentNode;
		private XmlDocument document;

		/// <summary>
		/// The direct children of the current node.
		/// </summary>
		protected override IEnumerable Childs
		{
			get { return this.EnumerateChildren(); }
		}

		internal sealed partial class ChildNodeEnumerator
		{
			private int position;
			private XmlNodeList children;
		}
	}
}

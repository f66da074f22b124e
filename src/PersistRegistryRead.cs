/*
 * Reads persisted values from the Windows registry: subkeys act as nodes, and named values act as
 * elements and attributes. One current key is held at a time. ExpandNode swaps in a child key and
 * returns the parent, and CollapseNode closes the child and restores that parent, so the two calls
 * must nest in pairs.
 */
namespace SysaVo.WinForms.Internal
{
	using System;
	using System.Collections;
	using Microsoft.Win32;

	/// <summary>
	/// Ressource reader from registry
	/// </summary>
	[CLSCompliant(false)]
	public sealed class PersistRegistryRead: PersistTextRead
	{
		/// <summary>
		/// Null when the constructor's subkey is absent; Start then returns false.
		/// </summary>
		private RegistryKey m_pKey;

		public PersistRegistryRead(RegistryKey parentKey, string value)
		{
			m_pKey = parentKey.OpenSubKey(value);
		}
		protected override object FindNode(string name)
		{
			return name;
		}
		protected override string GetElementValue(string name)
		{
			object value = m_pKey.GetValue(name);
			if (value == null)
				return null;
			return value.ToString();
		}
		protected override object ExpandNode(object node)
		{
			RegistryKey newKey = m_pKey.OpenSubKey((string)node);
			if (newKey == null)
				return null;
			// When the child is missing, null is returned and the current key stays unchanged.
			RegistryKey ret = m_pKey;
			m_pKey = newKey;
			return ret;
		}
		protected override void CollapseNode(object oldValue)
		{
			m_pKey.Close();
			m_pKey = (RegistryKey)oldValue;
		}
		protected override string GetNodeName(object node)
		{
			return (string)node;
		}
		protected override string GetAttributeValue(string name)
		{
			return GetElementValue(name);
		}
		protected override IEnumerable Childs
		{
			get
			{
				// Nodes are plain subkey names, which FindNode and GetNodeName pass through
				// unchanged.
				return m_pKey.GetSubKeyNames();
			}
		}
		protected override void CloseValue(object value)
		{
			RegistryKey key = value as RegistryKey;
			if (key != null)
				key.Close();
		}
		public override void Close()
		{
			base.Close ();

			m_pKey.Close();
		}
		public override bool Start(object mainObject, string signature)
		{
			if (m_pKey == null)
				return false;
			return base.Start(mainObject, signature);
		}
	}
}

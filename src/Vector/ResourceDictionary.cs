/*
 * Holds resources parsed from markup, with a replaceable parser that turns each key string into
 * the stored key object. As a markup object it accepts no properties of its own. The x:Key value
 * reported by a child is parsed and kept, and the next added child is stored under that key, so
 * the key must arrive before its child.
 */
using System.Collections.Generic;

namespace SysaVo.WinForms.Internal.Vector
{
  public class ResourceDictionary : Dictionary<object, object>, IXamlObject
  {
    object key;
    object parent;
    ResourceKeyParser keyParser;

    public ResourceDictionary() : base()
    {
      keyParser = keyIdentity;
    }

    public ResourceDictionary(ResourceKeyParser parser) : this()
    {
      keyParser = parser;
    }

    public ResourceKeyParser KeyParser
    {
      get { return keyParser; }
      set { keyParser = value; }
    }

    /// <summary>
    /// Returns null for a missing key instead of throwing as the base indexer does, so a stored
    /// null can't be told apart from a miss.
    /// </summary>
    public object this[object key]
    {
      get
      {
        object value;

        if (TryGetValue(key, out value))
          return value;

        return null;
      }
    }

    public object this[string key]
    {
      get
      {
        object value;
        
        // The string is parsed first so it matches keys stored through HandleChildValue.
        if (TryGetValue(keyParser(key), out value))
          return value;

        return null;
      }
    }

    bool IXamlObject.ParseValue(string name, string value)
    {
      return false;
    }

    bool IXamlObject.SetValue(string name, object value)
    {
      return false;
    }

    bool IXamlObject.AddChild(object child)
    {
      // Reuses the last parsed key, so two children under the same key make Add throw.
      Add(key, child);
      return true;
    }

    bool IXamlObject.HandleChildValue(object sender, string name, object value)
    {
      if (name == "x:Key")
      {
        key = keyParser(value.ToString());

        return true;
      }

      return false;
    }

    int IXamlObject.GetPropertyType(string name)
    {
      return 0;
    }

    object IXamlObject.Parent
    {
      get { return parent; }
      set { parent = value; }
    }

    System.Drawing.RectangleF IXamlObject.BoundsArrange
    {
      get { return System.Drawing.Rectangle.Empty; }
    }

    static object keyIdentity(string value) { return value; }

    public delegate object ResourceKeyParser(string value);

  }
}

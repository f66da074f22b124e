using System.Drawing;

namespace SysaVo.WinForms.Internal.Vector
{
	/// <summary>
	/// An object the markup parser builds: it takes attributes as text (ParseValue) or as typed
	/// values (SetValue), children, and attached properties of its children (HandleChildValue).
	/// Each returns false for what it does not know, and the parser then asks the parent or fails.
	/// </summary>
	public interface IXamlObject
	{
		bool ParseValue(string name, string value);
		bool SetValue(string name, object value);
		bool AddChild(object child);
		bool HandleChildValue(object sender, string name, object value);
		int GetPropertyType(string name);
		object Parent { get; set; }
		RectangleF BoundsArrange { get; }
	}
}

/*
 * Builds drawing objects from XAML-style XML by walking one element at a time and recursing into
 * nested elements. CreateObject maps each tag name, with or without its namespace prefix and often
 * by a short alias, to a new object. Parse then applies attributes as property values or as markup
 * extensions, which are bindings, static resources or null. Dotted child elements are treated as
 * property elements, other elements and text as children. Scalar elements such as Double are
 * wrapped in a XamlValueHolder, so the element's text reaches a XamlValue and Parse returns the
 * plain value instead of the wrapper.
 */
using System;
using System.Drawing.Drawing2D;
using System.Xml;

namespace SysaVo.WinForms.Internal.Vector
{
	public class XamlParser
	{
		/// <summary>
		/// Parse xml element. Recurses on children.
		/// </summary>
		/// <param name="parent">Valid for children and property handling</param>
		/// <param name="parentPropertyName">Valid for children that belong to a property, e.g. Resources</param>
		public static object Parse(XmlReader xmlReader, IXamlObject obj, IDrawableContainer container, IXamlObject parent, ResourceDictionary.ResourceKeyParser parser, string parentPropertyName)
		{
			// The start depth is recorded so the content loop knows when the reader has left this
			// element.
			xmlReader.MoveToContent();
			int i = xmlReader.Depth;
			string name = xmlReader.Name;
			XamlValueHolder holder = null;

			// When the caller already supplies an object, as for a Resources dictionary, this
			// element's attributes and content go to that object instead of a new one.
			if (obj == null)
			{
				object o = CreateObject(name, ref container, parent, parentPropertyName);
				IXamlObject xxo = o as IXamlObject;
				if (xxo != null)
				{
					obj = xxo;
				}
				else
				{
					holder = o as XamlValueHolder;
					if (holder != null)
					{
						obj = holder.GetXamlObject();
					}
				}
				obj.Parent = parent;
			}

			// A top-level element serves as its own parent, so the HandleChildValue fallback
			// always has a target.
			if (parent == null)
			{
				parent = obj;
			}

			if (xmlReader.MoveToFirstAttribute())
			{
				do
				{
					string propertyName = xmlReader.Name;
					string propertyValue = xmlReader.Value;
					// Brace values are markup extensions, e.g. "{StaticResource Red}"; any other
					// extension than those below is rejected.
					if (propertyValue.StartsWith("{"))
					{
						if (propertyValue.StartsWith("{Binding Path="))
						{
							XamlParser.HandleBinding(obj, propertyName, propertyValue, container);
						}
						else if (propertyValue.StartsWith("{StaticResource "))
						{
							XamlParser.HandleStaticResource(obj, propertyName, propertyValue, container, parent);
						}
						else if (propertyValue == "{x:Null}")
						{
							obj.SetValue(propertyName, null);
						}
						else
						{
							throw new FormatException("Unsupported value " + propertyValue);
						}
					}
					else if (propertyName.StartsWith("xmlns:"))
					{
						//namespace declaration, ignore
					}
					else if (!obj.ParseValue(propertyName, propertyValue) && !parent.HandleChildValue(obj, propertyName, propertyValue))
					{
						// Reached only when neither the object's ParseValue nor its parent's
						// HandleChildValue accepts the attribute.
						throw new FormatException(string.Format("Object of type {0} does not support property {1}", obj.GetType().Name, propertyName));
					}
				}
				while (xmlReader.MoveToNextAttribute());
			}

			// Moves past the start tag. For a self-closing element the reader lands on a sibling
			// at the same depth or on the parent's end tag, so the loop below does not run.
			xmlReader.Read();
			xmlReader.MoveToContent();

			// Property elements carry the owner's tag as prefix, e.g. "Canvas.Resources" inside
			// "Canvas".
			string propertyPrefix = name + ".";
			while (xmlReader.Depth > i)
			{
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					if (xmlReader.Name.StartsWith(propertyPrefix))
					{
						//property element, e.g. Resources
						string propertyName = xmlReader.Name.Substring(propertyPrefix.Length);
						object value = null;
						IXamlObject valueObjXO = null;
						IXamlObject valueParent = obj;
						int rdepth = 0;
						// For Resources the reader stays on the property element itself, and the
						// recursive Parse treats that element as the dictionary: its children are
						// added to it and its end tag is consumed.
						if (propertyName == "Resources")
						{
							ResourceDictionary resources = new ResourceDictionary();
							if (parser != null)
							{
								resources.KeyParser = parser;
							}
							value = resources;
							valueObjXO = resources;
							valueParent = resources;
						}
						else
						{
							// Other property elements are stepped into, and rdepth is the depth of
							// their first child, so the loop below ends once the reader is back at
							// the property element's end tag.
							xmlReader.Read();
							xmlReader.MoveToContent();
							rdepth = xmlReader.Depth;
						}

						while (true)
						{
							// SetValue is called once per parsed child element; value is reset
							// after each so the next child's result is used.
							object parsed = Parse(xmlReader, valueObjXO, container, valueParent, parser, propertyName);
							if (value == null)
							{
								value = parsed;
							}
							if (!obj.SetValue(propertyName, value))
							{
								throw new FormatException(string.Format("Object of type {0} does not support property {1}", obj.GetType().Name, propertyName));
							}
							if (propertyName == "Resources" || xmlReader.Depth < rdepth)
							{
								break;
							}
							value = null;
						}

						// Consumes the end tag of a non-Resources property element.
						if (propertyName != "Resources")
						{
							xmlReader.Read();
							xmlReader.MoveToContent();
						}
					}
					else
					{
						//children
						object childObject = Parse(xmlReader, null, container, obj, parser, null);
						// Child elements are parsed with no preset object, so a new object is
						// created with this object as its parent.
						if (!obj.AddChild(childObject))
						{
							throw new FormatException(string.Format("Object of type {0} does not support child", obj.GetType().Name));
						}
					}
				}
				else if (xmlReader.NodeType == XmlNodeType.Text)
				{
					// Text content, e.g. the "2.5" in a Double element, is handed to AddChild,
					// where a XamlValue stores it.
					if (obj.AddChild(xmlReader.Value))
					{
						xmlReader.Read();
						xmlReader.MoveToContent();
					}
					else
					{
						throw new FormatException(string.Format("Object of type {0} does not support child", obj.GetType().Name));
					}
				}
				else if (xmlReader.NodeType == XmlNodeType.Whitespace)
				{
					xmlReader.Read();
					xmlReader.MoveToContent();
				}
			}

			// Consumes only this element's own end tag; for a self-closing element the reader
			// already sits on a different node.
			if (xmlReader.Depth == i && xmlReader.NodeType == XmlNodeType.EndElement)
			{
				xmlReader.Read();
				xmlReader.MoveToContent();
			}

			// Returns the unwrapped scalar, e.g. the double 2.5, rather than the DoubleXamlValue
			// that parsed it.
			if (holder != null)
			{
				return holder.GetValue();
			}
			return obj;
		}

		private static void HandleBinding(IXamlObject obj, string propertyName, string val, IDrawableContainer container)
		{
			if (obj is Shape)
			{
				((Shape)obj).HasBindings = true;
			}

			// The Binding returned for this path receives the target object and property at the
			// end, together with any converter.
			string bindingPath = VectorUtils.ExtractValueSpan(val, 0);
			Binding bindingObj = container.Bindings.Add(bindingPath);
			ConverterReference converter = null;
			object converterParameter = null;

			int j = val.IndexOf("Converter=");
			if (j != -1)
			{
				string val2 = VectorUtils.ExtractValueSpan(val, j);
				//Resource expected
				if (!val2.StartsWith("{StaticResource "))
				{
					throw new FormatException(string.Format("Error handling converter {0}", val));
				}
				// "{StaticResource " is 16 characters, so this strips it and the closing brace:
				// "{StaticResource Mul}" (length 20) gives Substring(16, 3) = "Mul".
				string resourceName = val2.Substring(16, val2.Length - 17);
				// With no resource dictionary on the container, the lookup yields null and the
				// error below is thrown.
				object resource = container.Resources?[resourceName];
				if (resource == null)
				{
					throw new FormatException("Failed to find resource " + resourceName);
				}
				converter = resource as ConverterReference;
				if (converter == null)
				{
					throw new FormatException(string.Format("Class {0} is not a converter", resource.GetType().Name));
				}
				// ConverterParameter is only read when a converter was given.
				int k = val.IndexOf("ConverterParameter=");
				if (k != -1)
				{
					converterParameter = VectorUtils.ExtractValueSpan(val, k);
				}
			}

			bindingObj.AddBinding(obj, propertyName, converter, converterParameter);
		}

		private static void HandleStaticResource(IXamlObject obj, string propertyName, string val, IDrawableContainer container, IXamlObject parent)
		{
			// The name lies between the first space and the next '}': for "{StaticResource Red}",
			// j = 16 and i = 19, giving "Red".
			int j = val.IndexOf(' ')+1;
			int i = val.IndexOf('}',j);
			string resourceName = val.Substring(j,i-j);
			object value = container.Resources?[resourceName];
			if (value == null)
			{
				throw new FormatException("Failed to find resource "+resourceName);
			}
			if (!obj.SetValue(propertyName, value))
			{
				throw new FormatException(string.Format("Object of type {0} does not support property {1}", obj.GetType().Name, propertyName));
			}
		}

		private static object CreateObject(string name, ref IDrawableContainer container, IXamlObject parent, string parentPropertyName)
		{
			// A namespace prefix is dropped, so "x:String" is matched as "String".
			int i = name.IndexOf(':');
			if (i != -1)
			{
				name = name.Substring(i+1);
			}

			switch (name)
			{
				case "C":
				case "Canvas":
					return new Canvas();
				case "DockPanel":
					return new DockLayout();
				case "g":
				case "Grid":
					return new GridLayout();
				case "RD":
				case "RowDefinition":
					return new HeightElement();
				case "CD":
				case "ColumnDefinition":
					return new WidthElement();
				case "V":
				case "Viewbox":
					return new ViewboxShape();
				case "B":
				case "Border":
					return new RoundedRectangleShape();
				case "Pl":
				case "Polyline":
					// The flag passed to PolyShape separates Polyline (true) from Polygon (false).
					return new PolyShape(true);
				case "E":
				case "Ellipse":
					return new EllipseShape();
				case "P":
				case "Path":
					return new PathShape2();
				case "Po":
				case "Polygon":
					return new PolyShape(false);
				case "Line":
					return new LineShape();
				case "Rectangle":
					return new RoundedRectShape();
				case "L":
				case "LinearGradientBrush":
					return new LinearGradientSpec();
				case "R":
				case "RadialGradientBrush":
					return new RadialGradientSpec();
				case "G":
				case "GradientStop":
					return new GradientStop();
				case "DrawingBrush":
					return new TiledVectorBrush();
				case "ImageBrush":
					return new ImageFileBrush();
				case "TG":
				case "TransformGroup":
					return new TransformGroup();
				case "TS":
				case "ScaleTransform":
					return new ScaleTransform2();
				case "TR":
				case "RotateTransform":
					return new RotateTransform();
				case "TT":
				case "TranslateTransform":
					return new TranslateTransform2();
				case "T":
				case "DataTemplate":
					//a template becomes the container of its content
					DataTemplate template = new DataTemplate();
					// Because container is passed by ref, Parse then uses the template for this
					// element's bindings and resource lookups and passes it on to the element's
					// descendants.
					container = template;
					return template;
				case "BBE":
				case "BlurBitmapEffect":
					return new BlurBitmapEffect();
				case "MultiplyConverter":
					return new ScaleOperator();
				case "GeometryDrawing":
					return new PathShape();
				case "GeometryGroup":
					return new GeometryGroup();
				case "RectangleGeometry":
					return new RectangleGeometry();
				case "Th":
				case "Thickness":
					return new Thickness();
				case "D":
				case "Double":
					// Scalar values are wrapped so Parse can return the parsed value instead of
					// the parsing object.
					return new XamlValueHolder(new DoubleXamlValue());
				case "String":
					return new XamlValueHolder(new StringXamlValue());
				case "S":
				case "Switch":
					return new ShapeGroup();
				case "DS":
				case "DashStyle":
					return new XamlValueHolder(new EnumXamlValue(typeof(DashStyle)));
			}

			throw new FormatException(string.Format("Unsupported type {0}", name));
		}
	}

	internal abstract class XamlValue : XamlObject
	{
		/// <summary>
		/// Each subclass must accept the element's text content through AddChild.
		/// </summary>
		public abstract override bool AddChild(object child);

		public abstract object GetValue();
	}

	internal class EnumXamlValue : XamlValue
	{
		private object value;
		private Type enumType;

		public EnumXamlValue(Type enumType)
		{
			this.enumType = enumType;
		}

		public override bool AddChild(object child)
		{
			// The text must name a member of enumType, e.g. "Dash" for DashStyle; Enum.Parse
			// throws otherwise. Without text content GetValue returns null.
			value = Enum.Parse(enumType, child.ToString());
			return true;
		}

		public override object GetValue()
		{
			return value;
		}
	}

	internal class DoubleXamlValue : XamlValue
	{
		private double value;

		public override bool AddChild(object child)
		{
			// Each text node overwrites the stored number; with no text content GetValue returns
			// 0.
			value = VectorUtils.ParseDouble(child.ToString());
			return true;
		}

		public override object GetValue()
		{
			return value;
		}
	}

	/// <summary>
	/// Separates the object that receives attributes and text while parsing from the value Parse
	/// finally returns.
	/// </summary>
	internal sealed class XamlValueHolder
	{
		private XamlValue xamlValue;

		public XamlValueHolder(XamlValue xamlValue)
		{
			this.xamlValue = xamlValue;
		}

		public IXamlObject GetXamlObject()
		{
			return xamlValue;
		}

		public object GetValue()
		{
			return xamlValue.GetValue();
		}
	}

	internal class StringXamlValue : XamlValue
	{
		private string value;

		public override bool AddChild(object child)
		{
			// With no text content GetValue returns null.
			value = child.ToString();
			return true;
		}

		public override object GetValue()
		{
			return value;
		}
	}
}

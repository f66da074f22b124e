/*
 * Draws a selected subset of child shapes. SetValue stores an integer selector, and
 * HandleChildValue tags children with integers in m_parentData. ArrangeChildren draws each tagged
 * child whose tag equals the selector, and draws untagged children only until the first child has
 * been drawn.
 */
using System;
using System.Drawing;

namespace SysaVo.WinForms.Internal.Vector
{
	internal class ShapeGroup : ContainerShape
	{
		private int switchValue;

		public ShapeGroup()
		{
			switchValue = -1;
		}

		public override void ArrangeChildren(IGraphicsEx g, RectangleF bounds, float alpha, bool reset, ShapePaintInfo paintInfo)
		{
			bool canDrawDefault = true;
			
			foreach (Shape shape in this.children)
			{
				if (shape.m_parentData != null)
				{
					int shapeValue = (int)shape.m_parentData;
					if (shapeValue != switchValue)
						continue;
				}
				else if (!canDrawDefault)
					continue;

				RectangleF shapeBounds = shape.Bounds(ref bounds); 
				shape.Draw(g, ref shapeBounds, ref shapeBounds, alpha, paintInfo);
				// Any drawn child blocks later untagged ones: with selector 2 and children
				// untagged A, tagged 2 B, untagged C, A and B draw but C does not.
				canDrawDefault = false;
			}
		}

		public override bool SetValue(string name, object value)
		{
			switch (name)
			{
				case "P":
				case "Property": break;
				default:
					return base.SetValue(name, value);
			}

			switchValue = Convert.ToInt32(value);
			return true;
		}

		public override bool HandleChildValue(object child, string name, object value)
		{
			switch (name)
			{
				case null: break;
				case "V":
					break;

				default:
					if (name.StartsWith("Switch."))
						break;

					if (name.StartsWith("S."))
						name = name.Substring(2);
					else
						return base.HandleChildValue(child, name, value);
					break;
			}

			((Shape)child).m_parentData = Convert.ToInt32(value);
			return true;
		}
	}
}

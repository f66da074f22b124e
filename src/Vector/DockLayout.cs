/*
 * Lays out child shapes like a dock panel. Each child, in list order, takes a strip of its
 * resolved size from the left, top, right or bottom edge of the space still free, and that space
 * shrinks for the children after it. A child's dock value arrives through HandleChildValue under
 * "DockPanel.Dock" and is kept in the child's m_parentData, which ArrangeChildren reads. Margins
 * then inset the child's area along its stretched axis before the child draws.
 */
using System.Drawing;

namespace SysaVo.WinForms.Internal.Vector
{
    internal class DockLayout
        : ContainerShape
    {
        /// <summary>
        /// Vertical or Horizontal picks the axis the strip is cut on, and End cuts it from the
        /// right or bottom edge. AdjustWidth or AdjustHeight marks the axis the child stretches
        /// along, where margins apply; Left is a full-height column.
        /// </summary>
        private enum Dock
        {
            Fill = AdjustWidth|AdjustHeight,
            Left = Vertical|AdjustHeight,
            Top = Horizontal|AdjustWidth,
            Right = Vertical|AdjustHeight|End,
            Bottom = Horizontal|AdjustWidth|End,
            AdjustWidth = 0x100,
            AdjustHeight = 0x200,
            Horizontal = 0x010,
            Vertical = 0x020,
            End = 0x001,
        }

        public DockLayout()
        {}

        public override bool HandleChildValue(
            object child,
            string name,
            object value
        )
        {
            switch (name)
            {
                case "DockPanel.Dock":
                    // A string must be an exact name for Enum.Parse; any other value is unboxed as
                    // a Dock.
                    if (value is string)
                        ((Shape)child).m_parentData = System.Enum.Parse(typeof(Dock), (string)value);
                    else
                        ((Shape)child).m_parentData = (Dock)value;
                    break;

                default:
                    // Returning false leaves other property names to the caller.
                    return false;
            }
            return true;
        }

        public override void ArrangeChildren(
            IGraphicsEx g,
            RectangleF rectangle,
            float a_scale,
            bool invert,
            ShapePaintInfo paintInfo
        )
        {
            for (int i=0; i<children.Count; ++i)
            {
                var child = (Shape)children[i];

                // A child with no dock value fills the space the earlier children left.
                Dock dock = child.m_parentData == null ? Dock.Fill : (Dock)child.m_parentData;

                // The child's own area starts as the whole free rectangle; a Fill child keeps it,
                // and the free rectangle stays unchanged.
                RectangleF remainder = rectangle;
                SizeF childSize = child.m_size.ResolveSize(rectangle);

            // > resolve remainder and fixed size

                if ((dock & Dock.Vertical) != 0)
                {
                    float offset = childSize.Width;

                    if (dock == Dock.Left)
                    {
                        rectangle.X += offset;
                    }
                    else
                    {
                        // With rectangle X=0, Width=100 and a child 30 wide, Right gives the child
                        // X=70, Width=30 and leaves X=0, Width=70; Left gives the child X=0 and
                        // leaves X=30, Width=70.
                        remainder.X = rectangle.Right-offset;
                    }

                    rectangle.Width -= offset;
                    remainder.Width = offset;
                }
                else
                if ((dock & Dock.Horizontal) != 0)
                {
                    float offset = childSize.Height;

                    if (dock == Dock.Top)
                    {
                        rectangle.Y += offset;
                    }
                    else
                    {
                        remainder.Y = rectangle.Bottom-offset;
                    }

                    rectangle.Height -= offset;
                    remainder.Height = offset;
                }

            // > handle margins

                if ((dock & Dock.AdjustWidth) != 0)
                {
                    // Margin X and Y inset the leading edge, Width and Height the trailing one: on
                    // a Top child 100 wide, X=5 and Width=5 give X+5, Width 90.
                    if (child.m_margins.X != 0)
                    {
                        remainder.X += child.m_margins.X;
                        remainder.Width -= child.m_margins.X;
                    }

                    remainder.Width -= child.m_margins.Width;
                }

                if ((dock & Dock.AdjustHeight) != 0)
                {
                    if (child.m_margins.Y != 0)
                    {
                        remainder.Y += child.m_margins.Y;
                        remainder.Height -= child.m_margins.Y;
                    }

                    remainder.Height -= child.m_margins.Height;
                }

            // > draw and advance

                child.Draw(g, ref rectangle, ref remainder, a_scale, paintInfo);
            }
        }
    }
}

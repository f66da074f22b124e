/*
 * Scales drawn content about a pivot placed by fractions of a bounding box, and can also multiply
 * the factors by the box size. Values come from the constructors, from text through ParseValue, or
 * from typed objects through SetValue. Apply then appends three steps to a GDI+ matrix: a
 * translation that moves the pivot to the origin, the scale, and a translation back. This keeps
 * the pivot fixed while everything around it scales.
 */
using System;
using System.Linq;
using System.Drawing.Drawing2D;
using System.Drawing;

namespace SysaVo.WinForms.Internal.Vector
{
    class ScaleTransform2 : Transform, IXamlObject
    {
        private float scaleX;
        private float scaleY;

        private PointF center;

        private bool useBoundingBox;
        
        public ScaleTransform2()
        {
            // By default the scale is 1 on both axes about the middle of the box. useBoundingBox
            // stays false, and no property name can set it after construction.
            center = new PointF(0.5f, 0.5f);
            scaleX = scaleY = 1f;
        }

        public ScaleTransform2(PointF center, float scaleX, float scaleY, bool useBoundingBox)
        {
            this.center = center;
            this.scaleX = scaleX;
            this.scaleY = scaleY;
            this.useBoundingBox = useBoundingBox;
        }

        public override bool ParseValue(string propname, string value_string)
        {
            switch (propname)
            {
                case "ScaleX":
                    scaleX = VectorUtils.ParseFloat(value_string);
                    break;
                case "CenterY":
                    center.Y = VectorUtils.ParseFloat(value_string);
                    break;
                case "ScaleY":
                    scaleY = VectorUtils.ParseFloat(value_string);
                    break;
                case "CenterX":
                    center.X = VectorUtils.ParseFloat(value_string);
                    break;
                default:
                    return false;
            }
            return true;
        }

        bool IXamlObject.ParseValue(string propname, string value_string)
        {
            return ParseValue(propname, value_string);
        }

        public override bool SetValue(string propname, object value)
        {
            switch (propname)
            {
                case "ScaleX":
                    // The boxed value must be a float; any other boxed type, such as a double,
                    // makes the cast throw.
                    scaleX = (float)value;
                    break;
                case "CenterY":
                    center.Y = (float)value;
                    break;
                case "ScaleY":
                    scaleY = (float)value;
                    break;
                case "CenterX":
                    center.X = (float)value;
                    break;
                default:
                    // Names not handled here fall through to the base class's SetValue, whereas
                    // ParseValue returns false for them.
                    return base.SetValue(propname, value);
            }
            return true;
        }

        bool IXamlObject.SetValue(string propname, object value)
        {
            return SetValue(propname, value);
        }

        public float GetScaleX()
        {
            return scaleX;
        }

        public float GetScaleY()
        {
            return scaleY;
        }

        public override void Apply(Matrix matrix, RectangleF bbox, PointF translation)
        {
            // A NaN CenterX switches off the pivot, so the scale is applied about the matrix
            // origin; only X is checked.
            bool flag = !float.IsNaN(center.X);
            float num = 0f;
            float num2 = 0f;
            if (flag)
            {
                num = bbox.Left + center.X * bbox.Width;
                num2 = bbox.Top + center.Y * bbox.Height;

                // The translation shifts the pivot by fractions of the box. Example: a box at
                // (0,0) of size 200x100, with center (0.5,0.5) and translation (0.1,0), gives a
                // pivot of (120,50).
                num += translation.X * bbox.Width;
                num2 += translation.Y * bbox.Height;
                matrix.Translate(-num, -num2, MatrixOrder.Append);
            }
            if (useBoundingBox)
            {
                // Each factor is multiplied by the box size on its axis: scaleX 0.5 with a width
                // of 200 scales X by 100.
                matrix.Scale(scaleX * bbox.Width, scaleY * bbox.Height, MatrixOrder.Append);
            }
            else
            {
                matrix.Scale(scaleX, scaleY, MatrixOrder.Append);
            }
            if (flag)
            {
                matrix.Translate(num, num2, MatrixOrder.Append);
            }
        }

        public override string GetDescription()
        {
            return String.Concat(new string[] { "Scale ", scaleX.ToString(), ",", scaleY.ToString(), " Center", center.ToString() });
        }
    }
}

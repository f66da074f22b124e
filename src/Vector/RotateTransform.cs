/*
 * Rotates drawn content by a stored angle about a pivot given as fractions of a bounding box, so
 * the same values fit a box of any size. Values come from the constructors or by name as text
 * through ParseValue. Apply later appends the rotation to a GDI+ matrix using the box passed in at
 * that time.
 */
using System.Drawing.Drawing2D;
using System.Drawing;

namespace SysaVo.WinForms.Internal.Vector
{
    class RotateTransform : Transform, IXamlObject
    {
        private PointF center;
        private float angle;

        public RotateTransform()
        {
            // The default pivot is the middle of the box, and the angle stays 0, so an
            // unconfigured instance rotates by nothing.
            center = new PointF(0.5f, 0.5f);
        }

        public RotateTransform(PointF center, float angle)
        {
            this.center = center;
            this.angle = angle;
        }

        public override bool ParseValue(string propname, string value_string)
        {
            switch (propname)
            {
                case "CenterY":
                    center.Y = VectorUtils.ParseFloat(value_string);
                    break;
                case "CenterX":
                    center.X = VectorUtils.ParseFloat(value_string);
                    break;
                case "Angle":
                    angle = VectorUtils.ParseFloat(value_string);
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

        /// <summary>
        /// RotateAt takes degrees. Example: a box at (10,20) of size 100x50, with center (0.5,0.5)
        /// and translation (0,0), puts the pivot at (60,45).
        /// </summary>
        public override void Apply(Matrix matrix, RectangleF bbox, PointF translation)
        {
            // Appended like the other transforms; the translation moves the center by fractions
            // of the bounds, as in ScaleTransform.
            matrix.RotateAt(angle, new PointF(bbox.Left + (center.X + translation.X) * bbox.Width,
                bbox.Top + (center.Y + translation.Y) * bbox.Height), MatrixOrder.Append);
        }

        public override string GetDescription()
        {
            return "Rotate " + angle.ToString() + " Center" + center.ToString();
        }
    }
}

/*
 * Shifts drawn content by an offset that is either absolute or a fraction of a bounding box,
 * chosen by a flag. Values come from the constructors or from text through ParseValue. Apply
 * appends the shift to a GDI+ matrix.
 */
using System.Linq;
using System.Drawing.Drawing2D;
using System.Drawing;

namespace SysaVo.WinForms.Internal.Vector
{
    class TranslateTransform2 : Transform, IXamlObject
    {
        private float x;
        private float y;

        bool useBoundingBox;

        public TranslateTransform2()
        {
            // A parameterless instance treats X and Y as fractions of the box, and both start at
            // 0.
            useBoundingBox = true;
        }

        public TranslateTransform2(float x, float y, bool useBoundingBox)
        {
            this.x = x;
            this.y = y;
            this.useBoundingBox = useBoundingBox;
        }

        public override bool ParseValue(string propname, string value_string)
        {
            switch (propname)
            {
                case "Y":
                    y = VectorUtils.ParseFloat(value_string);
                    break;
                case "X":
                    x = VectorUtils.ParseFloat(value_string);
                    break;
                case "RelativeScale":
                    // bool.Parse accepts only true or false, ignoring case and surrounding
                    // whitespace, and throws a FormatException for anything else.
                    useBoundingBox = bool.Parse(value_string);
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

        public override void Apply(Matrix matrix, RectangleF bbox, PointF translation)
        {
            if (useBoundingBox)
            {
                // Example: an x of 0.25 with a box width of 80 moves the content by 20.
                matrix.Translate(x * bbox.Width, y * bbox.Height, MatrixOrder.Append);
            }
            else
            {
                matrix.Translate(x, y, MatrixOrder.Append);
            }
        }

        public override string GetDescription()
        {
            return "Translate " + x.ToString() + "," + y.ToString();
        }
    }
}

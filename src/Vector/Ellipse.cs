/*
 * Parses height and width size entries from key and value text into a shared holder of an extent
 * unit, an offset, a spread and a minimum extent. HeightElement and WidthElement differ only in
 * the keys they accept. Each stores matching values in the protected fields of SizedXamlObject and
 * passes any other key to the XamlObject base parser. The explicit IXamlObject methods send
 * interface calls to the same override.
 */
using System.Drawing.Drawing2D;

namespace SysaVo.WinForms.Internal.Vector
{
    internal class SizedXamlObject : XamlObject
    {
        protected Unit ExtentUnit;
        private float m_offset;
        private float m_spread;
        /// <summary>
        /// Set only by the subclass parsers; it stays at zero when no minimum key has been parsed.
        /// </summary>
        protected float MinExtentValue;

        public Unit Extent => ExtentUnit;

        public float Offset
        {
            get { return m_offset; }
            set { m_offset = value; }
        }

        public float Spread
        {
            get { return m_spread; }
            set { m_spread = value; }
        }

        public float MinExtent => MinExtentValue;
    }


    internal class HeightElement : SizedXamlObject, IXamlObject
    {
        public override bool ParseValue(string key, string value)
        {
            switch (key)
            {
                case "Height":
                case "H":
                    // "Height" and "H" are the same key, so whichever comes last in the input
                    // wins.
                    ExtentUnit = Unit.Parse(value);
                    break;
                case "MinHeight":
                    MinExtentValue = VectorUtils.ParseFloat(value);
                    break;
                default:
                    // The base result tells the caller whether any class in the chain recognized
                    // the key.
                    return base.ParseValue(key, value);
            }
            return true;
        }

        /// <summary>
        /// Interface callers reach the override above, so the same key handling applies either way.
        /// </summary>
        bool IXamlObject.ParseValue(string key, string value)
        {
            return ParseValue(key, value);
        }
    }


    internal class WidthElement : SizedXamlObject, IXamlObject
    {
        public override bool ParseValue(string key, string value)
        {
            switch (key)
            {
                case "Width":
                case "W":
                    ExtentUnit = Unit.Parse(value);
                    break;
                case "MinWidth":
                    MinExtentValue = VectorUtils.ParseFloat(value);
                    break;
                default:
                    return base.ParseValue(key, value);
            }
            return true;
        }

        bool IXamlObject.ParseValue(string key, string value)
        {
            return ParseValue(key, value);
        }
    }
}

/*
 * Supplies a texture brush built from an image file whose path is given by the Source property,
 * either as parsed text or as a set object. The brush is built on the first CreateObject call and
 * reused after that, and Dispose releases it. Setting Source through SetValue drops the current
 * brush so the next draw loads the new file. Setting it through ParseValue does not, so it only
 * affects a brush that has not been built yet.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SysaVo.WinForms.Internal.Vector
{
    internal sealed class ImageFileBrush : VectorBrush, IXamlObject
    {
        private TextureBrush brush;
        private string source;
            
        public override object CreateObject(IGraphicsEx gx, Shape shape, float alpha, ref RectangleF bounds, float thickness, StrokeAttributes strokeAttr, 
                                            ref bool changedItem, ref bool shouldDispose)
        {
            if (brush == null)
            {
                // The file is read lazily on the first draw, so a missing or unreadable file
                // throws here rather than during parsing.
                // The brush keeps its own copy of the image, so the file is released at once.
                using (Image image = Image.FromFile(source))
                {
                    brush = new TextureBrush(image);
                }
            }
            
            // The returned brush stays owned by this object and is reused on later calls, so
            // callers must not dispose it.
            shouldDispose = false;
            return brush;
        }

        public override void Dispose()
        {
            if (brush != null)
            {
                brush.Dispose();
                // Clearing the field makes the next CreateObject rebuild the brush, so Dispose
                // also works as cache invalidation.
                brush = null;
            }
        }
        
        public override bool ParseValue(string parameter, string val)
        {
            switch (parameter)
            {
                case "Source":
                    this.source = val;
                    return true;
            }
            // Names other than Source are passed to the base class.
            return base.ParseValue(parameter, val);
        }

        bool IXamlObject.ParseValue(string parameter, string val)
        {
            return ParseValue(parameter, val);
        }

        public override bool SetValue(string parameter, object value)
        {
            switch (parameter)
            {
                case "Source":
                    source = value.ToString();
                    // This clears only the cached brush, so the next draw loads the image from the
                    // new path.
                    Dispose();
                    return true;
            }
            return base.SetValue(parameter, value);
        }

        bool IXamlObject.SetValue(string parameter, object value)
        {
            return SetValue(parameter, value);
        }

        public override int GetPropertyType(string parameter)
        {
            switch (parameter)
            {
                case "Source":
                    // Source reports type 1, and every other name reports 0 without asking the
                    // base class.
                    return 1;
            }
            return 0;
        }

        int IXamlObject.GetPropertyType(string parameter)
        {
            return GetPropertyType(parameter);
        }
    }
}

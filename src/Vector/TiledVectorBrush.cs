/*
 * Renders a PathShape into an off-screen bitmap the size of the viewbox and wraps it in a tiling
 * TextureBrush, so the drawing repeats across any filled area. The brush is cached together with
 * the alpha and the drawing's Fill it was built with. It is disposed and rebuilt when either value
 * differs on a later call. Viewbox comes from ParseValue and Drawing from SetValue, and both must
 * be set before the first CreateObject, because drawing is dereferenced without a check.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SysaVo.WinForms.Internal.Vector
{
    internal sealed class TiledVectorBrush : VectorBrush, IXamlObject
    {
        private RectangleF viewbox;
        private PathShape drawing;
        private Brush brush;
        private float lastAlpha;
        private Brush lastFill;
            
        public override object CreateObject(IGraphicsEx gx, Shape shape, float alpha, ref RectangleF bounds, float thickness, StrokeAttributes strokeAttr, 
                                            ref bool changedItem, ref bool shouldDispose)
        {
            Size size = new Size();
            Image image = null;
            Bitmap bitmap = null;
            IGraphicsEx graphics = null;

            if (this.brush != null && (this.lastAlpha != alpha || this.lastFill != this.drawing.Fill))
            {
                this.brush.Dispose();
                this.brush = null;
            }
            
            if (this.brush == null)
            {
                this.lastAlpha = alpha;
                this.lastFill = this.drawing.Fill;

                // Only the viewbox size is used, truncated to whole pixels: 10.4 by 20.6 becomes a
                // 10 by 20 bitmap. A zero width or height makes the Bitmap constructor throw.
                size = this.viewbox.Size.ToSize();
                image = null;
                bitmap = new Bitmap(size.Width, size.Height);
                graphics = GraphicsEx.FromImage(bitmap);
                
                if (graphics != null)
                {
                    // Clears the tile to transparent so pixels the path leaves untouched show
                    // whatever lies beneath.
                    graphics.PaintRectangle(Brushes.Transparent, Pens.Transparent, 0, 0, size.Width, size.Height);
                    // The path is fitted to a rectangle at the origin covering the whole bitmap,
                    // so one tile holds the full drawing.
                    drawing.RenderPath(graphics, new RectangleF(PointF.Empty, size));
                    image = bitmap;
                }
                
                this.brush = new TextureBrush(image, WrapMode.Tile);

                if (graphics != null)
                    graphics.Dispose();

                // The bitmap is released as soon as the tiling brush has been built from it.
                image.Dispose();
            }
            
            // The cached brush remains owned here until Dispose or a change of alpha or Fill, so
            // callers must not dispose it.
            shouldDispose = false;
            return brush;
        }

        public override void Dispose()
        {
            if (brush != null)
            {
                brush.Dispose();
                brush = null;
            }
        }

        public override bool ParseValue(string parameter, string val)
        {
            switch (parameter)
            {
                case "Viewbox":
                    viewbox = VectorUtils.ParseRectangleF(val);
                    return true;
            }
            // Unknown names are rejected here instead of being passed to the base class.
            return false;
        }

        bool IXamlObject.ParseValue(string parameter, string val)
        {
            return ParseValue(parameter, val);
        }

        public override bool SetValue(string parameter, object value)
        {
            switch (parameter)
            {
                case "Drawing":
                    // Any value that is not a PathShape makes this cast throw
                    // InvalidCastException.
                    this.drawing = (PathShape)value;
                    return true;
            }
            return false;
        }

        bool IXamlObject.SetValue(string parameter, object value)
        {
            return SetValue(parameter, value);
        }
    }
}

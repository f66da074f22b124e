/*
 * Produces a fill brush or an outline pen from one stored color, chosen by the thickness argument:
 * -1 gives a SolidBrush, and any other value gives a Pen of that width. The object is cached along
 * with the alpha, thickness and stroke attributes that made it. It is returned unchanged while all
 * three match; otherwise the old object is disposed and a new one is built. The class keeps
 * ownership, so callers always get shouldDispose set to false.
 */
using System;
using System.Drawing;

namespace SysaVo.WinForms.Internal.Vector
{
    /// <summary>
    /// Solid fill or outline pen whose color alpha is scaled by the alpha argument, cached until
    /// alpha, thickness or stroke attributes change.
    /// </summary>
    public sealed class SolidColorBrush : VectorBrush
    {
        private Color color;
        private object cachedObject;
        private float cachedAlpha;
        private float cachedThickness;
        private StrokeAttributes cachedStrokeAttr;
        
        public SolidColorBrush()
        {
            // -2 differs from the -1 fill marker, but the cached values are only compared once
            // cachedObject is non-null.
            cachedThickness = -2f;
        }
            
        public SolidColorBrush(Color color)
        {
            this.color = color;
        }
            
        public override object CreateObject(IGraphicsEx gx, Shape shape, float alpha, ref RectangleF bounds, float thickness, StrokeAttributes strokeAttr, 
                                            ref bool changedItem, ref bool shouldDispose)
        {
            Pen pen = default(Pen);

            shouldDispose = false;

            if (this.cachedObject != null)
            {
                // Exact float equality: any different alpha, thickness or stroke attributes
                // replace the cached object.
                if ((alpha == this.cachedAlpha) && (thickness == this.cachedThickness) && (strokeAttr == this.cachedStrokeAttr))
                {
                    return this.cachedObject;
                }

                // Releases the stale brush or pen before the cache fields are overwritten.
                Dispose();
            }

            this.cachedAlpha = alpha;
            this.cachedThickness = thickness;
            this.cachedStrokeAttr = strokeAttr;

            // Alpha scales only the color's own alpha and the result is truncated: alpha 0.5 with
            // color.A 200 gives 100, and 0.3 with 255 gives 76.5, which becomes 76.
            if (thickness == -1)
            {
                this.cachedObject = new SolidBrush(Color.FromArgb((int)(alpha * color.A), (int)color.R, (int)color.G, (int)color.B));
            }
            else
            {
                pen = new Pen(Color.FromArgb((int)(alpha * color.A), (int)color.R, (int)color.G, (int)color.B), thickness);

                // With no stroke attributes, the pen keeps its GDI+ defaults apart from color and
                // width.
                if (strokeAttr != null)
                {
                    VectorUtils.ApplyStrokeAttributes(pen, strokeAttr);
                }

                this.cachedObject = pen;
            }

            return this.cachedObject;
        }

        public override void Dispose()
        {
            // SolidBrush and Pen are both IDisposable, and the type test also skips a null cache.
            if (this.cachedObject is IDisposable)
            {
                ((IDisposable)this.cachedObject).Dispose();
            }
            this.cachedObject = null;
        }
    }
}

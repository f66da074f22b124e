/*
 * Builds gradient brushes and pens for vector shapes from gradient stops that are added as child
 * objects. On the first CreateObject call, the stops are padded to cover offsets 0 to 1 and turned
 * into a ColorBlend, optionally mirrored, which is cached in BaseColorBlend. A copy with scaled
 * alpha is cached for the last overall opacity used. CreateObject then gets a GradientState from
 * the subclass and a brush from the abstract CreateBrush, and wraps that brush in a Pen when a
 * stroke width is given. The nested GradientState remaps a blend onto a gradient line with solid
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SysaVo.WinForms.Internal.Vector
{
    internal abstract class GradientBrush : VectorBrush, IXamlObject
    {
        /// <summary>
        /// Opacity last baked into ScaledColorBlend; it starts at 1 and is compared against each
        /// new request to decide whether the scaled copy is stale.
        /// </summary>
        protected float Opacity;
        /// <summary>
        /// BaseColorBlend with alpha multiplied by Opacity; null until first needed, and reset to
        /// null whenever the base blend is rebuilt.
        /// </summary>
        protected ColorBlend ScaledColorBlend;
        /// <summary>
        /// Built lazily by CreateObject from the padded stop list; it is only rebuilt when some
        /// stop has its opacity set.
        /// </summary>
        protected ColorBlend BaseColorBlend;
        public PointF StartPoint;
        public PointF EndPoint;
        /// <summary>
        /// StartColor and EndColor are output by BuildColorBlend as the blend's first and last
        /// colours after mirroring, and GradientState copies them.
        /// </summary>
        public Color StartColor;
        public Color EndColor;
        protected bool IsMirrored;
        protected Transform RelativeTransform;
        /// <summary>
        /// Null until the first AddChild call; CreateObject pads this list in place with end stops,
        /// so its contents change after the first call.
        /// </summary>
        private List<GradientStop> gradientStops;
        private Brush cachedBrush;
        private Pen cachedPen;

        public abstract Brush CreateBrush(IGraphicsEx graphics, ColorBlend colorBlend, GradientState state, Matrix matrix, float opacity);

        public GradientBrush()
        {
            this.Opacity = 1f;
        }

        protected virtual GradientState CreateGradientState(IGraphicsEx graphics, Shape shape, ref RectangleF bounds)
        {
            return null;
        }

        public override void Dispose()
        {
            if (this.cachedBrush != null)
            {
                this.cachedBrush.Dispose();
                this.cachedBrush = null;
            }
            if (this.cachedPen != null)
            {
                this.cachedPen.Dispose();
                this.cachedPen = null;
            }
        }

        /// <summary>
        /// Returns the same blend when opacity is exactly 1; otherwise returns a new blend that
        /// shares the Positions array but has alpha scaled per colour, e.g. alpha 200 at opacity
        /// 0.5 becomes 100.
        /// </summary>
        private ColorBlend ApplyOpacity(ColorBlend colorBlend, float opacity)
        {
            if (opacity == 1f)
            {
                return colorBlend;
            }
            Color[] colors = colorBlend.Colors;
            ColorBlend result = new ColorBlend(colors.Length);
            result.Positions = colorBlend.Positions;
            Color[] array = new Color[colors.Length];
            for (int i = 0; i < array.Length; i++)
            {
                Color color = colors[i];
                // For opacity between 0 and 1 the product fits in a byte, and the fraction is
                // truncated.
                array[i] = Color.FromArgb((int)((byte)(opacity * color.A)), (int)color.R, (int)color.G, (int)color.B);
            }
            result.Colors = array;
            return result;
        }

        /// <summary>
        /// Splits the stops into parallel colour and position arrays. When mirrored, it reverses
        /// the colours and reflects the inner positions, e.g. positions 0, 0.25, 1 with colours A,
        /// B, C become 0, 0.75, 1 with C, B, A.
        /// </summary>
        private ColorBlend BuildColorBlend(List<GradientStop> stops, bool mirrored, out Color startColor, out Color endColor)
        {
            GradientStop[] array = stops.ToArray();
            Color[] colors;
            float[] positions;
            GradientStop.SplitStops(array, out colors, out positions);
            int count = colors.Length;
            if (mirrored)
            {
                Color[] reversedColors = new Color[count];
                float[] reversedPositions = new float[count];
                for (int i = 0; i < count; i++)
                {
                    reversedColors[i] = colors[count - i - 1];
                    if (i > 0 && i < count - 1)
                    {
                        reversedPositions[i] = 1f - positions[count - i - 1];
                    }
                }
                colors = reversedColors;
                positions = reversedPositions;
                // The reflected array leaves its ends at zero, so both ends are pinned explicitly
                // to 0 and 1.
                positions[0] = 0f;
                positions[count - 1] = 1f;
            }
            // At least one stop is needed here; the padding in CreateObject guarantees two or
            // more.
            startColor = colors[0];
            endColor = colors[count - 1];
            return new ColorBlend(colors.Length)
            {
                Positions = positions,
                Colors = colors
            };
        }

        public override object CreateObject(IGraphicsEx graphics, Shape shape, float opacity, ref RectangleF bounds, float strokeWidth, StrokeAttributes strokeAttributes, ref bool cacheable, ref bool isGradient)
        {
            // A gradient without stops paints nothing, like an empty blend.
            if (this.gradientStops == null)
            {
                return null;
            }
            if (this.BaseColorBlend == null)
            {
                bool ascending = true;
                // Direction is checked only when there are two stops or more. With one stop the
                // list is always treated as ascending.
                if (this.gradientStops.Count > 1)
                {
                    // Equal first offsets compare as not ascending and take the descending path.
                    ascending = this.gradientStops[0].GetOffset() < this.gradientStops[1].GetOffset();
                }
                if (ascending)
                {
                    // Pads with solid copies of the end colours, e.g. offsets 0.2, 0.8 become 0,
                    // 0.2, 0.8, 1.
                    if (this.gradientStops[0].GetOffset() != 0f)
                    {
                        this.gradientStops.Insert(0, new GradientStop(0f, this.gradientStops[0].GetColor()));
                    }
                    if (this.gradientStops[this.gradientStops.Count - 1].GetOffset() != 1f)
                    {
                        this.gradientStops.Add(new GradientStop(1f, this.gradientStops[this.gradientStops.Count - 1].GetColor()));
                    }
                }
                else
                {
                    // Descending stops get a copy of the first colour at offset 1 inserted before
                    // them and one of the last colour at offset 0 appended, and are then reversed
                    // so the blend runs from 0 to 1 like ascending stops.
                    if (this.gradientStops[0].GetOffset() != 1f)
                    {
                        this.gradientStops.Insert(0, new GradientStop(1f, this.gradientStops[0].GetColor()));
                    }
                    if (this.gradientStops[this.gradientStops.Count - 1].GetOffset() != 0f)
                    {
                        this.gradientStops.Add(new GradientStop(0f, this.gradientStops[this.gradientStops.Count - 1].GetColor()));
                    }
                    // E.g. offsets 0.8, 0.3 become 1, 0.8, 0.3, 0 after padding and 0, 0.3, 0.8, 1
                    // after reversing.
                    this.gradientStops.Reverse();
                }
                this.BaseColorBlend = this.BuildColorBlend(this.gradientStops, this.IsMirrored, out this.StartColor, out this.EndColor);
            }
            // Any stop with its own opacity forces a rebuild on every call: cached GDI objects are
            // released, the base blend is rebuilt from the already padded list, and the scaled
            // blend is cleared so it is recomputed below.
            isGradient = true;
            foreach (GradientStop current in this.gradientStops)
            {
                if (current.GetOpacitySet())
                {
                    this.Dispose();
                    this.BaseColorBlend = this.BuildColorBlend(this.gradientStops, this.IsMirrored, out this.StartColor, out this.EndColor);
                    this.ScaledColorBlend = null;
                    break;
                }
            }
            // The base implementation returns null; bounds is passed by reference so an override
            // can adjust it before the brush is built.
            GradientState state = this.CreateGradientState(graphics, shape, ref bounds);
            ColorBlend colorBlend = this.BaseColorBlend;
            // Overall opacity is applied only when a gradient state exists and opacity is not 1.
            // The scaled blend is recomputed when it was cleared or opacity differs from the last
            // value used, so repeated calls with the same opacity reuse it.
            if (state != null && opacity != 1f)
            {
                if (this.Opacity != opacity || this.ScaledColorBlend == null)
                {
                    this.Opacity = opacity;
                    this.ScaledColorBlend = this.ApplyOpacity(this.BaseColorBlend, opacity);
                }
                if (this.ScaledColorBlend != null)
                {
                    colorBlend = this.ScaledColorBlend;
                }
            }
            Brush brush = this.CreateBrushFromBounds(graphics, colorBlend, state, bounds, opacity);
            // A stroke width of -1 asks for a fill, so the brush itself is returned to the caller,
            // who then owns it.
            if (strokeWidth == -1f)
            {
                return brush;
            }
            if (this.cachedPen != null)
            {
                return this.cachedPen;
            }
            Pen pen = new Pen(brush, strokeWidth);
            // The pen keeps its own copy of the brush.
            brush.Dispose();
            // With null attributes the pen keeps only its width and brush.
            if (strokeAttributes != null)
            {
                VectorUtils.ApplyStrokeAttributes(pen, strokeAttributes);
            }
            return pen;
        }

        /// <summary>
        /// Maps RelativeTransform onto the given bounds to get a matrix and hands everything to the
        /// subclass's CreateBrush.
        /// </summary>
        public Brush CreateBrushFromBounds(IGraphicsEx graphics, ColorBlend colorBlend, GradientState state, RectangleF bounds, float opacity)
        {
            Matrix matrix = Transform.GetMatrix(this.RelativeTransform, bounds, PointF.Empty);
            return this.CreateBrush(graphics, colorBlend, state, matrix, opacity);
        }

        /// <summary>
        /// Accepts both the short and the long property name for the relative transform; a value
        /// that is not a Transform throws on the cast. Any other name returns false and is not
        /// handled here.
        /// </summary>
        public override bool SetPropertyValue(string name, object value)
        {
            switch (name)
            {
                case "RT":
                case "RelativeTransform":
                    this.RelativeTransform = (Transform)value;
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Creates the stop list on first use. A child that is not a GradientStop throws on the
        /// cast. A stop added after the first CreateObject is neither padded nor part of the blend
        /// unless a rebuild is forced by a stop with its opacity set.
        /// </summary>
        public override bool AddChild(object child)
        {
            if (this.gradientStops == null)
            {
                this.gradientStops = new List<GradientStop>();
            }
            this.gradientStops.Add((GradientStop)child);
            return true;
        }

        /// <summary>
        /// Routes the interface call to the overridable AddChild so subclasses see both paths.
        /// </summary>
        bool IXamlObject.AddChild(object child)
        {
            return this.AddChild(child);
        }

        /// <summary>
        /// Per-draw geometry for a gradient: the original and working end points, and the Length,
        /// Scale and Offset used to remap blend positions, plus the end colours taken from the
        /// brush.
        /// </summary>
        internal class GradientState
        {
            public PointF OriginalStart;
            public PointF OriginalEnd;
            public PointF WorkingStart;
            public PointF WorkingEnd;
            public float Length;
            public float Scale;
            public float Offset;
            public Color StartColor;
            public Color EndColor;
            public bool IsReversed;
            public bool HasCustomStops;
            public bool HasFixedBrush;

            /// <summary>
            /// The working points start equal to the originals and the state starts unreversed; the
            /// colours are the brush's StartColor and EndColor at the time of creation.
            /// </summary>
            public GradientState(GradientBrush brush, PointF start, PointF end)
            {
                this.OriginalStart = start;
                this.OriginalEnd = end;
                this.StartColor = brush.StartColor;
                this.EndColor = brush.EndColor;
                this.WorkingStart = this.OriginalStart;
                this.WorkingEnd = this.OriginalEnd;
                this.IsReversed = false;
            }

            public GradientState(GradientBrush brush)
                : this(brush, brush.StartPoint, brush.EndPoint)
            {
            }

            /// <summary>
            /// Maps each position p to (p * Length + Offset) / Scale and adds solid end stops. For
            /// example, Length 50, Scale 100, Offset 25 and positions 0, 0.5, 1 give 0, 0.25, 0.5,
            /// 0.75, 1, with colours c0, c0, c1, c2, c2.
            /// </summary>
            public ColorBlend CreateColorBlend(ColorBlend colorBlend, float opacity, bool[] fixedOpacity)
            {
                // The working points are swapped only for the duration of this call and swapped
                // back before returning.
                if (this.IsReversed)
                {
                    VectorUtils.Swap(ref this.WorkingStart, ref this.WorkingEnd);
                }
                float offsetRatio = this.Offset / this.Scale;
                int extra = 2;
                int shift = 1;
                // With no offset the first mapped position lands on 0 itself, so only the trailing
                // end stop is added; e.g. Length 50 and Scale 100 give 0, 0.25, 0.5, 1.
                if (this.Offset == 0f)
                {
                    extra = 1;
                    shift = 0;
                }
                int count = colorBlend.Positions.Length;
                float[] positions = new float[count + extra];
                positions[0] = 0f;
                for (int i = 0; i < count; i++)
                {
                    float position = colorBlend.Positions[i] * this.Length;
                    // When reversed, the inner positions are mirrored from the opposite index, as
                    // the colours are. The first and last keep their mapped places.
                    if (this.IsReversed && i != 0 && i != count - 1)
                    {
                        position = this.Length - colorBlend.Positions[count - i - 1] * this.Length;
                    }
                    positions[i + shift] = position / this.Scale + offsetRatio;
                }
                positions[positions.Length - 1] = 1f;
                Color[] colors = colorBlend.Colors;
                // Colours are copied before scaling so the caller's blend is left unchanged.
                // fixedOpacity, when given, is indexed in blend order and needs at least count
                // entries; a true entry keeps that colour's alpha, while others are scaled, e.g.
                // alpha 255 at 0.5 becomes 127.
                if (opacity != 1f)
                {
                    colors = new Color[count];
                    Array.Copy(colorBlend.Colors, colors, count);
                    for (int i = 0; i < count; i++)
                    {
                        Color color = colors[i];
                        if (fixedOpacity == null || !fixedOpacity[i])
                        {
                            colors[i] = Color.FromArgb((int)(color.A * opacity), (int)color.R, (int)color.G, (int)color.B);
                        }
                    }
                }
                Color[] blendColors = new Color[count + extra];
                // Reversal flips the colour order and makes the padded ends match the flipped
                // first and last colours.
                if (this.IsReversed)
                {
                    blendColors[0] = colors[count - 1];
                    blendColors[blendColors.Length - 1] = colors[0];
                    for (int i = 0; i < count; i++)
                    {
                        blendColors[i + shift] = colors[count - i - 1];
                    }
                }
                else
                {
                    blendColors[0] = colors[0];
                    blendColors[blendColors.Length - 1] = colors[count - 1];
                    Array.Copy(colors, 0, blendColors, shift, count);
                }
                ColorBlend result = new ColorBlend();
                result.Colors = blendColors;
                result.Positions = positions;
                if (this.IsReversed)
                {
                    VectorUtils.Swap(ref this.WorkingStart, ref this.WorkingEnd);
                }
                return result;
            }
        }
    }
}

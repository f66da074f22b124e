/*
 * Static helpers for a vector-drawing layer: they turn invariant-culture text into colors,
 * numbers, points, rectangles and a GDI+ GraphicsPath built from letter commands, and they provide
 * small geometry and timing routines. Parsing works as a cursor walk, where ParsePath and the
 * point-list parsers pass one index by reference through ReadPointF and ReadNumber. Each of those
 * calls leaves the index past the number it consumed and at most one separator. Distance,
 * FindFarCorner and Angle feed FitRectangleInCircle. TimerStop relies on the counter frequency
 * that the static constructor reads once.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Globalization;

namespace SysaVo.WinForms.Internal.Vector
{
    /// <summary>
    /// Every member is static; the only shared state is the counter frequency held in mn.
    /// </summary>
    public class VectorUtils
    {
        /// <summary>
        /// Performance-counter ticks per second, set once by the static constructor and used as the
        /// divisor in TimerStop.
        /// </summary>
        private static long mn;
        [DllImport("kernel32.dll")]
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Assert, UnmanagedCode = true)]
        private static extern void QueryPerformanceFrequency(out long A_0);

        [DllImport("kernel32.dll")]
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Assert, UnmanagedCode = true)]
        private static extern void QueryPerformanceCounter(out long A_0);

        /// <summary>
        /// Runs before any static member is used, so mn is filled before TimerStop can divide by
        /// it.
        /// </summary>
        static VectorUtils()
        {
            QueryPerformanceFrequency(out mn);
        }

        /// <summary>
        /// A null input gives Black, and "transparent" matches in any letter case. A leading '#' is
        /// handled as an HTML color; any other text is looked up as a color name.
        /// </summary>
        public static Color ParseColor(string colorString)
        {
            if (colorString == null)
                return Color.Black;
            if (colorString.ToLower() == "transparent")
                return Color.Transparent;
            if (colorString.StartsWith("#"))
                return ColorTranslator.FromHtml(colorString);
            return Color.FromName(colorString);
        }

        /// <summary>
        /// Returns a clone in every case, and only a SolidBrush gets its alpha scaled. For example,
        /// opacity 0.5 on alpha 255 gives (int)127.5 = 127. Opacity above 1 can push alpha past
        /// 255, which Color.FromArgb rejects.
        /// </summary>
        public static Brush CloneBrush(Brush brush, float opacity)
        {
            Brush clonedBrush = (Brush)brush.Clone();
            if (clonedBrush is SolidBrush)
                ((SolidBrush)clonedBrush).Color = Color.FromArgb((int)(opacity * ((SolidBrush)clonedBrush).Color.A), ((SolidBrush)clonedBrush).Color);
            return clonedBrush;
        }

        /// <summary>
        /// A MiterLimit of -1 means the pen's miter limit is left as it is. The join is written
        /// only when its integer value differs from the pen's.
        /// </summary>
        public static void ApplyStrokeAttributes(Pen pen, StrokeAttributes strokeAttr)
        {
            if (strokeAttr.MiterLimit != -1f)
                pen.MiterLimit = strokeAttr.MiterLimit;
            if ((int)pen.LineJoin != (int)strokeAttr.LineJoin)
                pen.LineJoin = (LineJoin)strokeAttr.LineJoin;
        }

        /// <summary>
        /// Gives true exactly when ApplyStrokeAttributes would change the pen in a visible way: a
        /// set miter limit that differs from the pen's, or a different join.
        /// </summary>
        public static bool ShouldApplyStrokeAttributes(StrokeAttributes strokeAttr, Pen pen)
        {
            if (strokeAttr.MiterLimit != -1f && strokeAttr.MiterLimit != pen.MiterLimit)
                return true;
            return (int)pen.LineJoin != (int)strokeAttr.LineJoin;
        }

        /// <summary>
        /// Reads comma-separated invariant-culture floats. "5" gives (5,5,5,5). "1,2" gives X=1,
        /// Y=2, and also reuses them as Width=1 and Height=2. Four values map to X, Y, Width and
        /// Height.
        /// </summary>
        public static RectangleF ParseRectangleF(string value)
        {
            String[] values = value.Split(new char[] { ',' });
            RectangleF result = new RectangleF();
            result.X = ParseFloat(values[0]);
            if (values.Length == 1)
            {
                result.Y = result.X;
                result.Width = result.X;
                result.Height = result.X;
                return result;
            }
            result.Y = ParseFloat(values[1]);
            if (values.Length == 2)
            {
                result.Width = result.X;
                result.Height = result.Y;
                return result;
            }
            result.Width = ParseFloat(values[2]);
            result.Height = ParseFloat(values[3]);
            return result;
        }

        /// <summary>
        /// Skips spaces and tabs, then collects digits, '.', 'e', and '-' only at the start or
        /// right after 'e'. For example, on "-1.5e-3,4" from 0 it parses "-1.5e-3" and leaves i at
        /// the '4'. An empty span makes float.Parse throw a FormatException.
        /// </summary>
        public static float ReadNumber(String path, ref int i)
        {
            while (i < path.Length && (path[i] == ' ' || path[i] == '\t'))
                i += 1;
            int j = i;
            char c;
            while (j < path.Length)
            {
                c = path[j];
                if ((c >= '0' && c <= '9') || c == '.' || c == 'e' || (c == '-' && (j == i || path[j - 1] == 'e')))
                    j += 1;
                else
                    break;
            }
            float val = ParseFloat(path.Substring(i, j - i));
            i = j;
            // Consumes one trailing comma or space, so the next read starts at the following
            // number.
            if (i < path.Length && (path[i] == ',' || path[i] == ' '))
                i += 1;
            return val;
        }

        /// <summary>
        /// After the x value, any characters up to the next digit, '.' or '-' are skipped as
        /// separators. A marker outside 'A'..'Z' makes the point relative: with marker 'l', ptCurr
        /// (10,10) and text "5,5", the result is (15,15).
        /// </summary>
        public static PointF ReadPointF(String path, ref int i, char cMarker, PointF ptCurr)
        {
            var x = ReadNumber(path, ref i);
            char c;
            while (i < path.Length)
            {
                c = path[i];
                if ((c >= '0' && c <= '9') || c == '.' || c == '-')
                    break;
                i += 1;
            }
            var y = ReadNumber(path, ref i);
            if (cMarker < 'A' || cMarker > 'Z')
                return new PointF(x + ptCurr.X, y + ptCurr.Y);
            return new PointF(x, y);
        }

        /// <summary>
        /// Point.Truncate cuts toward zero, so (2.7, -2.7) becomes (2, -2).
        /// </summary>
        public static Point ReadPoint(String path, ref int i, char cMarker, PointF ptCurr)
        {
            return Point.Truncate(ReadPointF(path, ref i, cMarker, ptCurr));
        }

        /// <summary>
        /// The margins rectangle is read as left, top, right and bottom amounts. Target
        /// (0,0,100,50) with margins (10,5,20,0) gives (10,5,70,45).
        /// </summary>
        public static RectangleF ApplyMargin(RectangleF target, RectangleF margins)
        {
            if (margins.Left != 0f)
            {
                target.X += margins.Left;
                target.Width -= margins.Left;
            }
            if (margins.Top != 0f)
            {
                target.Y += margins.Top;
                target.Height -= margins.Top;
            }
            if (margins.Width != 0f)
                target.Width -= margins.Width;
            if (margins.Height != 0f)
                target.Height -= margins.Height;
            return target;
        }

        /// <summary>
        /// pt2 is the current point and ctrlPt is each segment's end point. pt3 keeps the last
        /// second control point so that 'S' can reflect it. cLast remembers the last command so
        /// that bare numbers can repeat it.
        /// </summary>
        public static GraphicsPath ParsePath(string text)
        {
            GraphicsPath gp = new GraphicsPath();
            bool bFirst = true;
            PointF pt1, pt2 = new PointF(), pt3 = new PointF(), ctrlPt = new PointF();
            var len = text.Length;
            char cLast = '\0';
            int i = 0;
            char c;

            while (i < len)
            {
                c = text[i];
                // A digit after a command repeats that command without consuming the digit, so "L
                // 1 1 2 2" draws two lines. Only a digit starts a repeat; any other character is
                // read as a new command.
                if (c >= '0' && c <= '9' && cLast != '\0')
                    c = cLast;
                else
                    i += 1;

                switch (c)
                {
                    case '\t':
                    case '\n':
                    case '\r':
                    case ' ':
                        // continue skips the cLast update, so whitespace never replaces the
                        // remembered command.
                        continue;
                    case 'M':
                    case 'm':
                        // Each M after the first starts a new figure, and a repeated M does so
                        // again. A relative m is offset from the current point, which is (0,0) at
                        // the start.
                        if (!bFirst)
                            gp.StartFigure();
                        pt2 = ReadPointF(text, ref i, c, pt2);
                        bFirst = false;
                        break;
                    case 'L':
                    case 'l':
                        ctrlPt = ReadPointF(text, ref i, c, pt2);
                        gp.AddLine(pt2, ctrlPt);
                        pt2 = ctrlPt;
                        break;
                    case 'H':
                    case 'h':
                        // H keeps the current Y and V keeps the current X. The lowercase forms add
                        // the read value to the current coordinate.
                        ctrlPt.Y = pt2.Y;
                        ctrlPt.X = ReadNumber(text, ref i);
                        if (c == 'h')
                            ctrlPt.X += pt2.X;
                        gp.AddLine(pt2, ctrlPt);
                        pt2 = ctrlPt;
                        break;
                    case 'V':
                    case 'v':
                        ctrlPt.X = pt2.X;
                        ctrlPt.Y = ReadNumber(text, ref i);
                        if (c == 'v')
                            ctrlPt.Y += pt2.Y;
                        gp.AddLine(pt2, ctrlPt);
                        pt2 = ctrlPt;
                        break;
                    case 'C':
                    case 'c':
                        // For the lowercase form, all three points are offset from the same start
                        // point pt2, not from each other.
                        pt1 = ReadPointF(text, ref i, c, pt2);
                        pt3 = ReadPointF(text, ref i, c, pt2);
                        ctrlPt = ReadPointF(text, ref i, c, pt2);
                        gp.AddBezier(pt2, pt1, pt3, ctrlPt);
                        pt2 = ctrlPt;
                        break;
                    case 'S':
                    case 's':
                        // The first control point is pt3 mirrored through pt2: with pt2 (10,10)
                        // and pt3 (8,6), pt1 is (12,14). pt3 holds whatever C, S or B last stored,
                        // or (0,0) before that.
                        float i1 = pt3.X - pt2.X, j1 = pt3.Y - pt2.Y;
                        pt1 = new PointF(pt2.X - i1, pt2.Y - j1);
                        pt3 = ReadPointF(text, ref i, c, pt2);
                        ctrlPt = ReadPointF(text, ref i, c, pt2);
                        gp.AddBezier(pt2, pt1, pt3, ctrlPt);
                        pt2 = ctrlPt;
                        break;
                    case 'B':
                    case 'b':
                        // pt1 gives the arc's box origin and pt3 its width and height, followed by
                        // start and sweep angles in degrees. In the lowercase form, both points,
                        // including the size, are offset by pt2.
                        pt1 = ReadPointF(text, ref i, c, pt2);
                        pt3 = ReadPointF(text, ref i, c, pt2);
                        float startAngle = ReadNumber(text, ref i);
                        float sweepAngle = ReadNumber(text, ref i);
                        gp.AddArc(new RectangleF(pt1.X, pt1.Y, pt3.X, pt3.Y), startAngle, sweepAngle);
                        // The next segment starts where the arc ends.
                        pt2 = gp.GetLastPoint();
                        break;
                    case 'Z':
                    case 'z':
                        // The current point is not reset to the figure's start, so a relative
                        // command after Z is measured from the last drawn point.
                        gp.CloseFigure();
                        while (i < len && text[i] == ' ')
                            i += 1;
                        break;
                    default:
                        // Any other character, including a '-' or '.' that begins a repeated
                        // number, stops parsing with the character and its code in the message.
                        throw new NotSupportedException(string.Format("Invalid Path Marker [{0}] [{1}]", c, (int)c));
                }
                cLast = c;
            }
            return gp;
        }

        /// <summary>
        /// Reads coordinate pairs until the text ends. Marker 'A' makes every point absolute, so
        /// pt2 serves only as the required argument.
        /// </summary>
        public static PointF[] ParsePointsF(string text)
        {
            var len = text.Length;
            var points = new List<PointF>();
            PointF pt2 = new PointF();
            int i = 0;

            while (i < len)
            {
                pt2 = ReadPointF(text, ref i, 'A', pt2);
                points.Add(pt2);
            }
            return points.ToArray();
        }

        /// <summary>
        /// Same walk as ParsePointsF, but each point is truncated toward zero.
        /// </summary>
        public static Point[] ParsePoints(string text)
        {
            var len = text.Length;
            var points = new List<Point>();
            Point pt2 = new Point();
            int i = 0;

            while (i < len)
            {
                pt2 = ReadPoint(text, ref i, 'A', pt2);
                points.Add(pt2);
            }
            return points.ToArray();
        }

        public static void Swap(ref int n1, ref int n2)
        {
            int n = n1;
            n1 = n2;
            n2 = n;
        }

        public static void Swap(ref double d1, ref double d2)
        {
            double d = d1;
            d1 = d2;
            d2 = d;
        }

        public static void Swap(ref PointF pf1, ref PointF pf2)
        {
            PointF pf = pf1;
            pf1 = pf2;
            pf2 = pf;
        }

        public static void Swap(ref Point p1, ref Point p2)
        {
            Point p = p1;
            p1 = p2;
            p2 = p;
        }

        public static void Swap(ref Color clr1, ref Color clr2)
        {
            Color clr = clr1;
            clr1 = clr2;
            clr2 = clr;
        }

        public static float Distance(PointF pt1, PointF pt2)
        {
            // Euclidean distance, with the squares summed in float and the square root taken in
            // double.
            return (float)Math.Sqrt((pt1.X - pt2.X) * (pt1.X - pt2.X) + (pt1.Y - pt2.Y) * (pt1.Y - pt2.Y));
        }

        /// <summary>
        /// Gives the largest distance from center to any corner of rect. For example, center (0,0)
        /// and rect (1,1,2,2) give sqrt(18), about 4.24, from corner (3,3).
        /// </summary>
        public static float FindFarCorner(PointF center, RectangleF rect)
        {
            float radius = 0.0f;
            radius = Math.Max(radius, Distance(center, new PointF(rect.Left, rect.Top)));
            radius = Math.Max(radius, Distance(center, new PointF(rect.Left, rect.Bottom)));
            radius = Math.Max(radius, Distance(center, new PointF(rect.Right, rect.Top)));
            radius = Math.Max(radius, Distance(center, new PointF(rect.Right, rect.Bottom)));
            return radius;
        }

        /// <summary>
        /// Returns radians as Math.Atan2 would, with the axis cases handled directly. A point
        /// straight to the left gives -π, where Atan2 gives π. When the two points coincide, an
        /// ArgumentException is thrown.
        /// </summary>
        public static double Angle(PointF center, PointF p)
        {
            if (p.Y != center.Y)
            {
                if (p.X != center.X)
                    return Math.Atan2(p.Y - center.Y, p.X - center.X);
                if (p.Y < center.Y)
                    return -Math.PI / 2;
                return Math.PI / 2;
            }
            if (p.X < center.X)
                return -Math.PI;
            if (p.X > center.X)
                return 0;
            throw new ArgumentException();
        }

        /// <summary>
        /// Gives the shift that pulls rect inward, opposite to angle, by however far its farthest
        /// corner lies outside the circle. With a far corner at 12, radius 10 and angle 0, the
        /// result is (-2, 0). If the rectangle already fits, the result is (0,0).
        /// </summary>
        public static PointF FitRectangleInCircle(RectangleF rect, PointF center, float radius, double angle)
        {
            float sof = FindFarCorner(center, rect);
            PointF pf = new PointF();
            if (sof > radius)
            {
                pf.X = (float)(-(Math.Cos(angle) * (sof - radius)));
                pf.Y = (float)(-(Math.Sin(angle) * (sof - radius)));
            }
            return pf;
        }

        /// <summary>
        /// Returns raw counter ticks, which are only meaningful when passed back to TimerStop.
        /// </summary>
        public static long TimerStart()
        {
            long liTime;
            QueryPerformanceCounter(out liTime);
            return liTime;
        }

        public static string TimerStop(long lStart)
        {
            long lStop, lMS;
            QueryPerformanceCounter(out lStop);
            // Integer division truncates to whole milliseconds. For example, 25,000,000 ticks at
            // 10,000,000 per second gives "2500 ms".
            lMS = ((lStop - lStart) * 1000) / mn;
            return string.Format("{0} ms", lMS);
        }

        internal static int MultiplyDivide(int value, int numerator, int denominator)
        {
            // The product is formed in 64 bits so it can exceed int range before the division. For
            // example, 100000 × 30000 / 1000 gives 3,000,000.
            long product = (long)value * numerator;
            return (int)(product / denominator);
        }

        internal static PointF ParsePointF(string text)
        {
            // Expects "x,y" and reads only the first two values.
            String[] values = text.Split(new char[] { ',' });
            return new PointF(ParseFloat(values[0]), ParseFloat(values[1]));
        }

        /// <summary>
        /// With makeSquare, the longer side is cut to the shorter one and the box is centered along
        /// that axis. Both sides are then rounded down to a multiple of 4, with the cut taken off
        /// the right and bottom. For example, (0,0,103,50) becomes (26,0,48,48), with radii 24 and
        /// center (50,24).
        /// </summary>
        internal static void CenterSquareRectangle(ref Rectangle rect, out int centerX, out int centerY, out int radiusX, out int radiusY, bool makeSquare)
        {
            if (makeSquare)
            {
                if (rect.Width >= rect.Height)
                {
                    int move = (rect.Width - rect.Height) / 2;
                    rect.Width = rect.Height;
                    rect.X += move;
                }
                else
                {
                    int moveY = (rect.Height - rect.Width) / 2;
                    rect.Height = rect.Width;
                    rect.Y += moveY;
                }
            }
            rect.Width -= rect.Width % 4;
            rect.Height -= rect.Height % 4;
            radiusX = rect.Width / 2;
            radiusY = rect.Height / 2;
            centerX = (rect.Right + rect.Left) / 2;
            centerY = (rect.Top + rect.Bottom) / 2;
        }

        internal static double ReplaceNaN(double value)
        {
            // Only NaN becomes 0; infinities pass through unchanged.
            if (double.IsNaN(value))
                return 0;
            return value;
        }

        /// <summary>
        /// This returns the text after the first '=' at or past startIndex. A braced value is
        /// returned with its braces, so "a={x,y},b" yields "{x,y}". An unbraced value ends before
        /// the next ',' or '}', or at the end of the text.
        /// </summary>
        internal static string ExtractValueSpan(string text, int startIndex)
        {
            // If the text has no '=', IndexOf returns -1 and index becomes 0, so the value is read
            // from the start of the text.
            int index = text.IndexOf('=', startIndex) + 1, index2;
            if (text[index] == '{')
                index2 = text.IndexOf('}', index) + 1;
            else
                index2 = text.IndexOfAny(new char[] { ',', '}' }, index);
            if (index2 == -1)
                index2 = text.Length;
            return text.Substring(index, index2 - index);
        }

        public static RectangleF Bounds(Point[] points, float strokeThickness)
        {
            // A null array gives RectangleF.Empty.
            if (points == null)
                return RectangleF.Empty;
            float xMin, xMax, yMin, yMax;
            Point pt;
            xMin = yMin = float.MaxValue;
            xMax = yMax = float.MinValue;
            for (int i = 0; i < points.Length; ++i)
            {
                pt = points[i];
                xMin = Math.Min(xMin, pt.X);
                yMin = Math.Min(yMin, pt.Y);
                xMax = Math.Max(xMax, pt.X);
                yMax = Math.Max(yMax, pt.Y);
            }
            // A thickness above 1 moves the minimum edges out by half the thickness and the
            // maximum edges out by the full thickness. A thickness of 1 or less leaves the point
            // extent as it is.
            if (strokeThickness > 1)
            {
                xMin -= strokeThickness / 2;
                yMin -= strokeThickness / 2;
                xMax += strokeThickness;
                yMax += strokeThickness;
            }
            return new RectangleF(xMin, yMin, xMax - xMin, yMax - yMin);
        }

        /// <summary>
        /// Same extent and stroke rules as the Point overload.
        /// </summary>
        public static RectangleF Bounds(PointF[] points, float strokeThickness)
        {
            float xMin, xMax, yMin, yMax;
            PointF pt;
            xMin = yMin = float.MaxValue;
            xMax = yMax = float.MinValue;
            for (int i = 0; i < points.Length; ++i)
            {
                pt = points[i];
                xMin = Math.Min(xMin, pt.X);
                yMin = Math.Min(yMin, pt.Y);
                xMax = Math.Max(xMax, pt.X);
                yMax = Math.Max(yMax, pt.Y);
            }
            if (strokeThickness > 1)
            {
                xMin -= strokeThickness / 2;
                yMin -= strokeThickness / 2;
                xMax += strokeThickness;
                yMax += strokeThickness;
            }
            return new RectangleF(xMin, yMin, xMax - xMin, yMax - yMin);
        }

        /// <summary>
        /// Uses the invariant culture, so '.' is always the decimal mark whatever the thread
        /// culture is. Text that does not parse throws.
        /// </summary>
        public static float ParseFloat(string value)
        {
            return float.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Same invariant-culture rule as ParseFloat, but at double precision.
        /// </summary>
        public static double ParseDouble(string value)
        {
            return double.Parse(value, CultureInfo.InvariantCulture);
        }

    }
}

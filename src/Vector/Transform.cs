/*
 * Base for transforms that alter a Matrix using bounds and a center; GetMatrix applies one to a
 * new identity matrix, or returns null.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SysaVo.WinForms.Internal.Vector
{
	public abstract class Transform : XamlObject
	{
		public abstract void Apply(Matrix matrix, RectangleF bounds, PointF center);

		public static Matrix GetMatrix(Transform matrixOperations, RectangleF bounds, PointF center)
		{
			if (matrixOperations == null)
				return null;

			Matrix m = new Matrix();
			matrixOperations.Apply(m, bounds, center);
			return m;
		}
	}
}

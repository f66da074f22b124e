/*
 * Resolves an X and Y unit pair into a point, taking percentages of the parent width and height
 * and other units as raw values. ResolveInBounds also offsets the point by the parent's origin;
 * ResolveInSize does not.
 */
using System.Drawing;

namespace SysaVo.WinForms.Internal.Vector
{
	internal struct UnitPoint
	{
		public Unit X;
		public Unit Y;

		public PointF ResolveInBounds(RectangleF parentBounds)
		{
			float x;

			switch (X.UnitType)
			{
				case UnitType.Auto:
					x = X.Value;
					break;

				case UnitType.Percentage:
					x = X.Value * parentBounds.Width / 100;
					break;

				default:
					x = X.Value;
					break;
			}

			float y;
			switch (this.Y.UnitType)
			{
				case UnitType.Auto:
					y = this.Y.Value;
					break;

				case UnitType.Percentage:
					y = this.Y.Value * parentBounds.Height / 100;
					break;

				default:
					y = this.Y.Value;
					break;
			}

			// The offset makes the point absolute: 50%,10 in bounds at 20,30 sized 200x100 gives
			// 120,40.
			x += parentBounds.X;
			y += parentBounds.Y;

			return new PointF(x, y);
		}

		public PointF ResolveInSize(SizeF parentBounds)
		{
			float x;

			switch (X.UnitType)
			{
				case UnitType.Auto:
					x = X.Value;
					break;

				case UnitType.Percentage:
					x = X.Value * parentBounds.Width / 100;
					break;

				default:
					x = X.Value;
					break;
			}

			float y;
			switch (this.Y.UnitType)
			{
				case UnitType.Auto:
					y = this.Y.Value;
					break;

				case UnitType.Percentage:
					y = this.Y.Value * parentBounds.Height / 100;
					break;

				default:
					y = this.Y.Value;
					break;
			}

			// Relative to the size's origin, so the same point gives 100,10.
			return new PointF(x, y);
		}
	}
}

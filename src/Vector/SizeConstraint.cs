/*
 * Resolves a width and height into a size, each taken as a percentage of the parent bounds or as
 * its raw value, then capped by any nonzero maximum.
 */
using System;
using System.Drawing;

namespace SysaVo.WinForms.Internal.Vector
{
	internal struct SizeConstraint
	{
		public Unit Width;
		public Unit Height;
		public float MinWidth;
		public float MaxWidth;
		public float MinHeight;
		public float MaxHeight;

		public SizeF ResolveSize(RectangleF parentBounds)
		{
			float width;
			switch (Width.UnitType)
			{
				// Auto and Star units, like pixels, pass their Value through unscaled.
				case UnitType.Auto:
					width = Width.Value;
					break;

				case UnitType.Percentage:
					width = Width.Value * parentBounds.Width / 100;
					break;

				default:
					width = Width.Value;
					break;
			}

			// Zero means no cap: 50% of a 300-wide parent gives 150, then 120 if MaxWidth is 120.
			if (this.MaxWidth != 0)
				width = Math.Min(width, this.MaxWidth);

			float height;
			switch (this.Height.UnitType)
			{
				case UnitType.Auto:
					height = this.Height.Value;
					break;

				case UnitType.Percentage:
					height = this.Height.Value * parentBounds.Height / 100;
					break;

				default:
					height = this.Height.Value;
					break;
			}

			if (this.MaxHeight != 0)
				height = Math.Min(height, this.MaxHeight);

			return new SizeF(width, height);
		}

		public bool IsZero()
		{
			return Width.Value == 0 && this.Height.Value == 0;
		}
	}
}

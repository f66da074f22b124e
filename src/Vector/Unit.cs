/*
 * Stores a length as a float with a unit type, and parses it from and formats it to text forms
 * such as "Auto", "50%", "2*" and plain numbers.
 */
using System;

namespace SysaVo.WinForms.Internal.Vector
{
	public struct Unit
	{
		private float m_value;
		private UnitType m_unitType;

		public Unit(float value, UnitType unitType)
		{
			this.m_value = value;
			this.m_unitType = unitType;
		}

		public float Value
		{
			get { return this.m_value; }
			set { this.m_value = value; }
		}

		public UnitType UnitType
		{
			get { return m_unitType; }
			set { m_unitType = value; }
		}

		public static Unit Parse(string value)
		{
			// Auto carries value 1, which the resolve methods use as is.
			if (value == "Auto")
				return new Unit(1, UnitType.Auto);

			if (value.EndsWith("%"))
				return new Unit(VectorUtils.ParseFloat(value.Substring(0, value.Length - 1)), UnitType.Percentage);

			if (value.EndsWith("*"))
			{
				value = value.Substring(0, value.Length - 1);
				// A bare "*" means 1, so "*" parses as 1 Star and "3*" as 3 Star.
				if (value.Length == 0)
					value = "1";
				return new Unit(VectorUtils.ParseFloat(value), UnitType.Star);
			}

			return new Unit(VectorUtils.ParseFloat(value), UnitType.Pixel);
		}

		public override string ToString()
		{
			string value = this.m_value.ToString();

			switch (this.m_unitType)
			{
				case UnitType.Percentage:
					return value + "%";

				case UnitType.Pixel:
					return value + "px";

				case UnitType.Auto:
					return "Auto";

				// Star is the only remaining type, so it gets the * suffix.
				default:
					return value + "*";
			}
		}
	}
}

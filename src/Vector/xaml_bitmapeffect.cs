/*
 * Describes bitmap effects parsed from markup and returns their filter text one piece at a time.
 * EffectString takes a code: for the blur, 0 gives the element name, 1 gives the attribute name or
 * the radius value, and negative codes give the source, merge and offset. Null means the piece is
 * absent.
 */
using System.Globalization;
using System.Security.Cryptography;

namespace SysaVo.WinForms.Internal.Vector
{
  internal class BitmapEffect : XamlObject
  {
    protected virtual string EffectString(bool name, int param)
    {
      return "";
    }
  }
  
  internal sealed class BlurBitmapEffect : BitmapEffect
  {
    double m_radius;
    double m_offsetX, m_offsetY;
    bool m_merge;
    string m_source;

    public override bool ParseValue(string name, string value)
    {
      switch (name)
      {
        case "Radius":
        case "R": m_radius = VectorUtils.ParseDouble(value); break;
        case "OffsetX": m_offsetX = VectorUtils.ParseDouble(value); break;
        case "OffsetY": m_offsetY = VectorUtils.ParseDouble(value); break;
        case "Merge": m_merge = bool.Parse(value); break;
        case "Source": m_source = value; break;
        default: return false;
      }

      return true;
    }

    protected override string EffectString(bool name, int param)
    {
      switch (param)
      {
        case -3: return m_source;
        case -2: if (m_merge) return ""; else return null;
        // Offsets use invariant culture: OffsetX 2.5 and OffsetY 0 yield "2.5,0", while both zero
        // yield null.
        case -1: if (m_offsetX != 0 || m_offsetY != 0) return m_offsetX.ToString(CultureInfo.InvariantCulture) + "," + m_offsetY.ToString(CultureInfo.InvariantCulture); else return null;
        case 0: return "feGaussianBlur";
        case 1: if (name) return "stdDeviation"; else return m_radius.ToString(CultureInfo.InvariantCulture);
      }

      return null;
    }
  }
}

using System.Resources;
    
namespace SysaVo.WinForms.Internal.Vector
{
    internal class ScaleOperator : XamlObject, ConverterReference
    {        
        /// <summary>
        /// Multiplies the value, which must be a boxed float, by the parameter parsed as a float in
        /// the invariant culture.
        /// </summary>
        object ConverterReference.Convert(object value, object parameter)
        {
            float number, factor;
            
            number = (float)value;
            factor = VectorUtils.ParseFloat(parameter.ToString());
            return number * factor;
        }
    }
}

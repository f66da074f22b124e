namespace SysaVo.WinForms.Internal.Vector
{
	/// <summary>
	/// Converts a bound value before it is set, e.g. MultiplyConverter.
	/// </summary>
	public interface ConverterReference
	{
		object Convert(object value, object parameter);
	}
}

namespace SysaVo.WinForms.Internal.Vector
{
	/// <summary>
	/// The template that markup bindings and static resources register with.
	/// </summary>
	public interface IDrawableContainer
	{
		ResourceDictionary Resources { get; }
		BindingCollection Bindings { get; }
	}
}

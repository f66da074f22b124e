namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// Marks the object a command runs for; it is passed along with command and paint calls.
	/// </summary>
	public interface ICommandContext
	{
	}
}

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// The host a painter draws for (IGraphicsEx.CurrentHost).
	/// </summary>
	public interface IPaintDCHost
	{
	}
}

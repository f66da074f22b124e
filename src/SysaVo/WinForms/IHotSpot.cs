namespace SysaVo.WinForms
{
    /// <summary>
    /// The part of a host control that owns a link; handed in by the library's caller.
    /// </summary>
    public interface IHotSpot
    {
    }
}

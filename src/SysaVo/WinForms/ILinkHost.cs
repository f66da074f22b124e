namespace SysaVo.WinForms
{
    /// <summary>
    /// The control that shows links; handed in by the library's caller.
    /// </summary>
    public interface ILinkHost
    {
        /// <summary>Turns a relative address into the one to open.</summary>
        string ResolveUrl(string url);

        /// <summary>Replaces the macros of the text with the hot spot's values.</summary>
        string ExpandMacros(string text, IHotSpot hotSpot);

        /// <summary>Told that one of its links has an address.</summary>
        bool HasUrls { set; }
    }
}

namespace SysaVo.WinForms
{
    /// <summary>
    /// A hyperlink of a hot spot: its address as the host resolves and expands it.
    /// </summary>
    public interface ILink
    {
        /// <summary>The address after the host resolved it and expanded its macros.</summary>
        string FinalUrl { get; }

        /// <summary>True while neither an address nor a script handler is set.</summary>
        bool IsEmpty { get; }

        /// <summary>Copies the link for another hot spot and host.</summary>
        ILink Clone(IHotSpot owner, ILinkHost host);
    }
}

namespace SysaVo.WinForms.Internal
{
    /// <summary>
    /// Build information.
    /// </summary>
    internal class BuildInfo
    {
        /// <summary>
        /// Build suffix appended to the version string elsewhere.
        /// </summary>
        public const string VersionSuffix = ".8";
    }
}

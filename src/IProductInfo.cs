namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// Facts about an installed product, read from its install registry key.
	/// </summary>
	[System.CLSCompliant(false)]
	public interface IProductInfo
	{
		string AssemblyFolder { get; set; }
		string Version { get; }
		string Name { get; }
		string InstallRegistryKey { get; }
		string InstallPath { get; }
		IPersistReader ReadInstallRegistryKey(string key);
		string GetAssemblyPath(string name);
		string GetAssemblyPath(string name, bool uri);
		void ReadUserInfo(out string name, out string company);
	}
}

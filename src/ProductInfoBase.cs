using System;
using System.Globalization;
using System.IO;
using System.Diagnostics;

namespace SysaVo.WinForms.Internal
{
    /// <summary>
    /// Represents product info.
    /// </summary>
    [System.CLSCompliant(false)]
    public abstract class ProductInfoBase<T>
        : Singleton<T>, IProductInfo
        where T : Singleton<T>, new()
    {
        /// <summary>
        /// The path name.
        /// </summary>
        private string m_PathName;

        /// <summary>
        /// The assembly folder.
        /// </summary>
        private string m_AssemblyFolder;

        /// <summary>
        /// The version.
        /// </summary>
        private string m_Version;

        /// <summary>
        /// The name.
        /// </summary>
        private string m_Name;

        /// <summary>
        /// Gets the assembly folder.
        /// </summary>
        public string AssemblyFolder
        {
            get { return m_AssemblyFolder; }
            set { m_AssemblyFolder = value; }
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        public string Version
        {
            get { return m_Version; }
            protected set { m_Version = value; }
        }

        /// <summary>
        /// Gets the product name.
        /// </summary>
        public string Name
        {
            get { return m_Name; }
            protected set { m_Name = value; }
        }

        /// <summary>
        /// Gets the registry key where info is held.
        /// </summary>
        public string InstallRegistryKey
        {
            get
            {
                // Invariant culture keeps the key name stable; with Name "X" and Version "1.0" it
                // gives Software\SysaVo, Inc.\X\1.0.
                return string.Format(
                    CultureInfo.InvariantCulture,
                    @"Software\SysaVo, Inc.\{0}\{1}",
                    Name, Version);
            }
        }

        /// <summary>
        /// Gets the install path.
        /// </summary>
        public string InstallPath
        {
            get
            {
                // The path is cached after the first successful read; a missing value is cached as
                // empty so the registry is not read again.
                if(m_PathName == null)
                {
                    IPersistReader reader = ReadInstallRegistryKey(null);
                    if(reader != null)
                    {
                        // Read may leave the field untouched when the value is absent, which the
                        // null check below handles.
                        reader.Read("PathName", ref m_PathName);
                        reader.Dispose();
                        if(m_PathName == null)
                        {
                            m_PathName = string.Empty;
                        }
                    }
                    else
                    {
                        // A failed open is not cached, so a later call retries the registry.
                        return string.Empty;
                    }
                }
                return m_PathName;
            }
        }

        /// <summary>
        /// Opens the specified subkey of the installation registry key.
        /// </summary>
        /// <param name="key">The child key to use along with the installation registry key.</param>
        /// <returns>The opened registry key reader or null, if could not read registry.</returns>
        public IPersistReader ReadInstallRegistryKey(string key)
        {
            string keyname = InstallRegistryKey;
            // A null or empty key opens the install key itself.
            if(key != null && key.Length > 0)
            {
                // A separator is inserted only when the child key lacks a leading backslash, so
                // "\Sub" and "Sub" give the same path.
                if(key[0] != '\\')
                {
                    keyname += '\\';
                }
                keyname += key;
            }
            try
            {
                IPersistReader reader = new PersistRegistryRead(
                    Microsoft.Win32.Registry.LocalMachine, keyname);
                // When the key cannot be started, a reader keeping old values is returned instead,
                // so callers' ref variables keep their defaults rather than getting null reader.
                if(reader.Start(null, null) == false)
                {
                    reader = new PersistInit(PersistableStyle.KeepOldValues);
                }
                return reader;
            }
            catch(Exception ex)
            {
                // Errors are traced and turned into a null return; callers must check for null.
                TraceManager.TraceEvent(TraceEventType.Error, ex,
                    "Could not initialize {0} configuration",
                    Name);
            }
            return null;
        }

        /// <summary>
        /// Returns the assembly (full) path for the specified assembly name in the context
        /// of the current product.
        /// </summary>
        /// <param name="name">The name of the scanned assembly.</param>
        /// <returns>The full assembly path.</returns>
        public string GetAssemblyPath(string name)
        {
            string path = AssemblyFolder;
            // An explicitly set AssemblyFolder takes precedence over the registry install path
            // plus "bin".
            if(path == null)
            {
                // With no install path this yields just "bin", a relative path.
                path = Path.Combine(this.InstallPath, @"bin");
            }
            return Path.Combine(path, name);
        }

        /// <summary>
        /// Returns the assembly (full) path for the specified assembly name in the context
        /// of the current product.
        /// </summary>
        /// <param name="name">The name of the scanned assembly.</param>
        /// <param name="uri">
        /// If true, returns URI compatible string; otherwise, returns file system compatible path.
        /// </param>
        /// <returns>The full assembly path.</returns>
        /// <remarks>
        /// If URI flag is set, converts path separators to URI-style and prefixes the
        /// file scheme. Otherwise, regular windows path is returned.
        /// </remarks>
        public string GetAssemblyPath(string name, bool uri)
        {
            string path = GetAssemblyPath(name);
            if(uri)
            {
                return "file:///"
                    + path.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            }
            else
            {
                return path;
            }
        }

        /// <summary>
        /// Gets user info.
        /// </summary>
        public void ReadUserInfo(out string name, out string company)
        {
            // Both outputs start null and stay null when the registry cannot be read or the values
            // are absent.
            name = null;
            company = null;
            IPersistReader reader = ReadInstallRegistryKey(null);
            if(reader != null)
            {
                reader.Read("CompanyName", ref company);
                reader.Read("UserName", ref name);
                reader.Dispose();
            }
        }
    }
}

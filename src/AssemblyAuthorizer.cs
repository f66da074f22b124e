using System.Reflection;

namespace SysaVo.WinForms.Internal
{
    /// <summary>
    /// Assembly authorizer. Used when loading custom component assemblies.
    /// </summary>
    public static class AssemblyAuthorizer
    {
        /// <summary>
        /// The authorized reference.
        /// </summary>
        private static readonly byte[] s_AuthorizedReference;

        /// <summary>
        /// The authorized reference (release build).
        /// </summary>
        private static readonly byte[] s_AuthorizedReferenceRelease;

        /// <summary>
        /// Determines whether the specified assembly carries an authorized public key token.
        /// </summary>
        /// <param name="assemblyName">The name of the assembly to verify.</param>
        /// <returns>
        /// True if the assembly passed verification; otherwise, false.
        /// </returns>
        public static bool IsAuthorized(AssemblyName assemblyName)
        {
            // The token read here is compared byte by byte; an assembly without a strong name
            // yields an empty or null token.
            byte[] tokenReference = assemblyName.GetPublicKeyToken();
            // Either of the two references is accepted; both are checked with the same
            // length-then-bytes comparison.
            if(IsEqual(tokenReference, s_AuthorizedReference)
                || IsEqual(tokenReference, s_AuthorizedReferenceRelease))
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Tests if two keys are the same.
        /// </summary>
        private static bool IsEqual(byte[] key0, byte[] key1)
        {
            unchecked
            {
                // Same array, or both null, counts as equal before any null or length check.
                if(object.ReferenceEquals(key0, key1))
                {
                    return true;
                }
                // Exactly one null never matches, so a null token is rejected against a non-null
                // reference.
                if(key0 == null || key1 == null)
                {
                    return false;
                }
                if(key0.Length != key1.Length)
                {
                    return false;
                }
                int n = key0.Length;
                // Loop stops at the first differing byte; lengths are already known equal, so
                // indexing key1 is in range.
                for(int i = 0; i < n; ++i)
                {
                    if(key0[i] != key1[i])
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Loads the specified assembly.
        /// </summary>
        public static Assembly LoadAssembly(AssemblyName name)
        {
            // The name passed in is modified in place: its token is replaced before loading, so
            // the caller's AssemblyName changes too.
            name.SetPublicKeyToken(s_AuthorizedReference);
            return Assembly.Load(name);
        }

        /// <summary>
        /// Resolves the type specifier from control type to assembly-qualified
        /// type.
        /// </summary>
        public static string ResolveControlType(string controltype)
        {
            // The control type is a format string whose {0} placeholder receives "WinForms"; other
            // braces in it make string.Format throw.
            return string.Format(controltype, "WinForms");
        }

        static AssemblyAuthorizer()
        {
            s_AuthorizedReference = new byte[]
                {
                    0x00, 0x00, 0x00, 0x00,
                    0x00, 0x00, 0x00, 0x00
                };
            s_AuthorizedReferenceRelease = new byte[]
                {
                    0x00, 0x00, 0x00, 0x00,
                    0x00, 0x00, 0x00, 0x00
                };
        }
    }
}

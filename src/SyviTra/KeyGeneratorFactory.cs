using System.Security.Permissions;

namespace SyviTra
{
    /// <summary>
    /// Creates the key generators.
    /// </summary>
    internal static class KeyGeneratorFactory
    {
        #region Methods
        /// <summary>
        /// Creates the generator of the unique activation number (UAN) of a license in this farm.
        /// </summary>
        /// <param name="license">The license to generate the UAN for.</param>
        /// <returns>The UAN generator.</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        internal static KeyGenerator CreateUanGenerator(License license)
        {
            // The LinkDemand means every immediate caller must itself hold unmanaged code
            // permission, checked when the caller is compiled.
            return new DefaultUanGenerator(DefaultUanGenerator.GetDefaultUanParameters(license));
        }
        #endregion
    }
}

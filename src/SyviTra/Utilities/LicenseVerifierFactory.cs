namespace SyviTra
{
    /// <summary>
    /// Creates the license verifiers.
    /// </summary>
    internal static class LicenseVerifierFactory
    {
        #region Methods
        /// <summary>
        /// Creates the verifier of a license.
        /// </summary>
        /// <param name="license">The license to verify.</param>
        /// <returns>The license verifier.</returns>
        internal static LicenseVerifier CreateLicenseVerifier(License license)
        {
            return new DefaultLicenseVerifier(license);
        }
        #endregion
    }
}

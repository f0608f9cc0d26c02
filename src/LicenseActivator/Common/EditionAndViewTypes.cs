namespace SyviTra.Common
{
    /// <summary>
    /// Specifies values defining the LicenseEditions
    /// </summary>
    public enum LicenseEdition
    {
        /// <summary>
        /// Specifies that the license does not have an edition type.
        /// </summary>
        None = 0,
        /// <summary>
        /// Specifies that the license is a Full Edition.
        /// </summary>
        Full = 1,
        /// <summary>
        /// Specifies that the license is a Trial Edition.
        /// </summary>
        Trial = 2
    }

    /// <summary>
    /// Specifies values defining the LicenseViewType
    /// </summary>
    public enum LicenseViewType
    {
        /// <summary>
        /// Specifies that the LicenseView will contain all the licenses that exist in the farm.
        /// </summary>
        All = 0,
        /// <summary>
        /// Specifies that the LicenseView will contain all the Trial Edition licenses that exist in the farm.
        /// </summary>
        TrialEdition = 1,
        /// <summary>
        /// Specifies that the LicenseView will contain all the Full Edition licenses that exist in the farm.
        /// </summary>
        FullEdition = 2,
        /// <summary>
        /// Specifies that the LicenseView will contain all the licenses that are Activated.
        /// </summary>
        Activated = 3,
        /// <summary>
        /// Specifies that the LicenseView will contain all the licenses that are Not Activated.
        /// </summary>
        NotActivated = 4,
        /// <summary>
        /// Specifies that the LicenseView will contain all the licenses that are expired.
        /// </summary>
        Expired = 5,
        /// <summary>
        /// Specifies that the LicenseView will contain all the licenses that are successfully installed to the farm.
        /// </summary>
        Installed = 6,
        /// <summary>
        /// Specifies that the LicenseView will contain all the licenses that are not installed to the farm.
        /// </summary>
        NotInstalled = 7

    }
}

namespace SyviTra.Common
{
    /// <summary>
    /// Specifies values defining the LicenseStatus.
    /// </summary>
    public enum LicenseStatus
    {
        /// <summary>
        /// Specifies that the license does not have a status.
        /// </summary>
        None = 0,
        /// <summary>
        /// Specifies that the license is not activated.
        /// </summary>
        NotActivated = 1,
        /// <summary>
        /// Specifies that the license is activated.
        /// </summary>
        Activated = 2,
        /// <summary>
        /// Specifies that the license has expired.
        /// </summary>
        Expired = 3,
        /// <summary>
        /// Specifies that the license activation has failed (e.g. invalid internet access).
        /// </summary>
        OnlineActivationFailed = 4,
        /// <summary>
        /// Specifies that the farm configuration has changed since the activation of the license.
        /// </summary>
        FarmConfigurationChanged = 5,
        /// <summary>
        /// Specifies that the license could not be found.
        /// </summary>
        NotFound = 6
    }
    
    /// <summary>
    /// Specifies values defining the LicenseKeyType
    /// </summary>
    public enum LicenseKeyType
    {
        /// <summary>
        /// Specifies that it un-identified.
        /// </summary>
        None = 0,
        /// <summary>
        /// Specifies that the key is a Product License Key.
        /// </summary>
        Product = 1,
        /// <summary>
        /// Specifies that the key is an Activation License key.
        /// </summary>
        Activation = 2,
        /// <summary>
        /// Specifies that the key is an Hybrid License key. This key contains the
        /// the Product and Activation keys together.
        /// </summary>
        Hybrid = 3,
        /// <summary>
        /// Specifies that the key is a unique Activation Number.
        /// </summary>
        UniqueActivationNumber = 4,
    }
    
    /// <summary>
    /// Specifies values defining the result of an add or update license operation.
    /// </summary>
    public enum LicenseOperation
    {
        /// <summary>
        /// Specifies that a add license operation was successful.
        /// </summary>
        Add,
        /// <summary>
        /// Specifies that a update license operation was successful.
        /// </summary>
        Update,
        /// <summary>
        /// Specifies that the operation was unsuccessful.
        /// </summary>
        Fail        
    }
    
    /// <summary>
    /// Specifies values defining the unit of time when creating a new license.
    /// </summary>
    public enum PeriodUnit
    {
        /// <summary>
        /// Specifies that the period is based on days.
        /// </summary>
        Days = 1,
        /// <summary>
        /// Specifies that the period is based on months.
        /// </summary>
        Months,
        /// <summary>
        /// Specifies that the period is based on years.
        /// </summary>
        Years
    }
}

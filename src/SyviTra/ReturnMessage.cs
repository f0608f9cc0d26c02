using SyviTra.Common;

namespace SyviTra
{
    /// <summary>
    /// The result of an operation on a license.
    /// </summary>
    public class ReturnMessage
    {
        #region Properties
        /// <summary>
        /// Gets or sets the result of the operation.
        /// </summary>
        public LicenseOperation Result { get; set; }

        /// <summary>
        /// Gets or sets the message describing the result.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the id of the license the operation affected.
        /// </summary>
        public int AffectedId { get; set; }
        #endregion
    }
}

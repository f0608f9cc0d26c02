using System.Text;
using SyviTra.Common;

namespace SyviTra
{
    /// <summary>
    /// Base class of the key file decoders: holds the encrypted key text of a key file and decodes it into a License.
    /// </summary>
    internal abstract class KeyFileDecoder
    {
        #region Member Variables
        private byte[] _content;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the encrypted key text.
        /// </summary>
        internal byte[] Content
        {
            get { return this._content; }
        }

        /// <summary>
        /// Gets or sets the delimiter of the key elements.
        /// </summary>
        internal string Delimiter { get; set; }

        /// <summary>
        /// Gets or sets the text that stands for the delimiter inside an element.
        /// </summary>
        internal string EscapeToDelimiter { get; set; }

        /// <summary>
        /// Gets or sets the type of key the file holds.
        /// </summary>
        internal LicenseKeyType KeyFileType { get; set; }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Initializes an instance of KeyFileDecoder.
        /// </summary>
        /// <param name="content">The encrypted key text.</param>
        protected KeyFileDecoder(byte[] content)
        {
            this._content = content;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Decrypts the key text.
        /// </summary>
        /// <returns>The decrypted key elements.</returns>
        protected string DecryptContent()
        {
            return Cryptography.Decrypt(Encoding.UTF8.GetString(this._content));
        }

        /// <summary>
        /// Decodes the key into a License.
        /// </summary>
        /// <returns>The license the key describes.</returns>
        internal abstract License Decode();
        #endregion
    }
}

using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using SyviTra.Common;

namespace SyviTra
{
    /// <summary>
    /// Creates the decoder for a key file. A key file starts with its key type (one digit, a LicenseKeyType value), followed by the encrypted key text.
    /// </summary>
    internal static class KeyFileDecoderFactory
    {
        #region Methods
        /// <summary>
        /// Creates the decoder for the key type that the file names.
        /// </summary>
        /// <param name="content">The content of the key file.</param>
        /// <returns>The decoder, or null for an empty file.</returns>
        /// <exception cref="InvalidDataException">Thrown if the file does not name a known key type.</exception>
        internal static KeyFileDecoder CreateFileDecoder(byte[] content)
        {
            if (content.Length == 0)
            {
                return null;
            }

            LicenseKeyType keyType = Converter.ConvertIntStringToLicenseKeyFileType(Encoding.ASCII.GetString(General.ExtractBytes(content, 0, 1)));
            byte[] keyContent = General.ExtractBytes(content, 1, content.Length - 1);
            KeyFileDecoder decoder;
            switch (keyType)
            {
                case LicenseKeyType.Product:
                    decoder = new DefaultPlkFileDecoder(keyContent);
                    break;
                case LicenseKeyType.Activation:
                    decoder = new DefaultOlkFileDecoder(keyContent);
                    break;
                case LicenseKeyType.Hybrid:
                    decoder = new DefaultHlkFileDecoder(keyContent);
                    break;
                default:
                    throw new InvalidDataException((string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_InvalidFile", CultureInfo.CurrentCulture));
            }

            decoder.KeyFileType = keyType;
            return decoder;
        }
        #endregion
    }
}

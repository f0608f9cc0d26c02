using System;
using System.Security.Permissions;
using System.Globalization;
using System.Text;
using BraleTo.SharePoint.Diagnostics;
using System.Configuration;

namespace SyviTra.Common
{
    /// <summary>
    /// Static class for holding the methods common (General) to all other layers/components in the project
    /// </summary>
   public static class General
    {
        /// <summary>
        /// Reads the registry
        /// </summary>
        /// <param name="KeyName">registry key to read value for</param>
        /// <returns></returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        internal static string ReadRegistry(string KeyName)
        {      // If the key does not exist, the following code should handle it gracefully

            // Only the LocalMachine hive is read, under the fixed Central Administration subkey.
            // KeyName picks just the value name inside that subkey.
            Microsoft.Win32.RegistryKey MyReg = Microsoft.Win32.Registry.LocalMachine;
            // OpenSubKey returns null when the subkey is absent, so a missing key gives a null
            // result instead of an exception.
            Microsoft.Win32.RegistryKey key = MyReg.OpenSubKey(Constants.CentralAdminRegistryKey);
            if (key != null)
            {
                try
                {
                    // Invariant upper-casing keeps the value name independent of the thread
                    // culture. A missing value gives null, and a non-string value makes the cast
                    // throw, which is handled below.
                    return (string)key.GetValue(KeyName.ToUpper(CultureInfo.InvariantCulture));
                }
                catch (Exception ex)
                {
                    // The trace provider is registered only around this one write. The failure is
                    // logged and turned into a null result, never rethrown.
                    TraceProvider.RegisterTraceProvider();
                    TraceProvider.WriteTrace(ex, typeof(General));
                    TraceProvider.UnregisterTraceProvider();

                    return null;
                }
                finally
                {
                    // Runs on both return paths, so the key is always closed once it was opened.
                    key.Close();
                }
            }
            return null;
        }
        
        /// <summary>
        /// Extracts the substring of bytes array from the start index its length
        /// </summary>
        /// <param name="source">The byte array that has to be sliced</param>
        /// <param name="startIndex">The start index of the slicing</param>
        /// <param name="length">The length of the sliced element</param>
        /// <returns>The sliced bytes array</returns>
        internal static byte[] ExtractBytes(byte[] source, int startIndex, int length)
        {
            // Length 0 gives an empty array. startIndex + length must not pass source.Length,
            // otherwise the loop throws partway through. Example: start 4, length 3 copies
            // source[4], source[5] and source[6] into result[0..2].
            byte[] result = new byte[length];

            for (int i = startIndex; i < startIndex + length; i++)
            {
                result[i - startIndex] = source[i];
            }

            return result;
        }

        /// <summary>
        /// Copies the bytes from the first array to the second array
        /// </summary>
        /// <param name="source">The byte array which has to be copied</param>
        /// <param name="destination">The array to where the bytes has to be copied</param>
        /// <param name="sourceStartIndex">The start index from which the source array bytes has to be copied from</param>
        /// <param name="copyLength">The length of the copy in bytes</param>
        /// <param name="destinationStartIndex">The start index from which the source bytes must be copied in destination array</param>
        internal static void CopyBytes(byte[] source, byte[] destination, int sourceStartIndex, int copyLength, int destinationStartIndex)
        {
            // There are no bounds checks, so both ranges must fit their arrays. Example:
            // sourceStartIndex 2, copyLength 3 and destinationStartIndex 5 write destination[5..7]
            // from source[2..4]. The copy runs front to back, which matters if source and
            // destination are the same array.
            int sourceIndex = sourceStartIndex;
            int destinationIndex = destinationStartIndex;
            while (sourceIndex < sourceStartIndex + copyLength)
            {
                destination[destinationIndex] = source[sourceIndex++];
                destinationIndex++;
            }
        }

        /// <summary>
        /// Gets Web Service Properties 
        /// </summary>
        /// <returns>String URL of the Webservice</returns>
        internal static string GetWebServiceProperties()
        {
            // Returns null when the config of the hosting process has no entry under this key.
            return ConfigurationManager.AppSettings[Constants.WebServiceUrlConfigEntryName];
        }

        /// <summary>
        /// Helper method to get the Bytes from the XmlWriter; which is used to pass content System.Xml to WebService
        /// </summary>
        /// <param name="content">The content to the output in the form of Bytes</param>
        /// <returns>bytes of content</returns>
        public static byte[] GetBytes(string content)
        {
            // ASCIIEncoding replaces characters above 0x7F with '?'. The mask below keeps every
            // output byte in 0–127. A null content throws from GetBytes.
            ASCIIEncoding encoding = new ASCIIEncoding();
            Byte[] encodedBytes = encoding.GetBytes(content);
            Byte[] decodedBytes = new Byte[encodedBytes.Length];

            for (int i = 0; i < encodedBytes.Length; i++)
                decodedBytes[i] = (Byte)(encodedBytes[i] & 127);

            return decodedBytes;
        }

    }
}

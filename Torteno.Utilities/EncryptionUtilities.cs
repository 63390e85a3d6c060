using System.IO;
using System.Security.Cryptography;

namespace Torteno.Utilities
{
    /// <summary>
    /// Encryption utility methods
    /// </summary>
    public class EncryptionUtilities
    {
        #region Properties

        /// <summary>
        /// The MD5 cryptographic service provider.
        /// </summary>
        protected static MD5 md5 = MD5.Create();

        #endregion

        #region Methods

        /// <summary>
        /// Compute the MD5 checksum of the inputted data.
        /// </summary>
        /// <param name="data">The byte array to compute the MD5 checksum for.</param>
        /// <returns>A byte array with the MD5 checksum of the passed-in value.</returns>
        public static byte[] ComputeMD5CheckSum(byte[] data)
        {
            // One MD5 instance is shared by every caller through a static field, so callers take
            // turns on it. The result is always 16 bytes, and a zero-length array still yields a hash.
            lock (md5)
                return md5.ComputeHash(data);
        }

        /// <summary>
        /// Compute the MD5 checksum of the inputted data.
        /// </summary>
        /// <param name="data">The stream to compute the MD5 checksum for.</param>
        /// <returns>A byte array with the MD5 checksum of the passed-in value.</returns>
        public static byte[] ComputeMD5CheckSum(Stream data)
        {
            // This takes turns on the same shared instance as the byte-array overload. The stream
            // is read from its current position to its end, and it is not reset or closed here.
            lock (md5)
                return md5.ComputeHash(data);
        }

        #endregion Methods
    }
}

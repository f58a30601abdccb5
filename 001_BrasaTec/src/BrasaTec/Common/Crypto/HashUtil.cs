/*
 * Computes SHA-1, SHA-256 or SHA-512 digests of a file's contents or of a byte array and returns
 * them as lowercase hexadecimal text. Each public method creates and disposes its own algorithm
 * instance and hands it to one of two private helpers. The helpers differ only in the stream they
 * read: either a file opened read-only or a memory stream over the array. Any exception inside a
 * helper, such as a missing file or a null array, yields an empty string instead of propagating.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace BrasaTec.Common.Crypto
{
    public static class HashUtil
    {
        private static string GetFileChecksum( HashAlgorithm hashAlgorithm , string filePath )
        {
            try
            {
                // FileShare.ReadWrite lets the open succeed even while another process has the
                // file open for writing; the digest then covers whatever bytes are read at that
                // moment.
                using ( var stream = new FileStream( filePath , FileMode.Open , FileAccess.Read , FileShare.ReadWrite ) )
                {
                    hashAlgorithm.ComputeHash( stream );
                    // ComputeHash also stores the digest in Hash. BitConverter renders it as
                    // dash-separated pairs such as "AB-0F", so removing dashes and lowercasing
                    // gives "ab0f"; a SHA-256 digest becomes 64 characters.
                    return BitConverter.ToString( hashAlgorithm.Hash ).Replace( "-" , String.Empty ).ToLowerInvariant();
                }
            }
            catch
            {
            }
            return "";
        }

        private static string GetChecksum( HashAlgorithm hashAlgorithm , byte[] data )
        {
            try
            {
                using ( var stream = new MemoryStream( data ) )
                {
                    hashAlgorithm.ComputeHash( stream );
                    return BitConverter.ToString( hashAlgorithm.Hash ).Replace( "-" , String.Empty ).ToLowerInvariant();
                }
            }
            catch
            {
            }
            return "";
        }

        public static string DoSHA1( string filePath )
        {
            // A fresh instance per call means no algorithm object, and so no Hash value, is shared
            // between calls or threads.
            using ( SHA1 sha1 = SHA1.Create() )
            {
                return GetFileChecksum( sha1 , filePath );
            }
        }

        public static string DoSHA256( string filePath )
        {
            using ( SHA256 sha256 = SHA256.Create() )
            {
                return GetFileChecksum( sha256 , filePath );
            }
        }

        public static string DoSHA512( string filePath )
        {
            using ( SHA512 sha512 = SHA512.Create() )
            {
                return GetFileChecksum( sha512 , filePath );
            }
        }

        public static string DoSHA1( byte[] data )
        {
            using ( SHA1 sha1 = SHA1.Create() )
            {
                return GetChecksum( sha1 , data );
            }
        }

        public static string DoSHA256( byte[] data )
        {
            using ( SHA256 sha256 = SHA256.Create() )
            {
                return GetChecksum( sha256 , data );
            }
        }

        public static string DoSHA512( byte[] data )
        {
            using ( SHA512 sha512 = SHA512.Create() )
            {
                return GetChecksum( sha512 , data );
            }
        }
    }
}

/*
 * Computes the MD5 digest of a byte array as 32 lowercase hexadecimal characters.
 */
using System;
using System.Security.Cryptography;

namespace Zenvanor.Web.Upload.Lib.Utils
{
    public static class MD5Core
    {
        /// <summary>
        /// 字节的MD5值，32位十六进制字符串
        /// </summary>
        public static string GetHashString(byte[] input)
        {
            return Convert.ToHexStringLower(MD5.HashData(input));
        }
    }
}

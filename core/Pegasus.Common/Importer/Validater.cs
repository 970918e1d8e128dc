using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace NanoDropOne.Client.Core.Domain.Importer
{
    public static class Validater
    {
        private const string ChecksumPrefix = "-- checksum: ";

        /// <summary>A .ned file's first line is the SHA-256 hex of the UTF-8 text after it.</summary>
        public static bool ValidateDataHash(string path)
        {
            var text = File.ReadAllText(path);
            var lineEnd = text.IndexOf('\n');
            return lineEnd >= 0 && IsHashOf(text.Substring(0, lineEnd).Trim(), text.Substring(lineEnd + 1));
        }

        /// <summary>A .sql file's last line is "-- checksum: " and the SHA-256 hex of the UTF-8 text before that line.</summary>
        public static bool IsSQLChecksumValid(string path)
        {
            var text = File.ReadAllText(path).TrimEnd();
            var lineStart = text.LastIndexOf('\n') + 1;
            var lastLine = text.Substring(lineStart).Trim();
            return lastLine.StartsWith(ChecksumPrefix) && IsHashOf(lastLine.Substring(ChecksumPrefix.Length), text.Substring(0, lineStart));
        }

        private static bool IsHashOf(string hash, string text)
        {
            return string.Equals(hash, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))), StringComparison.OrdinalIgnoreCase);
        }
    }
}

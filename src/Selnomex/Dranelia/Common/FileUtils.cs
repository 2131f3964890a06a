using System.IO;
using System.Text.RegularExpressions;

namespace Selnomex.Dranelia.Common
{
    public static class FileUtils
    {
        /// <summary>
        /// Replaces each character that a Windows file name may not hold with '_', on every
        /// platform alike.
        /// </summary>
        public static string SanitizeFileName(string name)
        {
            return name == null ? null : Regex.Replace(name, "[\\x00-\\x1f<>:\"/\\\\|?*]", "_");
        }

        public static byte[] FileToByteArray(string fileName)
        {
            return File.ReadAllBytes(fileName);
        }

        public static void ByteArrayToFile(byte[] data, string fileName)
        {
            File.WriteAllBytes(fileName, data);
        }
    }
}

using System;
using System.IO;

namespace Selnomex.Dranelia.Common
{
    public static class Utils
    {
        /// <summary>
        /// A new unique path in folder (the system temp folder when folder is null); nothing is
        /// created there.
        /// </summary>
        public static string GetTempFilename(string folder, string prefix, string extension)
        {
            return Path.Combine(folder ?? Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N") + "." + extension);
        }

        public static void DeleteFileSilent(string fileName)
        {
            try
            {
                if (fileName != null) File.Delete(fileName);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes the folder with its content.
        /// </summary>
        public static void DeleteDirectorySilent(string folder)
        {
            try
            {
                if (folder != null && Directory.Exists(folder)) Directory.Delete(folder, true);
            }
            catch (Exception)
            {
            }
        }
    }
}

/*
 * Extracts every entry of a zip archive under a target folder, creating folders as needed. On
 * systems that use a forward-slash separator, it also restores each file's permission bits with
 * chmod.
 */
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace EltaRia.Core
{
    public static class ZIPUtils
    {
        [DllImport("libc", SetLastError = true)]
        private static extern int chmod(string path, int mode);

        /// <summary>
        /// 解压到目标目录，失败时抛出异常
        /// </summary>
        /// <param name="password">未使用，压缩包不加密</param>
        /// <param name="overwrite">覆盖已有文件</param>
        public static void UnZIPFile(string zipFile, string targetDir, string password, bool overwrite)
        {
            using (var archive = ZipFile.OpenRead(zipFile))
            {
                foreach (var entry in archive.Entries)
                {
                    // Backslash separators from Windows-made archives become slashes, so entries
                    // land in subfolders.
                    var path = Path.Combine(targetDir, entry.FullName.Replace('\\', '/'));
                    // An entry with an empty Name is a directory entry, such as a/b/.
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(path);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    // With overwrite false, an existing file makes ExtractToFile throw
                    // IOException.
                    entry.ExtractToFile(path, overwrite);
                    // a zip made on Unix keeps the file's permissions (an executable stays executable)
                    int mode = (entry.ExternalAttributes >> 16) & 0x1FF;
                    // The upper 16 bits hold the Unix mode, and 0x1FF keeps its nine permission
                    // bits, so octal 100755 gives 755 (rwxr-xr-x). Archives without Unix
                    // attributes give 0 and are skipped.
                    if (mode != 0 && Path.DirectorySeparatorChar == '/')
                    {
                        chmod(path, mode);
                    }
                }
            }
        }
    }
}

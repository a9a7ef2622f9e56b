using System.IO;
using System.IO.Compression;

namespace EltaRia.Core
{
    public static class ZIPUtils
    {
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
                    var path = Path.Combine(targetDir, entry.FullName.Replace('\\', '/'));
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(path);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    entry.ExtractToFile(path, overwrite);
                }
            }
        }
    }
}

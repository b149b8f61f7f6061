/*
 * Folder helpers for installing a package: extract a zip over a folder, copy a folder tree with
 * overwrite, and empty a folder while keeping it.
 */
using System.IO;
using System.IO.Compression;

namespace GarviDor
{
    /// <summary>
    /// 解压、复制、清空文件夹
    /// </summary>
    public class ZipHelper
    {
        /// <summary>
        /// 解压 zip 到目标文件夹，已有文件被覆盖
        /// </summary>
        /// <param name="zipFile">zip 文件</param>
        /// <param name="targetDirectory">目标文件夹</param>
        public static void UnZip(string zipFile, string targetDirectory)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zipFile))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string file = Path.Combine(targetDirectory, entry.FullName);
                    // Each entry's parent folder is created first; CreateDirectory does nothing
                    // when the folder already exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    // An entry with an empty Name is a folder entry (its FullName ends in '/'),
                    // and it needs only the folder made above.
                    if (entry.Name != "")
                    {
                        entry.ExtractToFile(file, true);
                    }
                }
            }
        }

        /// <summary>
        /// 复制文件夹（含子文件夹）到目标文件夹，同名文件被覆盖
        /// </summary>
        /// <param name="sourcePath">源文件夹</param>
        /// <param name="destPath">目标文件夹</param>
        public static void CopyDirectory(string sourcePath, string destPath)
        {
            // Creating destPath first lets the copy go into folders that do not exist yet; each
            // subfolder is copied by calling this method again with its matching target path.
            Directory.CreateDirectory(destPath);
            foreach (string file in Directory.GetFiles(sourcePath))
            {
                File.Copy(file, Path.Combine(destPath, Path.GetFileName(file)), true);
            }
            foreach (string dir in Directory.GetDirectories(sourcePath))
            {
                CopyDirectory(dir, Path.Combine(destPath, Path.GetFileName(dir)));
            }
        }

        /// <summary>
        /// 清空文件夹：删除其中的文件和子文件夹，文件夹本身保留
        /// </summary>
        /// <param name="dir">文件夹</param>
        public static void DeleteFolder(string dir)
        {
            foreach (string file in Directory.GetFiles(dir))
            {
                File.Delete(file);
            }
            foreach (string sub in Directory.GetDirectories(dir))
            {
                // Each subfolder is deleted recursively with all its contents, while dir itself
                // stays.
                Directory.Delete(sub, true);
            }
        }
    }
}

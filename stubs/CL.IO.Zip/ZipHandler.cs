// Stand-in for the CL.IO.Zip packer: zips a directory with System.IO.Compression, reporting progress per file.
using System;
using System.IO;
using System.IO.Compression;

namespace CL.IO.Zip
{
    public class ZipHandler
    {
        private static readonly ZipHandler Instance = new ZipHandler();

        public static ZipHandler GetInstance() => Instance;

        /// <summary>Packs every file under dirPath (paths relative to it) into zipFile, replacing an existing one; progress is 0-100.</summary>
        public void PackDirectory(string dirPath, string zipFile, Action<double> progress)
        {
            string[] files = Directory.GetFiles(dirPath, "*", SearchOption.AllDirectories);
            string root = Path.GetFullPath(dirPath).TrimEnd('\\', '/');
            File.Delete(zipFile);
            using (ZipArchive archive = ZipFile.Open(zipFile, ZipArchiveMode.Create))
            {
                for (int i = 0; i < files.Length; i++)
                {
                    string entryName = Path.GetFullPath(files[i]).Substring(root.Length + 1).Replace('\\', '/');
                    archive.CreateEntryFromFile(files[i], entryName);
                    progress?.Invoke((i + 1) * 100.0 / files.Length);
                }
            }
        }
    }
}

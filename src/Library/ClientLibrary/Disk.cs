using System.IO;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Library.ClientLibrary
{
    /// <summary>
    /// The client's own folders for fetched files.
    /// </summary>
    public static class Disk
    {
        /// <summary>
        /// Makes the folder when it is missing and returns it.
        /// </summary>
        public static string GetTempFolder(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Moves a fetched file into the temp folder of its item type, replacing a file of the same name.
        /// </summary>
        public static string MovePath(ItemType itemType, string path)
        {
            string folder = GetTempFolder(Path.Combine(Client.Global.Global.TempPath, itemType.ToString()));
            string target = Path.Combine(folder, Path.GetFileName(path));
            if (File.Exists(target))
                File.Delete(target);
            File.Move(path, target);
            return target;
        }
    }
}

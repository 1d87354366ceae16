/*
 * Resolves one folder per purpose under a single app data root. Each folder is created on every
 * request, so callers can write into it without checking first. The root is the ELLAVIO_DATA
 * environment variable when it is set and non-empty. Otherwise it is an ellavio folder under the
 * local application data folder.
 */
using System;
using System.IO;
using Xamarin.Forms;

namespace ellavio.DS.DSHelper
{
    /// <summary>
    /// 文件目录(应用数据目录由环境变量 ELLAVIO_DATA 指定)
    /// </summary>
    public static class FileHelper
    {
        static string Dir(string name)
        {
            string root = Environment.GetEnvironmentVariable("ELLAVIO_DATA");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ellavio");
            string dir = Path.Combine(root, name);
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string GetCacheDirectory()
        {
            return Dir("cache");
        }

        public static string GetAudioDirectory()
        {
            // Only this directory ends with a separator, so callers can append a file name by
            // plain string concatenation.
            return Dir("audio") + Path.DirectorySeparatorChar;
        }

        public static string GetLocalDBPath(string file)
        {
            return Path.Combine(Dir("db"), file);
        }

        /// <summary>
        /// 保存图片到相册
        /// </summary>
        public static bool SaveToAlbum(string path)
        {
            // A missing source returns false before anything is copied or sent to the device.
            if (!File.Exists(path)) return false;
            // The overwrite flag is true, so an earlier album file with the same name is replaced.
            File.Copy(path, Path.Combine(Dir("album"), Path.GetFileName(path)), true);
            DeviceHook.Tell("album", "保存到相册", path);
            return true;
        }
    }
}

/*
 * Holds the app version name and numeric version code as mutable static strings.
 */
namespace ellavio.Model
{
    /// <summary>
    /// 应用版本配置
    /// </summary>
    public static class Config
    {
        public static string VersionName = "2.1.0";
        public static string VersionCode = "210";
    }
}

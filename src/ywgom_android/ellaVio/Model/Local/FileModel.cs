/*
 * Records a filePath string with a boolean state and a mess string.
 */
namespace ellavio.Model.local
{
    /// <summary>
    /// 文件上传
    /// </summary>
    public class FileModel
    {
        public string filePath { get; set; }

        public bool state { get; set; }

        public string mess { get; set; }
    }
}

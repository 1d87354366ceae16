/*
 * Data for an upgrade prompt: title, text, target version and download URL, plus flags for hot
 * update and for whether the prompt can be cancelled.
 */
namespace ellavio.Model
{
    /// <summary>
    /// 版本升级信息
    /// </summary>
    public class UpgradeInfo
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public string Version { get; set; }
        public string Url { get; set; }
        public bool IsHotUpdate { get; set; }
        public bool IsCancel { get; set; }
        public int Action { get; set; }
    }
}

using ellavio.Model.View;

namespace ellavio.Model.News
{
    /// <summary>
    /// 阅读数返回
    /// </summary>
    public class ReadCount
    {
        /// <summary>
        /// 状态 1成功
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 最新阅读数（randomread）
        /// </summary>
        public NewsListItem data { get; set; }
    }
}

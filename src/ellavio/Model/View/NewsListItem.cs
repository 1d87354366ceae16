namespace ellavio.Model.View
{
    /// <summary>
    /// 新闻列表项
    /// </summary>
    public class NewsListItem
    {
        /// <summary>
        /// 文章ID
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string title { get; set; } = string.Empty;

        /// <summary>
        /// 图片
        /// </summary>
        public string img { get; set; } = string.Empty;

        /// <summary>
        /// 来源
        /// </summary>
        public string source { get; set; } = string.Empty;

        /// <summary>
        /// 发布时间（Unix秒）
        /// </summary>
        public int retime { get; set; }

        /// <summary>
        /// 更新时间（Unix秒）
        /// </summary>
        public int uptime { get; set; }

        /// <summary>
        /// 点赞数
        /// </summary>
        public int likecount { get; set; }

        /// <summary>
        /// 类型 2图集 3语音 其他文章
        /// </summary>
        public int isimg { get; set; }

        /// <summary>
        /// 展示类型 2视频(大图) 3语音
        /// </summary>
        public int showtype { get; set; }

        /// <summary>
        /// 播放/阅读数
        /// </summary>
        public int randomread { get; set; }

        /// <summary>
        /// 列表模板（客户端使用）
        /// </summary>
        public string template { get; set; } = string.Empty;

        /// <summary>
        /// 状态（客户端使用，1热词）
        /// </summary>
        public int state { get; set; }
    }
}

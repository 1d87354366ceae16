namespace ellavio.Model.View
{
    /// <summary>
    /// 文章详情
    /// </summary>
    public class Article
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
        /// 来源
        /// </summary>
        public string source { get; set; } = string.Empty;

        /// <summary>
        /// 责任编辑
        /// </summary>
        public string author { get; set; } = string.Empty;

        /// <summary>
        /// 内容（图集为JSON，语音为音频地址）
        /// </summary>
        public string content { get; set; } = string.Empty;

        /// <summary>
        /// 分享摘要
        /// </summary>
        public string scontent { get; set; } = string.Empty;

        /// <summary>
        /// 图片（语音：封面,背景）
        /// </summary>
        public string img { get; set; } = string.Empty;

        /// <summary>
        /// 分享地址
        /// </summary>
        public string share { get; set; } = string.Empty;

        /// <summary>
        /// 发布时间（Unix秒）
        /// </summary>
        public int retime { get; set; }

        /// <summary>
        /// 更新时间（Unix秒）
        /// </summary>
        public int uptime { get; set; }

        /// <summary>
        /// 阅读数
        /// </summary>
        public int readcount { get; set; }

        /// <summary>
        /// 点赞数
        /// </summary>
        public int likecount { get; set; }

        /// <summary>
        /// 收藏ID 0未收藏
        /// </summary>
        public int collectid { get; set; }
    }
}

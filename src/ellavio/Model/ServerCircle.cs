namespace ellavio.Model
{
    /// <summary>
    /// 圈子信息
    /// </summary>
    public class ServerCircle
    {
        /// <summary>
        /// 圈子ID
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 圈子名
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 圈子图片（选择页中为操作图标）
        /// </summary>
        public string img { get; set; }

        /// <summary>
        /// 圈子名拼音（选择页中为操作状态 add/close/select_check）
        /// </summary>
        public string pinyin { get; set; }

        /// <summary>
        /// 圈子名首字母
        /// </summary>
        public string zimu { get; set; }
    }
}

namespace ellavio.Model.Chat
{
    /// <summary>
    /// 收藏对象
    /// </summary>
    public class Collect
    {
        /// <summary>
        /// 收藏信息ID
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        public int uid { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public string ctime { get; set; }

        /// <summary>
        /// 收藏文字
        /// </summary>
        public string content { get; set; }

        /// <summary>
        /// 收藏备注
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 收藏图片
        /// </summary>
        public string img { get; set; }

        /// <summary>
        /// 创建类型 type:1文字信息，0点赞 type=3图片 type=4头条原数据转发 type=5专属广告
        /// </summary>
        public int type { get; set; }

        /// <summary>
        /// linkid对应type为1,3,4,5的ID 
        /// </summary>
        public int linkid { get; set; }
    }
}

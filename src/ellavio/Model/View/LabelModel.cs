namespace ellavio.Model.View
{
    /// <summary>
    /// 频道编辑标签
    /// </summary>
    public class LabelModel
    {
        /// <summary>
        /// 频道ID
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 频道名
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 位置
        /// </summary>
        public int index { get; set; }

        /// <summary>
        /// 0我的频道 1推荐频道
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 横坐标
        /// </summary>
        public double x { get; set; }

        /// <summary>
        /// 纵坐标
        /// </summary>
        public double y { get; set; }
    }
}

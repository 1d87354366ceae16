namespace ellavio.Model.Tool
{
    /// <summary>
    /// 建材计算记录
    /// </summary>
    public class CalculateData
    {
        /// <summary>
        /// 序号
        /// </summary>
        public int no { get; set; }

        /// <summary>
        /// 钢厂
        /// </summary>
        public string steelv { get; set; }

        /// <summary>
        /// 品名
        /// </summary>
        public string trade { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string standard { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public int num { get; set; }

        /// <summary>
        /// 重量
        /// </summary>
        public double weight { get; set; }

        /// <summary>
        /// 钢厂ID_品名ID_规格ID
        /// </summary>
        public string tag { get; set; }
    }
}

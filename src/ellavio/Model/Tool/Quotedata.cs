namespace ellavio.Model.Tool
{
    /// <summary>
    /// 报价记录
    /// </summary>
    public class Quotedata
    {
        /// <summary>
        /// 序号 -1为生成按钮
        /// </summary>
        public int no { get; set; }

        /// <summary>
        /// 钢厂
        /// </summary>
        public string steelv { get; set; }

        /// <summary>
        /// 钢厂ID
        /// </summary>
        public int stid { get; set; }

        /// <summary>
        /// 品名
        /// </summary>
        public string trade { get; set; }

        /// <summary>
        /// 品名ID
        /// </summary>
        public int tid { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string standard { get; set; }

        /// <summary>
        /// 价格
        /// </summary>
        public string price { get; set; }

        /// <summary>
        /// 库房
        /// </summary>
        public string storehouse { get; set; }

        /// <summary>
        /// 库房ID
        /// </summary>
        public int sid { get; set; }
    }
}

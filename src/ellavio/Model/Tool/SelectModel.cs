namespace ellavio.Model.Tool
{
    /// <summary>
    /// 工具选择页参数
    /// </summary>
    public class SelectModel
    {
        /// <summary>
        /// 选择类型（钢厂/品名/规格/库房）
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// 材质书类型
        /// </summary>
        public int type { get; set; }

        /// <summary>
        /// 已选ID
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 已选钢厂
        /// </summary>
        public Steel steel { get; set; }

        /// <summary>
        /// 已选品名
        /// </summary>
        public Trade trade { get; set; }

        /// <summary>
        /// 已选规格
        /// </summary>
        public Standard standard { get; set; }
    }
}

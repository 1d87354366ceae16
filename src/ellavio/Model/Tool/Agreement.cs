namespace ellavio.Model.Tool
{
    /// <summary>
    /// 合同模板
    /// </summary>
    public class Agreement
    {
        /// <summary>
        /// 模板ID
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 模板名
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 状态 1可用 其他审核中
        /// </summary>
        public int state { get; set; }

        /// <summary>
        /// 填写项（JSON）
        /// </summary>
        public string settings { get; set; }
    }
}

namespace ellavio.Model.Tool
{
    /// <summary>
    /// 板材/型材/管材计算参数
    /// </summary>
    public class TradeTid
    {
        /// <summary>
        /// 1 重量为固定值（JSON）
        /// </summary>
        public int isval { get; set; }

        /// <summary>
        /// 类型 2型材 3板材 4管材
        /// </summary>
        public int typeid { get; set; }

        /// <summary>
        /// 显示项
        /// </summary>
        public string showvals { get; set; }

        /// <summary>
        /// 计算项
        /// </summary>
        public string calcvals { get; set; }

        /// <summary>
        /// 重量公式
        /// </summary>
        public string weight { get; set; }

        /// <summary>
        /// 用户输入项（JSON）
        /// </summary>
        public string uinputs { get; set; }

        /// <summary>
        /// 总重公式
        /// </summary>
        public string sumweight { get; set; }

        /// <summary>
        /// 总数公式
        /// </summary>
        public string sumnum { get; set; }
    }
}

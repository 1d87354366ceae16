namespace ellavio.Model.Tool
{
    /// <summary>
    /// 省/市
    /// </summary>
    public class Citys
    {
        /// <summary>
        /// 省/市ID
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 省/市名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 是否选中 "true"/"false"
        /// </summary>
        public string visible { get; set; }
    }
}

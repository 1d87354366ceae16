namespace ellavio.Model.Tool
{
    /// <summary>
    /// 选择的城市
    /// </summary>
    public class SelectCitysModel
    {
        /// <summary>
        /// 省ID
        /// </summary>
        public int sid { get; set; }

        /// <summary>
        /// 市ID
        /// </summary>
        public int cid { get; set; }

        /// <summary>
        /// 省名
        /// </summary>
        public string sname { get; set; }

        /// <summary>
        /// 市名
        /// </summary>
        public string cname { get; set; }

        /// <summary>
        /// 纬度
        /// </summary>
        public double latitude { get; set; }

        /// <summary>
        /// 经度
        /// </summary>
        public double longitude { get; set; }
    }
}

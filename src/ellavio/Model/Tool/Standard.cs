namespace ellavio.Model.Tool
{
    /// <summary>
    /// 规格
    /// </summary>
    public class Standard
    {
        /// <summary>
        /// 规格ID
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string content { get; set; }

        /// <summary>
        /// 是否选中 "true"/"false"
        /// </summary>
        public string visible { get; set; }
    }
}

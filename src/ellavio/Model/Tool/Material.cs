namespace ellavio.Model.Tool
{
    /// <summary>
    /// 材质书项
    /// </summary>
    public class Material
    {
        /// <summary>
        /// ID -1为生成按钮
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 值
        /// </summary>
        public string value { get; set; }
    }
}

namespace ellavio.Model.Tool
{
    /// <summary>
    /// 合同图片
    /// </summary>
    public class AgreementImageModel
    {
        /// <summary>
        /// 合同ID
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 图片地址
        /// </summary>
        public string picPath { get; set; }
    }
}

using Newtonsoft.Json.Linq;

namespace ellavio.Model.Tool
{
    /// <summary>
    /// 材质书报价返回
    /// </summary>
    public class MaterialOfferLoad
    {
        /// <summary>
        /// 状态 1成功
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string error { get; set; }

        /// <summary>
        /// 材质书表格数据
        /// </summary>
        public JObject data { get; set; }

        /// <summary>
        /// 多行数据行数
        /// </summary>
        public int arrayleng { get; set; }
    }
}

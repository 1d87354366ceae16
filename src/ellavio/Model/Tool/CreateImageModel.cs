namespace ellavio.Model.Tool
{
    /// <summary>
    /// 生成图片返回
    /// </summary>
    public class CreateImageModel
    {
        /// <summary>
        /// 状态 1成功
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 图片地址
        /// </summary>
        public string data { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string error { get; set; }
    }
}

namespace ellavio.Model.Chat
{
    /// <summary>
    /// 添加收藏
    /// </summary>
    public class AddCollect
    {
        /// <summary>
        /// 状态
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string error { get; set; }

        /// <summary>
        /// Integer payload of the add response, read together with status and error.
        /// </summary>
        public int data { get; set; }
    }
}

namespace ellavio.Model.Chat
{
   /// <summary>
    /// 删除收藏对象
   /// </summary>
    public class DelCollect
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
        /// Integer payload of the delete response, read together with status and error.
        /// </summary>
        public int data { get; set; }
    }
}

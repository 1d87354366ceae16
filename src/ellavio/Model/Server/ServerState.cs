namespace ellavio.Model.Server
{
    /// <summary>
    /// 服务器通用返回状态
    /// </summary>
    public class ServerState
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
        /// 返回数据
        /// </summary>
        public string data { get; set; }
    }
}

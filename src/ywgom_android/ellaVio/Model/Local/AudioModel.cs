namespace ellavio.Model.Local
{
    /// <summary>
    /// Ties a local audio file path to the message with ID mid.
    /// </summary>
    public class AudioModel
    {
        /// <summary>
        /// 本地路径
        /// </summary>
        public string path { get; set; }

        /// <summary>
        /// 消息ID
        /// </summary>
        public int mid { get; set; }
    }
}

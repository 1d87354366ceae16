namespace ellavio.DS
{
    /// <summary>
    /// 平台分享
    /// </summary>
    public interface IShare
    {
        void ShareLocalImage(string path);
    }
}

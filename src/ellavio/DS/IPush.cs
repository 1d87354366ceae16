namespace ellavio.DS
{
    /// <summary>
    /// 推送
    /// </summary>
    public interface IPush
    {
        string GetRegID();
    }
}

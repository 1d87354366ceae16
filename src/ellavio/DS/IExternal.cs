namespace ellavio.DS
{
    /// <summary>
    /// 平台外部功能(剪贴板)
    /// </summary>
    public interface IExternal
    {
        void copy(string text);
    }
}

namespace ellavio.DS
{
    /// <summary>
    /// 本地资源(网页样式等)的基础地址
    /// </summary>
    public interface IResourcesHelper
    {
        string Get();
    }
}

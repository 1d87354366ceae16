/*
 * Shared UI text constant holding the loading message.
 */
namespace ellavio.Model
{
    /// <summary>
    /// 页面提示文字
    /// </summary>
    public static class PageTextResource
    {
        public const string TipPageLoading = "正在加载...";
    }
}

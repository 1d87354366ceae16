/*
 * Page whose content is rebuilt as a WebView each time the binding context changes, loading that
 * context as a URL string.
 */
using Xamarin.Forms;

namespace ellavio.Pages.Dynamic
{
    /// <summary>
    /// 动态中的链接: 在WebView中打开(BindingContext 为网址)
    /// </summary>
    public class DynamicLinkPage : ContentPage
    {
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Content = new WebView { Source = (string)BindingContext };
        }
    }
}

using Xamarin.Forms;

namespace ellavio.Pages.Dynamic
{
    /// <summary>
    /// 动态中的链接: 在WebView中打开(BindingContext 为网址)
    /// </summary>
    public class DynamicLinkPage : ContentPage
    {
        WebView web = new WebView();

        public DynamicLinkPage()
        {
            Content = web;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var url = BindingContext as string;
            if (url != null)
            {
                Title = url;
                web.Source = url;
            }
        }
    }
}

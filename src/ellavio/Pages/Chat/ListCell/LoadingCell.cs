/*
 * List row showing a running activity indicator above a small grey loading caption, with 8 units
 * of vertical padding.
 */
using Xamarin.Forms;

namespace ellavio.Pages.Chat.ListCell
{
    /// <summary>
    /// 加载中的行
    /// </summary>
    public class LoadingCell : ViewCell
    {
        public LoadingCell()
        {
            View = new StackLayout { Padding = new Thickness(0, 8), Children = { new ActivityIndicator { IsRunning = true }, new Label { Text = "加载中..", FontSize = 14, TextColor = Color.FromHex("#999999"), HorizontalTextAlignment = TextAlignment.Center } } };
        }
    }
}

/*
 * Wires an entry to a clear button. The button container is shown while the entry has text and is
 * being edited, and hidden when the entry is empty or unfocused; tapping clears the text. Each
 * call attaches new handlers, so calling it twice on one entry runs every handler twice.
 */
using Xamarin.Forms;

namespace ellavio.Logic.Utility
{
    public class ControlUtility
    {
        public static void TextClear(Entry entry, StackLayout divclear, TapGestureRecognizer clear)
        {

            entry.TextChanged += (sender, e) =>
            {
                if (string.IsNullOrEmpty(((Entry)sender).Text))
                {
                    divclear.IsVisible = false;
                    return;
                }
                divclear.IsVisible = true;
            };

            entry.Focused += (sender, e) =>
            {
                if (string.IsNullOrEmpty(((Entry)sender).Text))
                {
                    divclear.IsVisible = false;
                    return;
                }
                divclear.IsVisible = true;
            };

            entry.Unfocused += (sender, e) =>
            {
                divclear.IsVisible = false;
            };

            //绑定清空按钮
            clear.Tapped += (sender, e) =>
            {
                // Setting the text to empty raises TextChanged, which hides the container.
                entry.Text = "";
            };
        }
    }
}

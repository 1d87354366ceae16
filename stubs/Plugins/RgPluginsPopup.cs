// Stand-in for Rg.Plugins.Popup: PopupPage (a ContentPage shown above the navigation stack, parented
// to the main page as Rg does, so its Navigation pushes there), PopupNavigation (a real popup stack that
// sends the popup's OnAppearing/OnDisappearing) and the INavigation extension methods the app calls
// (PushPopupAsync/PopPopupAsync...).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        // true: the popup closes when the person taps outside it.
        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static readonly List<PopupPage> stack = new List<PopupPage>();

        // From the first use on, the phone's back button goes to the top popup first.
        static PopupNavigation()
        {
            var before = Application.BeforeBackPressed;
            Application.BeforeBackPressed = () => SendBackPressed() || (before != null && before());
        }

        // The shown popups, the top one last.
        public static IReadOnlyList<PopupPage> PopupStack
        {
            get { lock (stack) return stack.ToArray(); }
        }

        public static Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null) return Task.FromException(new ArgumentNullException(nameof(page)));
            lock (stack)
            {
                if (stack.Contains(page))
                    return Task.FromException(new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again"));
                stack.Add(page);
            }
            page.Parent = (Element)Application.Current?.MainPage ?? Application.Current;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public static Task PopAsync(bool animate = true)
        {
            PopupPage top;
            lock (stack) top = stack.Count > 0 ? stack[stack.Count - 1] : null;
            if (top == null) return Task.FromException(new IndexOutOfRangeException("No Page in PopupStack"));
            return RemovePageAsync(top, animate);
        }

        public static async Task PopAllAsync(bool animate = true)
        {
            foreach (var page in PopupStack) await RemovePageAsync(page, animate);
        }

        public static Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null) return Task.FromException(new ArgumentNullException(nameof(page)));
            lock (stack)
            {
                if (!stack.Remove(page))
                    return Task.FromException(new InvalidOperationException("The page has not been pushed yet or has been removed already"));
            }
            page.SendDisappearing();
            page.Parent = null;
            return Task.CompletedTask;
        }

        // The phone's back button while a popup shows (called by the device host or a test): the top popup
        // handles it, and is closed unless its OnBackButtonPressed returns true. false: no popup is shown.
        public static bool SendBackPressed()
        {
            PopupPage top;
            lock (stack) top = stack.Count > 0 ? stack[stack.Count - 1] : null;
            if (top == null) return false;
            if (!top.SendBackButtonPressed()) RemovePageAsync(top);
            return true;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true) => PopupNavigation.PushAsync(page, animate);

        public static Task PopPopupAsync(this INavigation sender, bool animate = true) => PopupNavigation.PopAsync(animate);
    }
}

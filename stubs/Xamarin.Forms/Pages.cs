// Stand-in for Xamarin.Forms: pages, navigation stacks (push/pop/modal with Appearing/Disappearing), back button, Application.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        void RemovePage(Page page);
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Page page) { Page = page; }
        public Page Page { get; }
    }

    // The navigation of one NavigationPage (or of a page outside any: modal only) plus the app-wide modal stack.
    sealed class NavigationImpl : INavigation
    {
        internal static readonly List<Page> Modals = new List<Page>();
        internal static readonly NavigationImpl Global = new NavigationImpl(null);
        readonly NavigationPage owner;
        readonly Page ownPage;   // the page outside any NavigationPage whose navigation this is

        public NavigationImpl(NavigationPage owner, Page ownPage = null) { this.owner = owner; this.ownPage = ownPage; }

        public IReadOnlyList<Page> NavigationStack => owner != null ? owner.Stack.ToList() : (IReadOnlyList<Page>)new Page[0];
        public IReadOnlyList<Page> ModalStack => Modals.ToList();

        NavigationPage Owner => owner ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        // A page on no stack (e.g. just popped) has no inner navigation: its pushes and pops do nothing.
        bool OffStack => owner == null && ownPage != null && ownPage.Parent == null;

        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated) => OffStack ? Task.FromResult<Page>(null) : Owner.PopAsync(animated);
        public Task PopToRootAsync() => PopToRootAsync(true);
        public Task PopToRootAsync(bool animated) => OffStack ? Task.CompletedTask : Owner.PopToRootAsync(animated);
        public Task PushAsync(Page page) => PushAsync(page, true);
        public Task PushAsync(Page page, bool animated) => OffStack ? Task.CompletedTask : Owner.PushAsync(page, animated);
        public void RemovePage(Page page) { if (!OffStack) Owner.RemovePageCore(page); }
        public Task PushModalAsync(Page page) => PushModalAsync(page, true);
        public Task<Page> PopModalAsync() => PopModalAsync(true);

        // The page the user sees under the modal stack's top.
        internal static Page TopPage => Modals.Count > 0 ? Modals[Modals.Count - 1] : Application.Current?.MainPage;

        public Task PushModalAsync(Page page, bool animated)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (page.Parent != null && !(page.Parent is Application)) throw new InvalidOperationException("Page must not already have a parent.");
            var below = TopPage;
            bool shown = Application.Current == null || Application.Current.Started;
            if (shown) below?.SendDisappearing();
            Modals.Add(page);
            if (Application.Current != null) page.SetParentElement(Application.Current);
            if (shown) page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync(bool animated)
        {
            if (Modals.Count == 0) throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            var page = Modals[Modals.Count - 1];
            bool shown = Application.Current == null || Application.Current.Started;
            if (shown) page.SendDisappearing();
            Modals.RemoveAt(Modals.Count - 1);
            page.SetParentElement(null);
            if (shown) TopPage?.SendAppearing();
            return Task.FromResult(page);
        }
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(FileImageSource), typeof(Page), null);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));

        bool hasAppeared;
        bool hasDisappeared;
        NavigationImpl ownNavigation;

        public Page() { ToolbarItems = new ElementCollection<ToolbarItem>(this); }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public FileImageSource Icon { get => (FileImageSource)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public IList<ToolbarItem> ToolbarItems { get; }

        // Shown now (between SendAppearing and SendDisappearing).
        public bool IsAppeared => hasAppeared;
        // Was shown and has been covered or removed since.
        public bool IsHidden => hasDisappeared && !hasAppeared;

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        internal void SetParentElement(Element parent)
        {
            Parent?.RemoveLogicalChild(this);
            if (parent != null) parent.AddLogicalChild(this);
            else Parent = null;
        }

        internal INavigation PageNavigation
        {
            get
            {
                if (this is NavigationPage np) return np.Navigator;
                if (Parent is Page parentPage) return parentPage.PageNavigation;
                return ownNavigation ?? (ownNavigation = new NavigationImpl(null, this));
            }
        }

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed()
        {
            if (Modals.Contains(this))
            {
                Navigation.PopModalAsync();
                return true;
            }
            return false;
        }

        static List<Page> Modals => NavigationImpl.Modals;

        public void SendAppearing()
        {
            if (hasAppeared) return;
            hasAppeared = true;
            hasDisappeared = false;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            (this as NavigationPage)?.CurrentPage?.SendAppearing();
            foreach (var list in Descendants().OfType<ListView>().ToList()) list.UpdateAppearance();
        }

        public void SendDisappearing()
        {
            if (!hasAppeared) return;
            hasAppeared = false;
            hasDisappeared = true;
            (this as NavigationPage)?.CurrentPage?.SendDisappearing();
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
            foreach (var list in Descendants().OfType<ListView>().ToList()) list.UpdateAppearance();
        }

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        // Alerts go to the device hook; the answer is the button's text.
        public Task DisplayAlert(string title, string message, string cancel)
        {
            // The returned task is already complete, whatever the hook answers. In Xamarin.Forms
            // it completes only once the user dismisses the alert.
            DeviceHook.Ask("alert", title, message, cancel);
            return Task.CompletedTask;
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            if (cancel == null) throw new ArgumentNullException(nameof(cancel));
            var answer = accept == null ? DeviceHook.Ask("alert", title, message, cancel) : DeviceHook.Ask("alert", title, message, accept, cancel);
            // The task is also already complete here. It is true only when the hook answers with
            // the accept text, so null or any other answer counts as cancel.
            return Task.FromResult(accept != null && answer == accept);
        }

        /// <summary>
        /// The body is empty here. In Xamarin.Forms this makes the page lay out its children again.
        /// </summary>
        public void ForceLayout() { }
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) => ((Element)b).ReplaceChild((Element)o, (Element)n));

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty TitleIconProperty = BindableProperty.CreateAttached("TitleIcon", typeof(FileImageSource), typeof(NavigationPage), null);

        internal readonly List<Page> Stack = new List<Page>();
        internal readonly NavigationImpl Navigator;

        public NavigationPage() { Navigator = new NavigationImpl(this); }
        public NavigationPage(Page root) : this() { PushCore(root); }

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public Page CurrentPage => Stack.Count > 0 ? Stack[Stack.Count - 1] : null;
        public Page RootPage => Stack.Count > 0 ? Stack[0] : null;

        public event EventHandler<NavigationEventArgs> Pushed;
        public event EventHandler<NavigationEventArgs> Popped;

        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);
        public static void SetTitleIcon(BindableObject bindable, FileImageSource value) => bindable.SetValue(TitleIconProperty, value);

        void PushCore(Page page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (page.Parent != null || Stack.Contains(page)) throw new InvalidOperationException("Page must not already have a parent.");
            Stack.Add(page);
            AddLogicalChild(page);
        }

        public Task PushAsync(Page page) => PushAsync(page, true);

        public Task PushAsync(Page page, bool animated)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (page.Parent != null || Stack.Contains(page)) throw new InvalidOperationException("Page must not already have a parent.");
            return Transition(() =>
            {
                var old = CurrentPage;
                if (IsAppeared) old?.SendDisappearing();
                PushCore(page);
                if (IsAppeared) page.SendAppearing();
                Pushed?.Invoke(this, new NavigationEventArgs(page));
                return page;
            });
        }

        // Like the real animated transition, a push or pop takes effect on the main loop after its caller
        // returns (the page keeps its navigation until then); transitions run in the order they were asked.
        static Task<T> Transition<T>(Func<T> change)
        {
            var done = new TaskCompletionSource<T>();
            DeviceLoop.Post(() =>
            {
                try { done.SetResult(change()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }

        public Task<Page> PopAsync() => PopAsync(true);

        public Task<Page> PopAsync(bool animated) => Transition(() =>
        {
            if (Stack.Count <= 1) return null;
            var page = CurrentPage;
            if (IsAppeared) page.SendDisappearing();
            Stack.RemoveAt(Stack.Count - 1);
            RemoveLogicalChild(page);
            if (IsAppeared) CurrentPage.SendAppearing();
            Popped?.Invoke(this, new NavigationEventArgs(page));
            return page;
        });

        public Task PopToRootAsync() => PopToRootAsync(true);

        public Task PopToRootAsync(bool animated)
        {
            if (Stack.Count <= 1) return Task.CompletedTask;
            var top = CurrentPage;
            if (IsAppeared) top.SendDisappearing();
            while (Stack.Count > 1)
            {
                var page = Stack[Stack.Count - 1];
                Stack.RemoveAt(Stack.Count - 1);
                RemoveLogicalChild(page);
            }
            if (IsAppeared) CurrentPage.SendAppearing();
            return Task.CompletedTask;
        }

        internal void RemovePageCore(Page page)
        {
            if (ReferenceEquals(page, CurrentPage))
            {
                if (Stack.Count == 1) throw new InvalidOperationException("Cannot remove root page when it is also the currently displayed page.");
                PopAsync(false);
                return;
            }
            if (!Stack.Remove(page)) throw new ArgumentException("Page to remove must be contained on this Navigation Page");
            RemoveLogicalChild(page);
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed()) return true;
            if (Stack.Count > 1)
            {
                PopAsync();
                return true;
            }
            return base.OnBackButtonPressed();
        }
    }

    public class Application : Element
    {
        static Application current;
        Page mainPage;
        ResourceDictionary resources;

        public Application()
        {
            current = this;
            NavigationImpl.Modals.Clear();
        }

        public static Application Current { get => current; set => current = value; }

        // Set once SendStart has run: pages appear from then on.
        public bool Started { get; private set; }

        public Page MainPage
        {
            get => mainPage;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                if (ReferenceEquals(mainPage, value)) return;
                var old = mainPage;
                if (Started && NavigationImpl.Modals.Count == 0) old?.SendDisappearing();
                if (old != null) old.SetParentElement(null);
                mainPage = value;
                value.SetParentElement(this);
                OnPropertyChanged();
                if (Started && NavigationImpl.Modals.Count == 0) value.SendAppearing();
            }
        }

        public ResourceDictionary Resources { get => resources ?? (resources = new ResourceDictionary()); set => resources = value; }

        // Hook for popup stacks (Rg.Plugins.Popup stand-in): return true when the back press was handled.
        public static Func<bool> BeforeBackPressed;

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }

        // What the platform does: start (OnStart, then the main page appears), sleep, resume, the hardware back button.
        public void SendStart()
        {
            OnStart();
            Started = true;
            NavigationImpl.TopPage?.SendAppearing();
        }

        public void SendSleep() => OnSleep();
        public void SendResume() => OnResume();

        // The Android back button: false when nothing handled it (the app would go to the background).
        public bool SendBackPressed()
        {
            if (BeforeBackPressed != null && BeforeBackPressed()) return true;
            var top = NavigationImpl.TopPage;
            if (top == null) return false;
            if (top.SendBackButtonPressed()) return true;
            if (NavigationImpl.Modals.Count > 0)
            {
                top.Navigation.PopModalAsync();
                return true;
            }
            return false;
        }
    }
}

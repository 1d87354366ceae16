// Stand-in for Xamarin.Forms: VisualElement / View (visual properties, focus, gestures, animations that jump to their end value).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    public class VisualElement : Element
    {
        static VisualElement focusedElement;

        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true,
            propertyChanged: (b, o, n) => ((VisualElement)b).OnVisibilityChanged());
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty ScaleProperty = BindableProperty.Create(nameof(Scale), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty TranslationXProperty = BindableProperty.Create(nameof(TranslationX), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty TranslationYProperty = BindableProperty.Create(nameof(TranslationY), typeof(double), typeof(VisualElement), 0d);
        /// <summary>
        /// Public and writable here, so SetValue can change it; Xamarin.Forms creates IsFocused as
        /// a read-only property, set only through a private key.
        /// </summary>
        public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create(nameof(IsFocused), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement), null,
            propertyChanged: (b, o, n) => ((Style)n)?.Apply(b));

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
        public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
        public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }

        ResourceDictionary resources;
        public ResourceDictionary Resources { get => resources ?? (resources = new ResourceDictionary()); set => resources = value; }

        // No layout: X/Y are 0 and a size is the request, or the device's screen (in device-independent units).
        public double X => 0;
        public double Y => 0;
        /// <summary>
        /// Xamarin.Forms reports -1 for Width and Height until a layout pass has run; here a
        /// request of 0 or more is returned at once.
        /// </summary>
        public double Width => WidthRequest >= 0 ? WidthRequest : DeviceHook.ScreenWidthPixels / DeviceHook.Density;
        public double Height => HeightRequest >= 0 ? HeightRequest : DeviceHook.ScreenHeightPixels / DeviceHook.Density;

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;
        public event EventHandler SizeChanged;

        // Navigation of the page this element is on.
        public INavigation Navigation
        {
            get
            {
                for (Element e = this; e != null; e = e.Parent)
                    if (e is Page page) return page.PageNavigation;
                return NavigationImpl.Global;
            }
        }

        /// <summary>
        /// Always returns true and moves focus itself, unfocusing the element focused before;
        /// Xamarin.Forms instead asks the platform to move focus and returns whether that worked.
        /// </summary>
        public bool Focus()
        {
            if (IsFocused) return true;
            var previous = focusedElement;
            focusedElement = this;
            previous?.Unfocus();
            SetValue(IsFocusedProperty, true);
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        public void Unfocus()
        {
            if (!IsFocused) return;
            if (ReferenceEquals(focusedElement, this)) focusedElement = null;
            SetValue(IsFocusedProperty, false);
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        /// <summary>
        /// Only raises SizeChanged; in Xamarin.Forms this asks for a new layout pass, and
        /// SizeChanged follows only if the size actually changes.
        /// </summary>
        public void ForceLayout() => SizeChanged?.Invoke(this, EventArgs.Empty);

        // Shown to the user: this element and every ancestor visible, and the page not hidden.
        public bool IsShownOnScreen
        {
            get
            {
                for (Element e = this; e != null; e = e.Parent)
                {
                    if (e is VisualElement v && !v.IsVisible) return false;
                    if (e is Page p && p.IsHidden) return false;
                }
                return true;
            }
        }

        void OnVisibilityChanged()
        {
            foreach (var list in Descendants().OfType<ListView>().ToList()) list.UpdateAppearance();
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }

        public IList<IGestureRecognizer> GestureRecognizers { get; }

        public View()
        {
            var gestures = new ObservableCollection<IGestureRecognizer>();
            gestures.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null) foreach (var g in e.OldItems.OfType<Element>()) RemoveLogicalChild(g);
                if (e.NewItems != null) foreach (var g in e.NewItems.OfType<Element>()) AddLogicalChild(g);
            };
            GestureRecognizers = gestures;
        }
    }

    public interface IGestureRecognizer { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public class TapGestureRecognizer : GestureRecognizer
    {
        public event EventHandler Tapped;

        // What the platform does when the user taps the view: the event's sender is the view.
        public void SendTapped(View sender) => Tapped?.Invoke(sender, EventArgs.Empty);
    }

    public static class ViewExtensions
    {
        /// <summary>
        /// Sets the end value at once and ignores length; Xamarin.Forms animates over length
        /// milliseconds and completes the task only when the animation ends.
        /// </summary>
        public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250)
        { view.Scale = scale; return Task.FromResult(true); }
        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250)
        { view.TranslationX = x; view.TranslationY = y; return Task.FromResult(true); }
    }
}

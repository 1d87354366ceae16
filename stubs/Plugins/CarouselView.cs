// Stand-in for CarouselView.FormsPlugin.Abstractions.CarouselViewControl: a swipeable pager. One view per
// item from ItemTemplate (or its DataTemplateSelector), the item as BindingContext; the view at Position
// is shown as Content. Swiping is setting Position (PropertyChanged "Position" fires, as the app listens).
using System.Collections;
using Xamarin.Forms;
using StandIns;

namespace CarouselView.FormsPlugin.Abstractions
{
    /// <summary>
    /// Only Horizontal exists here; the plugin's enum also has Vertical.
    /// </summary>
    public enum CarouselViewOrientation { Horizontal }

    public class CarouselViewControl : ContentView
    {
        readonly ItemViews views;

        public CarouselViewControl() { views = new ItemViews(this, () => ItemsSource, () => ItemTemplate, () => Position, p => Position = p); }

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl), null,
                propertyChanged: (b, o, n) => ((CarouselViewControl)b).views.SourceChanged(o as IEnumerable, n as IEnumerable));
        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselViewControl), null,
                propertyChanged: (b, o, n) => ((CarouselViewControl)b).views.Reset());
        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((CarouselViewControl)b).views.Show());
        public static readonly BindableProperty IsSwipingEnabledProperty =
            BindableProperty.Create(nameof(IsSwipingEnabled), typeof(bool), typeof(CarouselViewControl), true);
        public static readonly BindableProperty ShowIndicatorsProperty =
            BindableProperty.Create(nameof(ShowIndicators), typeof(bool), typeof(CarouselViewControl), false);
        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create(nameof(Orientation), typeof(CarouselViewOrientation), typeof(CarouselViewControl), CarouselViewOrientation.Horizontal);
        public static readonly BindableProperty InterPageSpacingProperty =
            BindableProperty.Create(nameof(InterPageSpacing), typeof(int), typeof(CarouselViewControl), 0);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public bool IsSwipingEnabled { get => (bool)GetValue(IsSwipingEnabledProperty); set => SetValue(IsSwipingEnabledProperty, value); }
        public bool ShowIndicators { get => (bool)GetValue(ShowIndicatorsProperty); set => SetValue(ShowIndicatorsProperty, value); }
        public CarouselViewOrientation Orientation { get => (CarouselViewOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public int InterPageSpacing { get => (int)GetValue(InterPageSpacingProperty); set => SetValue(InterPageSpacingProperty, value); }

        // The person swipes to the next/previous page (device host, tests); refused while IsSwipingEnabled is false.
        public bool Swipe(int delta) => IsSwipingEnabled && views.Swipe(delta);
    }
}

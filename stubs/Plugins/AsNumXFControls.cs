// Stand-in for AsNum.XFControls: CircleBox (a ContentView clipped to a circle of Radius) and Flip
// (an auto-playing image flipper: one view per item made from ItemTemplate, the Current one shown).
using System.Collections;
using Xamarin.Forms;
using StandIns;

namespace AsNum.XFControls
{
    public class CircleBox : ContentView
    {
        public static readonly BindableProperty RadiusProperty =
            BindableProperty.Create(nameof(Radius), typeof(double), typeof(CircleBox), 0d);

        public double Radius
        {
            get => (double)GetValue(RadiusProperty);
            set => SetValue(RadiusProperty, value);
        }
    }

    // Shows the view of item Current as its Content. AutoPlay/Interval are kept as settings: no timer
    // turns the pages (set Current to turn them).
    public class Flip : ContentView
    {
        readonly ItemViews views;

        public Flip() { views = new ItemViews(this, () => ItemsSource, () => ItemTemplate, () => Current, i => Current = i); }

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(Flip), null,
                propertyChanged: (b, o, n) => ((Flip)b).views.SourceChanged(o as IEnumerable, n as IEnumerable));
        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(Flip), null,
                propertyChanged: (b, o, n) => ((Flip)b).views.Reset());
        public static readonly BindableProperty CurrentProperty =
            BindableProperty.Create(nameof(Current), typeof(int), typeof(Flip), 0, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((Flip)b).views.Show());
        public static readonly BindableProperty AutoPlayProperty =
            BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(Flip), false);
        public static readonly BindableProperty ShowIndicatorProperty =
            BindableProperty.Create(nameof(ShowIndicator), typeof(bool), typeof(Flip), true);
        public static readonly BindableProperty IntervalProperty =
            BindableProperty.Create(nameof(Interval), typeof(int), typeof(Flip), 5000);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public int Current { get => (int)GetValue(CurrentProperty); set => SetValue(CurrentProperty, value); }
        public bool AutoPlay { get => (bool)GetValue(AutoPlayProperty); set => SetValue(AutoPlayProperty, value); }
        public bool ShowIndicator { get => (bool)GetValue(ShowIndicatorProperty); set => SetValue(ShowIndicatorProperty, value); }
        public int Interval { get => (int)GetValue(IntervalProperty); set => SetValue(IntervalProperty, value); }

        // The person swipes to the next/previous picture (device host); false past either end.
        public bool Swipe(int delta) => views.Swipe(delta);
    }
}

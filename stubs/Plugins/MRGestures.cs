// Stand-in for MR.Gestures: the Xamarin.Forms controls the app uses (Image, Label, StackLayout,
// AbsoluteLayout; ContentView and ViewCell plain) with the gesture events it handles (Tapped, DoubleTapped,
// LongPressing, Panning, Panned, Pinching). Nothing detects touches here: the device host or a test
// raises a gesture through IGestureAwareControl (e.g. ((IGestureAwareControl)label).SendTapped(), SendPinching(2)).
using System;
using Xamarin.Forms;

namespace MR.Gestures
{
    /// <summary>
    /// Carries no touch data, unlike MR.Gestures, whose tap arguments also give the touch positions
    /// and the number of taps.
    /// </summary>
    public class TapEventArgs : EventArgs { }

    public class LongPressEventArgs : EventArgs { }

    public class PanEventArgs : EventArgs
    {
        // A pan is raised here as one event, so the distance since the last event is the whole distance.
        public PanEventArgs(Point totalDistance) { TotalDistance = DeltaDistance = totalDistance; }
        public Point TotalDistance { get; }
        public Point DeltaDistance { get; }
    }

    /// <summary>
    /// Only the total scale is carried, unlike MR.Gestures, whose pinch arguments also give the
    /// change since the last event and the pinch center.
    /// </summary>
    public class PinchEventArgs : EventArgs
    {
        public PinchEventArgs(double totalScale) { TotalScale = totalScale; }
        public double TotalScale { get; }
    }

    // Raises a gesture on a control; each returns false when nothing handles that gesture.
    public interface IGestureAwareControl
    {
        bool SendTapped();
        bool SendLongPressing();
        bool SendPanned(double totalX, double totalY);
        bool SendDoubleTapped();
        bool SendPinching(double totalScale);
    }

    // The events every gesture-aware control carries, and how they are raised.
    internal sealed class GestureEvents
    {
        public EventHandler<TapEventArgs> Tapped, DoubleTapped;
        public EventHandler<LongPressEventArgs> LongPressing;
        public EventHandler<PanEventArgs> Panning, Panned;
        public EventHandler<PinchEventArgs> Pinching;

        static bool Raise<T>(EventHandler<T> handler, object sender, T args)
        {
            if (handler == null) return false;
            handler(sender, args);
            return true;
        }

        public bool SendTapped(object s) => Raise(Tapped, s, new TapEventArgs());
        public bool SendLongPressing(object s) => Raise(LongPressing, s, new LongPressEventArgs());
        /// <summary>
        /// Panning is never raised: this raises only Panned, once, whereas MR.Gestures raises
        /// Panning repeatedly while the finger moves and Panned when it lifts.
        /// </summary>
        public bool SendPanned(object s, double x, double y) => Raise(Panned, s, new PanEventArgs(new Point(x, y)));
        public bool SendDoubleTapped(object s) => Raise(DoubleTapped, s, new TapEventArgs());
        public bool SendPinching(object s, double scale) => Raise(Pinching, s, new PinchEventArgs(scale));
    }

    /// <summary>
    /// Only the gesture events are stood in: MR.Gestures' controls also have matching command
    /// properties (TappedCommand and the like), which are absent here.
    /// </summary>
    public class Image : Xamarin.Forms.Image, IGestureAwareControl
    {
        readonly GestureEvents g = new GestureEvents();
        public event EventHandler<TapEventArgs> Tapped { add => g.Tapped += value; remove => g.Tapped -= value; }
        public event EventHandler<TapEventArgs> DoubleTapped { add => g.DoubleTapped += value; remove => g.DoubleTapped -= value; }
        public event EventHandler<LongPressEventArgs> LongPressing { add => g.LongPressing += value; remove => g.LongPressing -= value; }
        public event EventHandler<PanEventArgs> Panning { add => g.Panning += value; remove => g.Panning -= value; }
        public event EventHandler<PanEventArgs> Panned { add => g.Panned += value; remove => g.Panned -= value; }
        public event EventHandler<PinchEventArgs> Pinching { add => g.Pinching += value; remove => g.Pinching -= value; }
        public bool SendTapped() => g.SendTapped(this);
        public bool SendLongPressing() => g.SendLongPressing(this);
        public bool SendPanned(double totalX, double totalY) => g.SendPanned(this, totalX, totalY);
        public bool SendDoubleTapped() => g.SendDoubleTapped(this);
        public bool SendPinching(double totalScale) => g.SendPinching(this, totalScale);
    }

    public class Label : Xamarin.Forms.Label, IGestureAwareControl
    {
        readonly GestureEvents g = new GestureEvents();
        public event EventHandler<TapEventArgs> Tapped { add => g.Tapped += value; remove => g.Tapped -= value; }
        public event EventHandler<TapEventArgs> DoubleTapped { add => g.DoubleTapped += value; remove => g.DoubleTapped -= value; }
        public event EventHandler<LongPressEventArgs> LongPressing { add => g.LongPressing += value; remove => g.LongPressing -= value; }
        public event EventHandler<PanEventArgs> Panning { add => g.Panning += value; remove => g.Panning -= value; }
        public event EventHandler<PanEventArgs> Panned { add => g.Panned += value; remove => g.Panned -= value; }
        public event EventHandler<PinchEventArgs> Pinching { add => g.Pinching += value; remove => g.Pinching -= value; }
        public bool SendTapped() => g.SendTapped(this);
        public bool SendLongPressing() => g.SendLongPressing(this);
        public bool SendPanned(double totalX, double totalY) => g.SendPanned(this, totalX, totalY);
        public bool SendDoubleTapped() => g.SendDoubleTapped(this);
        public bool SendPinching(double totalScale) => g.SendPinching(this, totalScale);
    }

    public class StackLayout : Xamarin.Forms.StackLayout, IGestureAwareControl
    {
        readonly GestureEvents g = new GestureEvents();
        public event EventHandler<TapEventArgs> Tapped { add => g.Tapped += value; remove => g.Tapped -= value; }
        public event EventHandler<TapEventArgs> DoubleTapped { add => g.DoubleTapped += value; remove => g.DoubleTapped -= value; }
        public event EventHandler<LongPressEventArgs> LongPressing { add => g.LongPressing += value; remove => g.LongPressing -= value; }
        public event EventHandler<PanEventArgs> Panning { add => g.Panning += value; remove => g.Panning -= value; }
        public event EventHandler<PanEventArgs> Panned { add => g.Panned += value; remove => g.Panned -= value; }
        public event EventHandler<PinchEventArgs> Pinching { add => g.Pinching += value; remove => g.Pinching -= value; }
        public bool SendTapped() => g.SendTapped(this);
        public bool SendLongPressing() => g.SendLongPressing(this);
        public bool SendPanned(double totalX, double totalY) => g.SendPanned(this, totalX, totalY);
        public bool SendDoubleTapped() => g.SendDoubleTapped(this);
        public bool SendPinching(double totalScale) => g.SendPinching(this, totalScale);
    }

    public class AbsoluteLayout : Xamarin.Forms.AbsoluteLayout, IGestureAwareControl
    {
        readonly GestureEvents g = new GestureEvents();
        public event EventHandler<TapEventArgs> Tapped { add => g.Tapped += value; remove => g.Tapped -= value; }
        public event EventHandler<TapEventArgs> DoubleTapped { add => g.DoubleTapped += value; remove => g.DoubleTapped -= value; }
        public event EventHandler<LongPressEventArgs> LongPressing { add => g.LongPressing += value; remove => g.LongPressing -= value; }
        public event EventHandler<PanEventArgs> Panning { add => g.Panning += value; remove => g.Panning -= value; }
        public event EventHandler<PanEventArgs> Panned { add => g.Panned += value; remove => g.Panned -= value; }
        public event EventHandler<PinchEventArgs> Pinching { add => g.Pinching += value; remove => g.Pinching -= value; }
        public bool SendTapped() => g.SendTapped(this);
        public bool SendLongPressing() => g.SendLongPressing(this);
        public bool SendPanned(double totalX, double totalY) => g.SendPanned(this, totalX, totalY);
        public bool SendDoubleTapped() => g.SendDoubleTapped(this);
        public bool SendPinching(double totalScale) => g.SendPinching(this, totalScale);
    }

    // Used as plain roots in the app's XAML (no gesture handled on them).
    public class ContentView : Xamarin.Forms.ContentView { }

    public class ViewCell : Xamarin.Forms.ViewCell { }
}

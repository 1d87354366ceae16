// Stand-in for Plugin.Vibrate: CrossVibrate.Current.Vibration() tells the device hook "vibrate".
using Xamarin.Forms;

namespace Plugin.Vibrate
{
    public static class CrossVibrate
    {
        public static VibrateImplementation Current { get; } = new VibrateImplementation();
    }

    public class VibrateImplementation
    {
        public void Vibration() => DeviceHook.Tell("vibrate", null);
    }
}

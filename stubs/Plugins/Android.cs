// Stand-in for the Android and Java members the app calls: Activity.WindowManager.DefaultDisplay
// .GetMetrics(DisplayMetrics) (the screen figures come from Xamarin.Forms.DeviceHook),
// Android.OS.Environment.ExternalStorageDirectory (a folder on this machine) with Java.IO.File.
using System;
using System.IO;
using Android.Util;
using Android.Views;

namespace Android.Content
{
    public class Context { }
}

namespace Android.App
{
    public class Activity : Android.Content.Context
    {
        public IWindowManager WindowManager { get; } = new WindowManagerImpl();

        sealed class WindowManagerImpl : IWindowManager
        {
            public Display DefaultDisplay { get; } = new Display();
        }
    }
}

namespace Android.Views
{
    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    public class Display
    {
        public void GetMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = Xamarin.Forms.DeviceHook.ScreenWidthPixels;
            outMetrics.HeightPixels = Xamarin.Forms.DeviceHook.ScreenHeightPixels;
            outMetrics.Density = Xamarin.Forms.DeviceHook.Density;
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
    }
}

namespace Android.OS
{
    public static class Environment
    {
        // The "SD card": a folder under the temp folder unless set (tests, device host); made when first read.
        public static string ExternalStoragePath { get; set; } = Path.Combine(Path.GetTempPath(), "ellavio-sdcard");

        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                Directory.CreateDirectory(ExternalStoragePath);
                return new Java.IO.File(ExternalStoragePath);
            }
        }
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path) { AbsolutePath = Path.GetFullPath(path); }
        public string AbsolutePath { get; }
    }
}


// Stand-in until the start issue brings MainPage.xaml.cs (ellavio/ellavio/Pages) into the build: the
// statics the news pages read, with the values MainPage gives them. Delete this file then.
using Xamarin.Forms;
using ellavio.Logic.Utility;

namespace ellavio.Pages
{
    public class MainPage : ContentPage
    {
        public static double Latitude = 34.265806;
        public static double Longitude = 108.953389;
        public static double ScreenWidth = ScreenUtility.GetDPS();
        public static Page ThisPage = null;
    }
}

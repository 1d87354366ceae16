/*
 * Shows a cached ad image with a countdown label, then replaces the app's main page with a
 * navigation page around MainPage. The constructor counts ctime seconds on a one-second timer,
 * then switches the label to "跳过" and calls ShowAD, which waits the rest of ptime before calling
 * CloseAD. With ctime at zero or less, the label shows "跳过" at once. The isClose flag, set by the
 * skip tap, stops the second timer from calling CloseAD again.
 */
using System;
using FormsControls.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ellavio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdPage : ContentPage
    {
        string _url;
        /// <summary>
        /// Set only by Jump_Tapped after it closes the ad.
        /// </summary>
        bool isClose;

        public AdPage(int ptime, int ctime, string img, string url)
        {
            InitializeComponent();
            _url = url;
            ct_img.Source = new UriImageSource
            {
                CacheValidity = TimeSpan.FromDays(7),
                CachingEnabled = true,
                Uri = new Uri(img)
            };
            if (ctime > 0)
            {
                int ccount = ctime;
                // The first tick shows ccount. With ctime 3 the label reads 3s, 2s, 1s, 0s on four
                // ticks, and on the 0s tick it is replaced by "跳过".
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    if (!cb_msg.IsVisible)
                    {
                        cb_msg.IsVisible = true;
                    }

                    labMsg.Text = ccount + "s";
                    if (ccount == 0)
                    {
                        labMsg.Text = "跳过";
                        labMsg.FontSize = 14;
                        ShowAD(ptime, ctime);
                        return false;
                    }
                    else
                    {
                        ccount--;
                    }
                    return true;
                });
            }
            else
            {
                labMsg.Text = "跳过";
                labMsg.FontSize = 14;
                if (!cb_msg.IsVisible)
                {
                    cb_msg.IsVisible = true;
                }
                ShowAD(ptime, ctime);
            }
        }

        void ShowAD(int ptime, int ctime)
        {
            // Ticks left before closing. With ptime 5 and ctime 3, pcount starts at 2 and CloseAD
            // runs on the third tick.
            int pcount = ptime - ctime;
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (pcount == 0)
                {
                    if (!isClose)
                    {
                        CloseAD();
                    }
                    return false;
                }
                else
                {
                    pcount--;
                }
                return true;
            });
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(_url))
            {
                Device.OpenUri(new Uri(_url));
            }
        }

        void Jump_Tapped(object sender, EventArgs e)
        {
            // The label holds "跳过" only after the countdown ends, so taps during the countdown do
            // nothing.
            if (labMsg.Text == "跳过")
            {
                isClose = true;
                CloseAD();
            }
        }

        void CloseAD()
        {
            // Android gets an AnimationNavigationPage and other platforms a plain NavigationPage,
            // with the same bar colors.
            if (Device.RuntimePlatform == "Android")
            {
                Xamarin.Forms.Application.Current.MainPage = new AnimationNavigationPage(new MainPage())
                {
                    BarBackgroundColor = Color.FromHex("#4bc1d2"),
                    BarTextColor = Color.White
                };
            }
            else
            {
                Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new MainPage())
                {
                    BarBackgroundColor = Color.FromHex("#4bc1d2"),
                    BarTextColor = Color.White
                };
            }
        }
    }
}

/*
 * Lets the reader pick one of four news font sizes with a popup slider. The caller supplies the
 * current size as an int binding context, which moves the slider to the matching step. Each slider
 * change snaps it to a whole step from 1 to 4 and maps that step to 14, 16, 20 or 24. The page
 * then highlights the matching label, broadcasts the size through MessagingCenter and saves it in
 * the news data cache.
 */
using System;



using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;


using ellavio.Logic.news;


namespace ellavio.Pages.News.NewsPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FontsizePopupPage : PopupPage
    {
        public const string pageName = "ellavio.Pages.News.NewsPage.FontsizePopupPage";
        /// <summary>
        /// Subscribers must use this message name, sender type FontsizePopupPage and an int
        /// argument to receive the chosen size.
        /// </summary>
        public const string ChangeFontsize = "ChangeFontsize";

        NewsDataCache datacache = new NewsDataCache();

        public FontsizePopupPage()
        {
            InitializeComponent();

            // The slider is positioned only when a binding context is assigned after construction.
            this.BindingContextChanged += FontsizePopupPage_BindingContextChanged;
        }

        private void FontsizePopupPage_BindingContextChanged(object sender, EventArgs e)
        {
            // A null or non-int context throws here when it is unboxed.
            int fontSize = (int)this.BindingContext;
            // Sizes below 12 leave the slider unchanged, and any other unlisted size, such as 16
            // or 18, selects step 2.
            if (fontSize >= 12)
            {
                switch (fontSize)
                {
                    case 14:
                        slider.Value = 1;
                        break;
                    case 20:
                        slider.Value = 3;
                        break;
                    case 24:
                        slider.Value = 4;
                        break;
                    default:
                        slider.Value = 2;
                        break;
                }

                SwitchColor((int)slider.Value);
            }
        }

        private void canel_Tapped(object sender, EventArgs e)
        {
            // Closes the popup without saving anything, though sizes already picked stay sent and
            // saved.
            this.Navigation.PopPopupAsync(true);
        }

        private void slider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Math.Round rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4, while 2.7
            // becomes 3 and gives size 20.
            var value = Math.Round(slider.Value);
            int size = 16;


            // Because value is whole, 1 or less maps to 14, 2 to 16, 3 to 20 and 4 or more to 24,
            // and writing slider.Value snaps the thumb onto that step.
            if(value <= 1.5)
            {
                slider.Value = 1;
                size = 14;
            }
            else if(value > 1.5 && value <= 2.5)
            {
                slider.Value = 2;
                size = 16;
            }
            else if(value > 2.5 && value <= 3.5)
            {
                slider.Value = 3;
                size = 20;
            }
            else
            {
                slider.Value = 4;
                size = 24;
            }

            SwitchColor((int)slider.Value);

            MessagingCenter.Send<FontsizePopupPage, int>(this, ChangeFontsize, size);

            datacache.SaveFontSize(size);
        }

        /// <summary>
        /// Gives the label for the chosen step the highlight color and the other three grey, and
        /// values outside 1 to 4 change nothing.
        /// </summary>
        private void SwitchColor(int value)
        {
            switch (value)
            {
                case 1:
                    FontSmall.TextColor = Xamarin.Forms.Color.FromHex("#4BC1D2");
                    FontStander.TextColor = Xamarin.Forms.Color.FromHex("#666666");
                    FontBig.TextColor = Xamarin.Forms.Color.FromHex("#666666");
                    FontLarge.TextColor = Xamarin.Forms.Color.FromHex("#666666");
                    break;
                case 2:
                    FontSmall.TextColor = Xamarin.Forms.Color.FromHex("#666666");
                    FontStander.TextColor = Xamarin.Forms.Color.FromHex("#4BC1D2");
                    FontBig.TextColor = Xamarin.Forms.Color.FromHex("#666666");
                    FontLarge.TextColor = Xamarin.Forms.Color.FromHex("#666666");
                    break;
                case 3:
                    FontSmall.TextColor = Xamarin.Forms.Color.FromHex("#666666");
                    FontStander.TextColor = Xamarin.Forms.Color.FromHex("#666666");
                    FontBig.TextColor = Xamarin.Forms.Color.FromHex("#4BC1D2");
                    FontLarge.TextColor = Xamarin.Forms.Color.FromHex("#666666");
                    break;
                case 4:
                    FontSmall.TextColor = Xamarin.Forms.Color.FromHex("#666666");
                    FontStander.TextColor = Xamarin.Forms.Color.FromHex("#666666");
                    FontBig.TextColor = Xamarin.Forms.Color.FromHex("#666666");
                    FontLarge.TextColor = Xamarin.Forms.Color.FromHex("#4BC1D2");
                    break;
                default:
                    break;
            }
        }
    }
}

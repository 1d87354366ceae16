/*
 * A zoomable image view that turns pinch, double-tap and pan gestures into animated scale and
 * translation changes on the image element, and a long press into a ShowPopMenu message. Each zoom
 * change sends SwipingEnabled: true when the image sits at scale 1, false when it is zoomed. The
 * position captured at construction is where resets move the image back to.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ellavio.Pages.News.NewsPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageContent : MR.Gestures.ContentView
    {
        public const string ShowPopMenu = "ShowPopMenu";
        public const string SwipingEnabled = "SwipingEnabled";
        double OldX;
        double OldY;
        public const double Rate = 2.0d;
        const double MaxRate = 3;
        public ImageContent()
        {
            InitializeComponent();
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            // OldX and OldY are read once here, and every reset translates the image back to them.
            this.OldX = this.img.X;
            this.OldY = this.img.Y;

        }
        void OnPinching(object sender, MR.Gestures.PinchEventArgs args)
        {
            double newScale = CalcMoveRange(args.TotalScale, 0.2, Rate) * Rate;

            // The cap of 3 applies only once the image is already at 3 or more, so a total of 2
            // gives 4 while the current scale is still below 3.
            if (this.img.Scale >= MaxRate && newScale >=MaxRate)
            {
                newScale = MaxRate;
            }
            if (newScale <= 1d)
            {
                newScale = 1d;
            }

            if (args.TotalScale != 1d)
            {
                this.img.ScaleTo(newScale, 250);
            }
            if (this.img.Scale == 1d)
            {
                MessagingCenter.Send(this, SwipingEnabled, true);
            }
            else
            {
                MessagingCenter.Send(this, SwipingEnabled, false);
            }
        }
        void DoubleTapped(object sender, EventArgs args)
        {
            if (this.img.Scale == 1d)
            {
                this.img.ScaleTo(Rate, 250);
                MessagingCenter.Send(this, SwipingEnabled, false);
            }
            else
            {
                this.img.ScaleTo(1d, 250);
                this.img.TranslateTo(this.OldX, this.OldY, 250);
                MessagingCenter.Send(this, SwipingEnabled, true);
            }
        }
        void OnLongPressing(object sender, MR.Gestures.LongPressEventArgs args)
        {
            MessagingCenter.Send(this, ShowPopMenu);
        }

        void OnPanning(object sender, MR.Gestures.PanEventArgs e)
        {
            if (this.img.Scale <= 1d) return;

            // Drag deltas are multiplied by the current scale and Rate, so at scale 2 a 10-unit
            // drag shifts the image by 40.
            double shiftX = this.img.TranslationX + e.DeltaDistance.X * this.img.Scale * Rate;
            double shiftY = this.img.TranslationY + e.DeltaDistance.Y * this.img.Scale * Rate;

            double tempX = CalcMoveRange(shiftX, -this.img.Scale * this.Width / 2, this.img.Scale * this.Width / 2);
            double tempY = CalcMoveRange(shiftY, -this.Height / 2, this.Height / 2);

            //再次修正平移的临界
            double wC = (this.Width / 2) * (this.img.Scale - 1);
            double hC = (this.Height / 2) * (this.img.Scale - 1);
            // wC is half the width the zoom adds. With a width of 300 at scale 2, wC is 150, which
            // keeps tempX within ±150.
            if (tempX > wC)
            {
                tempX = wC;
            }
            if (tempX < -wC)
            {
                tempX = -wC;
            }
            if (tempY > hC)
            {
                tempY = hC;
            }
            if (tempY < -hC)
            {
                tempY = -hC;
            }

            this.img.TranslateTo(tempX, tempY, 250);
        }
        /// <summary>
        /// Resets the image to scale 1 and the original position whatever its current scale.
        /// </summary>
        void LayoutDoubleTapped(object sender, MR.Gestures.PanEventArgs e)
        {
            this.img.ScaleTo(1d, 250);
            this.img.TranslateTo(this.OldX, this.OldY, 250);
            MessagingCenter.Send(this, SwipingEnabled, true);
        }

        /// <summary>
        /// Clamps value into the range from minimum to maximum. Minimum is tested first, so if
        /// minimum is greater than maximum, low values return minimum.
        /// </summary>
        T CalcMoveRange<T>(T value, T minimum, T maximum) where T : IComparable
        {
            if (value.CompareTo(minimum) < 0)
            {
                return minimum;
            }

            if (value.CompareTo(maximum) > 0)
            {
                return maximum;
            }

            return value;
        }
    }
}

/*
 * Drives an image preview with gestures: pinching and double tapping scale img, panning moves it
 * only while it is enlarged, and a long press sends ShowPopMenu. Each scale change also sends
 * SwipingEnabled through MessagingCenter, true when the image returns to scale 1 and false
 * otherwise, so a listener can block swiping while zoomed. OldX and OldY, read from img at
 * construction, are the translation that resets restore.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ellavio.Pages.Dynamic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreviewImageCell : MR.Gestures.ContentView
    {
        #region Events

        public const string ShowPopMenu = "ShowPopMenu";
        public const string SwipingEnabled = "SwipingEnabled";
        private double OldX;
        private double OldY;
        #endregion
        /// <summary>
        /// Multiplier for both the pinch scale and the double-tap zoom level.
        /// </summary>
        public const double Rate = 2;
        private const double MaxRate = 3;
        #region PublicMethods

        public PreviewImageCell()
        {
            InitializeComponent();
            OldX = img.X;
            OldY = img.Y;
        }

        private void OnPinching(object sender, MR.Gestures.PinchEventArgs args)
        {
            //通过滑动的距离控制图片放大和缩小。
            var item = CalcMoveRange(args.TotalScale, 0.2, Rate) * Rate;
            // TotalScale is clamped to 0.2..2, then doubled to 0.4..4; for example, 1.8 gives 3.6.
            // The MaxRate cap applies only when img.Scale is already 3 or more.
            if (img.Scale >= MaxRate && item >= MaxRate)
            {
                item = MaxRate;
            }
            // Shrinking below the original size is not allowed.
            if (item <= 1) item = 1;
            img.ScaleTo(item, 250);
            // Reads img.Scale right after starting the animation, not the target value.
            if (img.Scale == 1)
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
            //双击图片，先判断图片是否是放大状态。如果是放大的话，回到原来的大小，如果为原来的大小。则让图片放大。
            if (img.Scale == 1)
            {
                img.ScaleTo(Rate, 250);
                MessagingCenter.Send(this, SwipingEnabled, false);
            }
            else
            {
                img.ScaleTo(1, 250);
                img.TranslateTo(OldX, OldY, 250);
                MessagingCenter.Send(this, SwipingEnabled, true);
            }
        }

        private void OnLongPressing(object sender, MR.Gestures.LongPressEventArgs args)
        {
            //执行长按手势。
            MessagingCenter.Send(this, ShowPopMenu);
        }

        private void OnPanning(object sender, MR.Gestures.PanEventArgs e)
        {
            //我们通过拖动图片方法控制图片的TranslationX和TranslationY，主要其实就是算出x和y的最大值和最小值，通过控制这两个值
            //来控制图片的移动位置
            //实现滑动效果
            if (img.Scale <= 1)
            {
                return;
            }

            // Finger movement is amplified by the current scale times Rate.
            var x = img.TranslationX + e.DeltaDistance.X * img.Scale * Rate;
            var y = img.TranslationY + e.DeltaDistance.Y * img.Scale * Rate;
            var itemX = CalcMoveRange(x, -img.Scale * Width / 2, img.Scale * Width / 2);
            var itemY = CalcMoveRange(y, -Height / 2, Height / 2);
            // With Width 400 and Scale 2, the bound is 200, so the image can shift at most half
            // its extra width each way.
            var widthBound = Width / 2 * (img.Scale - 1);
            var heightBound = Height / 2 * (img.Scale - 1);
            if (itemX > widthBound)
            {
                itemX = widthBound;
            }
            if (itemX < -widthBound)
            {
                itemX = -widthBound;
            }
            if (itemY > heightBound)
            {
                itemY = heightBound;
            }
            if (itemY < -heightBound)
            {
                itemY = -heightBound;
            }
            //x与y的值处理后，设置图片的位置
            img.TranslateTo(itemX, itemY, 250);
        }

        /// <summary>
        /// Any double tap on the layout resets scale and position and re-enables swiping.
        /// </summary>
        void LayoutDoubleTapped(object sender, MR.Gestures.TapEventArgs e)
        {
            img.ScaleTo(1, 250);
            img.TranslateTo(OldX, OldY, 250);
            MessagingCenter.Send(this, SwipingEnabled, true);
        }

        #endregion PublicMethods

        #region PrivateMethods

        /// <summary>
        /// Clamps value into minimum..maximum, assuming minimum is not greater than maximum.
        /// </summary>
        private T CalcMoveRange<T>(T value, T minimum, T maximum) where T : IComparable
        {
            //判断值是否比最小值小。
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
        #endregion PrivateMethods
    }
}

/*
 * Shows one large image from the bound ImageModel and lets the user zoom and pan it with gestures.
 * Pinching and double-tapping change the image scale. Every such change broadcasts SwipingEnabled
 * through MessagingCenter: true at scale 1 and false when zoomed, so listeners can stop swiping
 * while the image is zoomed. Panning moves the image only when it is zoomed. Long press and single
 * tap are passed to the owning ChatImgs page.
 */
namespace ellavio.Pages.Chat.ListCell {
	using ellavio.Model.Local;
	using ellavio.Logic.Utility;
	using Xamarin.Forms;
	using MR.Gestures;
	
	
	[global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class BigImageCell : MR.Gestures.ContentView {
		
		public const string SwipingEnabled = "SwipingEnabled";

		public const double Rate = 2;

		private double OldX;

		private double OldY;

		public BigImageCell()
		{
			this.InitializeComponent();
			this.OldX = this.img.X;
			this.OldY = this.img.Y;
			this.BindingContextChanged += this.BigImageCell_BindingContextChanged;
		}

		private void BigImageCell_BindingContextChanged(object sender, System.EventArgs e)
		{
			// The cast throws if the binding context is some other type, while null just leaves
			// the current source.
			ImageModel model = (ImageModel)this.BindingContext;
			if(model == null)
			{
				return;
			}
			this.img.Source = model.bigImage;
		}

		private const double MaxRate = 3;

		/// <summary>On pinching</summary>
		private void OnPinching(object sender, MR.Gestures.PinchEventArgs args)
		{
			// TotalScale is clamped to 0.2..2 and then doubled, giving 0.4..4. For example, a
			// TotalScale of 1.5 gives 3.
			var r = this.CalcMoveRange(args.TotalScale, 0.2, Rate) * Rate;
			// The cap applies only once the image is already at or above MaxRate, so a single
			// pinch from a lower scale can still reach 4.
			if (this.img.Scale >= MaxRate && r >= MaxRate)
			{
				r = MaxRate;
			}

			// Results below 1 snap to 1, so the image never shrinks below its natural size.
			if (r <= 1)
			{
				r = 1;
			}

			this.img.ScaleTo(r);

			if (this.img.Scale == 1)
			{
				MessagingCenter.Send<BigImageCell, bool>(this, SwipingEnabled, true);
			}
			else
			{
				MessagingCenter.Send<BigImageCell, bool>(this, SwipingEnabled, false);
			}
		}

		private void imgDoubleTapped(object sender, System.EventArgs args)
		{
			if (this.img.Scale == 1)
			{
				this.img.ScaleTo(Rate);
				MessagingCenter.Send<BigImageCell, bool>(this, SwipingEnabled, false);
			}
			else
			{
				this.img.ScaleTo(1);
				MessagingCenter.Send<BigImageCell, bool>(this, SwipingEnabled, true);
			}
		}

		private void LayoutDoubleTapped(object sender, TapEventArgs e)
		{
			this.img.ScaleTo(1);
			this.img.TranslateTo(this.img.X, this.img.Y);
			MessagingCenter.Send<BigImageCell, bool>(this, SwipingEnabled, true);
		}

		/// <summary>On panning</summary>
		private void OnPanning(object sender, MR.Gestures.PanEventArgs e)
		{
			if (this.img.Scale <= 1)
			{
				return;
			}

			// The finger delta is multiplied by the current scale and Rate, so the image moves
			// faster the more it is zoomed.
			var x = this.img.TranslationX + (e.DeltaDistance.X * this.img.Scale * Rate);
			var y = this.img.TranslationY + (e.DeltaDistance.Y * this.img.Scale * Rate);

			var posx = this.CalcMoveRange(x, -this.img.Scale * this.Width / 2, this.img.Scale * this.Width / 2);
			var posy = this.CalcMoveRange(y, -this.Height / 2, this.Height / 2);

			// For example, with Width 400 and Scale 2, asx is 200, so the translation stays within
			// -200..200.
			var asx = this.Width / 2 * (this.img.Scale - 1);
			var asy = this.Height / 2 * (this.img.Scale - 1);

			if (posx > asx)
			{
				posx = asx;
			}

			if (posx < -asx)
			{
				posx = -asx;
			}

			if (posy > asy)
			{
				posy = asy;
			}

			if (posy < -asy)
			{
				posy = -asy;
			}

			this.img.TranslateTo(posx, posy);
		}

		private void OnLongPressing(object sender, MR.Gestures.LongPressEventArgs args)
		{
			((ChatImgs)this.FindPage()).showChatTool();
		}

		private void img_Tapped(object sender, TapEventArgs e)
		{
			((ChatImgs)this.FindPage()).CloseWindowAsync();
		}

		/// <summary>Clamps the value to the specified range</summary>
		private T CalcMoveRange<T>(T value, T minimum, T maximum)
			where T : System.IComparable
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

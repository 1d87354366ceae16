/*
 * Full-screen image viewer that slides up from the bottom. A ViewBigImage binding context supplies
 * the URLs, the start position, and whether deletion is allowed. The page keeps its own URL list
 * and rebuilds the carousel's TuJi items from it after each change, so both share indices. A
 * delete sends the remaining URLs on SendDelImage and closes the page once none are left. Close
 * unsubscribes the swipe toggle and ends the analytics page, and each exit handler here goes
 * through it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ellavio.Model.Dynamic;
using ellavio.Model.View;
using FormsControls.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.DS.DSHelper;

namespace ellavio.Pages.Dynamic
{
    /// <summary>
    /// 查看大图（动态、文章、反馈、合同上传），ShowDel 时可删除图片，删除后发送 SendDelImage
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreViewImage : ContentPage, IAnimationPage
    {
        public const string pageName = "ellavio.Pages.Dynamic.PreViewImage";
        ObservableCollection<TuJi> list = new ObservableCollection<TuJi>();
        /// <summary>
        /// Working list of URLs, replaced by a ToList copy on binding so deletions never touch the
        /// caller's collection.
        /// </summary>
        List<string> urls = new List<string>();

        public IPageAnimation PageAnimation { get; } =
            new PushPageAnimation()
            {
                Duration = AnimationDuration.Short,
                Subtype = AnimationSubtype.FromBottom
            };

        public PreViewImage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            imagesListCarousel.ItemsSource = list;
            imagesListCarousel.ItemTemplate = new DataTemplate(typeof(PreviewImageCell));

            // Cells ask to lock or unlock swiping, for example while zoomed; the subscription is
            // removed in Close.
            MessagingCenter.Subscribe<PreviewImageCell, bool>(this, PreviewImageCell.SwipingEnabled, (s, flag) => imagesListCarousel.IsSwipingEnabled = flag);
            BindingContextChanged += PreViewImage_BindingContextChanged;
            imagesListCarousel.PropertyChanged += ImagesListCarousel_PropertyChanged;

            // Paired with PageEnd in Close.
            UmengAnalytics.PageStart("查看大图页");
        }

        private void PreViewImage_BindingContextChanged(object sender, EventArgs e)
        {
            ViewBigImage vbm = BindingContext as ViewBigImage;
            if (vbm == null) return;
            urls = vbm.urls.ToList();
            delLayout.IsVisible = vbm.ShowDel;
            Loadimgs();
            // Clamps the requested start: with 3 images, 5 becomes 2 and -1 becomes 0; with none,
            // Min gives -1 and Max lifts it to 0.
            imagesListCarousel.Position = Math.Max(0, Math.Min(vbm.position, list.Count - 1));
            // Called explicitly because the Position handler only fires when the value actually
            // changes.
            SetIndex();
        }

        private void Loadimgs()
        {
            list.Clear();
            for (int i = 0; i < urls.Count; i++)
            {
                list.Add(new TuJi { position = i, url = urls[i] });
            }
        }

        private void SetIndex()
        {
            // One-based counter: position 0 of 4 reads 1/4.
            indexLabel.Text = (imagesListCarousel.Position + 1) + "/" + list.Count;
        }

        private void ImagesListCarousel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Position") SetIndex();
        }

        /// <summary>
        /// 删除当前图片，通知上一页
        /// </summary>
        private void OnDelTapped(object sender, EventArgs args)
        {
            int i = imagesListCarousel.Position;
            // Ignores the tap when the position is outside the list.
            if (i < 0 || i >= urls.Count) return;
            urls.RemoveAt(i);
            // Sends a fresh copy so the receiver never shares this page's list.
            MessagingCenter.Send(this, "SendDelImage", urls.ToList());
            if (urls.Count == 0)
            {
                Close();
                return;
            }
            Loadimgs();
            // Stays on the same index, or moves to the new last image; deleting index 2 of 3
            // leaves 2 items and shows index 1.
            imagesListCarousel.Position = Math.Min(i, list.Count - 1);
            SetIndex();
        }

        public void OnBackTapped(object sender, EventArgs args)
        {
            Close();
        }

        private void Close()
        {
            MessagingCenter.Unsubscribe<PreviewImageCell, bool>(this, PreviewImageCell.SwipingEnabled);
            UmengAnalytics.PageEnd("查看大图页");
            // Pops modally only when a modal is open and this page is the root of its own
            // navigation stack; otherwise it pops from the navigation stack.
            if (Navigation.ModalStack.Count > 0 && Navigation.NavigationStack.FirstOrDefault() == this)
                Navigation.PopModalAsync();
            else
                Navigation.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            Close();
            // Returning true suppresses the default back handling, since Close has already popped
            // the page.
            return true;
        }

        /// <summary>
        /// IAnimationPage hooks; nothing happens when an animation starts or finishes.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
    }
}

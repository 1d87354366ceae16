/*
 * Shows one entry of a dynamic feed in a list cell and handles its gestures. Each time the
 * BindingContext changes, the handler casts it to a DynamicMessage and stores it in data. It then
 * rebuilds the avatar, the like count and names, which action areas are visible, and a
 * three-column thumbnail grid. The tap handlers read data and the user captured when the cell is
 * built. Like and unlike go through DClient and patch the labels in place instead of rebinding.
 * Avatar, link, thumbnail and long-press gestures push other pages or a popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AsNum.XFControls;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Logic.Converter;
using ellavio.Logic.Dynamic;
using ellavio.Logic.Utility;
using ellavio.Model.Dynamic;
using ellavio.Model.Server;

namespace ellavio.Pages.Dynamic.Listcell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicMainCell : ViewCell
    {
        private List<string> list = new List<string>();
        /// <summary>
        /// The message currently bound to the cell, set only by the BindingContextChanged handler;
        /// every tap handler reads it.
        /// </summary>
        private DynamicMessage data;
        private DynamicClient DClient = new DynamicClient();
        /// <summary>
        /// Read once when the cell is constructed, so all ownership and like checks use the user
        /// that was logged in at that moment.
        /// </summary>
        private ServerUser user = Logic.UserInfo.GetUser();
        /// <summary>
        /// Collects the full-size image URLs for the thumbnail preview; it is replaced on every
        /// rebind.
        /// </summary>
        private ViewBigImage ViewBigimg = new ViewBigImage();
        public DynamicMainCell()
        {
            InitializeComponent();
            BindingContextChanged += DynamicMainCell_BindingContextChanged;
        }

        private void onTouXimgTapped(object sender, EventArgs args)
        {
            // A uid of -1 marks a message with no user profile behind it (the avatar is set to
            // icon.png for it), so tapping does nothing.
            if (data.uid == -1)
                return;
            // Tapping your own avatar shows an alert instead of opening a profile page.
            if (user.id == data.uid)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert("那是你自己");
                return;
            }
            // The profile page is pushed only when OpenPageVerification accepts its type name; the
            // page receives the poster's uid as its BindingContext.
            if (PageUtility.OpenPageVerification("ellavio.Pages.Chat.ChatOtherInfo"))
            {
                Pages.Chat.ChatOtherInfo one = new Pages.Chat.ChatOtherInfo();
                one.BindingContext = data.uid;
                one.IsFromGroup = true;
                PageUtility.FindPage(this).Navigation.PushAsync(one);
            }
        }

        private void onDeleteTapped(object sender, EventArgs args)
        {
            DelDynamic();
        }

        private async Task DelDynamic()
        {
            // The delete call is sent only when the user picks the confirm button of the dialog;
            // cancelling leaves the message untouched.
            if(await PageUtility.FindPage(this).DisplayAlert("","是否删除动态","删除","取消"))
            {
                DynamicClient dClient = new DynamicClient();
                dClient.DelDynamic(data.id);
            }
        }

        private void OnLinkTapped(object sender, EventArgs args)
        {
            string url = data.link;
            if (data.link.IndexOf("http://") == -1 && data.link.IndexOf("https://") == -1) {
                url = "http://" + url;
            }
            if (PageUtility.OpenPageVerification("ellavio.Pages.Dynamic.DynamicLinkPage"))
            {
                DynamicLinkPage one = new DynamicLinkPage();
                one.BindingContext = url;
                PageUtility.FindPage(this).Navigation.PushAsync(one);
            }
        }

        private void onZanTapped(object sender, EventArgs args)
        {
            if (data == null)
            {
                return;
            }
            zanLayout.IsEnabled = true;
            // The filled heart being visible means the current user has already liked this
            // message, so the tap toggles to unlike; otherwise it likes.
            if (LikeimgFull.IsVisible)
            {
                DelDunamicPraised();
                return;
            }
            AddDunamicPraised();
        }

        private async Task AddDunamicPraised()
        {
            // On status 1 the labels are updated locally from their current text; any other status
            // shows the server's error text as a toast and leaves the icons as they were.
            ServerState ss = await DClient.AddDunamicPraise(user.id, data.id);
            if (ss.status == 1)
            {
                if (user != null)
                {
                    int zc = 0;
                    // When the label already holds a positive count, both the count and the name
                    // list are extended, e.g. "3" becomes "4" and ",name" is appended; an empty or
                    // unparsable label starts over at "1" with just this user's name.
                    if(int.TryParse(zanCountLabel.Text,out zc) && zc > 0)
                    {
                        zanCountLabel.Text = (zc + 1).ToString();
                        zanlistNameLabel.Text += "," + user.name;
                    }
                    else
                    {
                        zanCountLabel.Text = "1";
                        zanlistNameLabel.Text = user.name;
                    }
                }
                LikeimgEmpty.IsVisible = false;
                LikeimgFull.IsVisible = true;
            }
            else
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast(ss.error);
            }
        }

        private async Task DelDunamicPraised()
        {
            // Mirrors AddDunamicPraised: a successful unlike decrements the count, removes the
            // user's name and restores the empty heart.
            ServerState ss = await DClient.DelDunamicPraise(data.id);
            if (ss.status == 1)
            {
                if (user != null)
                {
                    int zc = 0;
                    // If the text does not parse, TryParse leaves zc at 0, which falls into the
                    // branch that clears the names.
                    if (int.TryParse(zanCountLabel.Text, out zc)) {
                        if(zc > 0)
                        {
                            zc--;
                            zanCountLabel.Text = zc.ToString();

                        }
                    }
                    // A count that drops to zero clears the names outright instead of filtering
                    // them.
                    if (zc == 0) {
                        zanlistNameLabel.Text = "";
                    } else {
                        string zanname = zanlistNameLabel.Text;
                        string[] names = zanname.Split(',');
                        zanname = "";
                        for (int i = 0; i < names.Length; i++)
                        {
                            // Rebuilds the list without empty entries and without any entry equal
                            // to the user's name, e.g. "Ann,Bob,Me" for user "Me" becomes
                            // "Ann,Bob," before the trailing comma is trimmed.
                            if(names[i].Length > 0 && names[i] != user.name)
                            {
                                zanname += names[i]+",";
                            }
                        }
                        if (zanname.Last() == ',') {
                            zanname = zanname.Substring(0, zanname.Length-1);
                        }
                        zanlistNameLabel.Text = zanname;
                    }
                }
                LikeimgEmpty.IsVisible = true;
                LikeimgFull.IsVisible = false;
            }
            else
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast(ss.error);
            }
        }

        void DynamicMainCell_BindingContextChanged(System.Object sender, System.EventArgs e)
        {
            // Cells in a list are reused for different items, so every visible element is reset
            // here from the new message; a null context returns early and leaves the previous
            // content in place.
            data = (DynamicMessage)BindingContext;
            if (data == null)
            {
                return;
            }
            int uid = user.id;
            try
            {
                // Converter failures are swallowed, so a bad img value just leaves the previous
                // avatar source in place.
                ImageSource cs = (ImageSource)new ChatImageConverter().Convert(data.img, null, null, null);
                // For a remote image the same converted source is also used as the loading and
                // error placeholder; other sources clear both placeholders.
                if (cs is UriImageSource) {
                    ImageSource indexIcon = (ImageSource)new ChatImageConverter().Convert(data.img, null, null, null);
                    touXimg.LoadingPlaceholder = indexIcon;
                    touXimg.ErrorPlaceholder = indexIcon;
                } else {
                    touXimg.LoadingPlaceholder = null;
                    touXimg.ErrorPlaceholder = null;
                }
                touXimg.Source = cs;
            }
            catch (Exception)
            {

            }
            // Messages without a user (uid -1) always show the bundled app icon, overriding
            // whatever the converter produced.
            if (data.uid == -1)
            {
                touXimg.Source = "icon.png";
            }
            createtimeLabel.Text = TimeUtility.GetDynamicCreatetimee(data.createtime);
            if(data.zanlist != null && data.zanlist.Count > 0)
            {
                zanCountLabel.Text = data.zanlist.Count + "";
                bool isme = false;
                string zanname = "";
                // Joins the likers' rzname values with commas and no trailing comma, e.g. three
                // likers give "A,B,C", while noting whether the current user is among them to pick
                // the heart icon.
                for (int i = 0; i < data.zanlist.Count; i++)
                {
                    if (uid == data.zanlist[i].uid)
                    {
                        isme = true;
                    }
                    if (i == data.zanlist.Count - 1)
                    {
                        zanname += data.zanlist[i].rzname;
                    }
                    else
                    {
                        zanname += data.zanlist[i].rzname+",";
                    }
                }
                zanlistNameLabel.Text = zanname;
                if (isme)
                {
                    LikeimgEmpty.IsVisible = false;
                    LikeimgFull.IsVisible = true;
                }
                else
                {
                    LikeimgEmpty.IsVisible = true;
                    LikeimgFull.IsVisible = false;
                }

            }
            else
            {
                zanCountLabel.Text = "";
                zanlistNameLabel.Text = "";
                LikeimgEmpty.IsVisible = true;
                LikeimgFull.IsVisible = false;
            }
            // Any uid of zero or below hides both the like area and the message area, since there
            // is no user to interact with.
            if(data.uid <= 0)
            {
                zanLayout.IsVisible = false;
                xinLayout.IsVisible = false;
            }
            else
            {
                zanLayout.IsVisible = true;
                xinLayout.IsVisible = true;
            }
            // The delete area is shown only on messages posted by the current user.
            if (uid == data.uid)
            {
                DelteLayout.IsVisible = true;
            }
            else
            {
                DelteLayout.IsVisible = false;
            }
            if(data.link != null && data.link.Length > 0)
            {
                linkLayout.IsVisible = true;
            }
            else
            {
                linkLayout.IsVisible = false;
            }
            // A fresh ViewBigImage keeps URLs from the item this cell previously showed from
            // building up, and the grid is emptied for the same reason.
            ViewBigimg = new ViewBigImage();
            grid.Children.Clear();
            grid.ColumnDefinitions.Clear();
            grid.RowDefinitions.Clear();
            grid.IsVisible = false;
            if (data.imgs != null && data.imgs.Length > 0)
            {
                grid.IsVisible = true;
                // imgs holds '|'-separated entries, each a comma-separated list: the first value
                // is the thumbnail source and the rest are full-size URLs for the preview.
                var imgs = data.imgs.Split('|');
                // Number of rows needed at three thumbnails per row, e.g. 5 entries give ceil(5/3)
                // = 2; only hn - 1 rows get an explicit 80-unit height.
                int hn = (int)Math.Ceiling(imgs.Length / 3.0);
                
                for (int i = 0; i < hn -1; i++)
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80) });
                }
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });

                var tap = new TapGestureRecognizer();
                // A single recognizer is shared by all thumbnails; the sender's ClassId tells
                // which one was tapped, and a ClassId that cannot be parsed falls back to position
                // 0.
                tap.Tapped += (s, args) => {
                    int position = 0;
                    try {
                        position = Convert.ToInt32(((CachedImage)s).ClassId);
                    } catch (Exception) { }
                    ViewBigimg.position = position;
                    if (PageUtility.OpenPageVerification("ellavio.Pages.Dynamic.PreViewImage"))
                    {
                        PreViewImage one = new PreViewImage();
                        one.BindingContext = ViewBigimg;
                        PageUtility.FindPage(this).Navigation.PushAsync(one);
                    }
                };
                int h = 0,j=0;
                for (int i = 0; i < imgs.Length; i++)
                {
                    if (imgs[i].Length > 0) {
                        var imgsize = imgs[i].Split(',');

                        for (int k = 0; k < imgsize.Length; k++) {
                            var pa = imgsize[k];
                            if(k==0){
                                // Grid position follows the entry index, so index 4 lands in
                                // column 1 of row 1; empty entries are skipped but still use up
                                // their slot and index.
                                j = i / 3;
                                h = i % 3;
                                var imageCached = new CachedImage();
                                // ClassId stores the entry index, which the tap handler passes on
                                // as the preview position.
                                imageCached.ClassId = i+"";
                                imageCached.Aspect = Aspect.AspectFill;
                                imageCached.WidthRequest = 80;
                                imageCached.HeightRequest = 80;
                                imageCached.Source = pa;
                                imageCached.LoadingPlaceholder = "newsimgloading.png";
                                imageCached.ErrorPlaceholder = "error.png";
                                imageCached.RetryCount = 0;
                                imageCached.DownsampleToViewSize = true;
                                imageCached.DownsampleWidth = 80;
                                grid.Children.Add(imageCached, h, j);
                                imageCached.GestureRecognizers.Add(tap);
                            } else {
                                // Every value after the first in an entry goes into the shared
                                // preview URL list in order, across all entries.
                                ViewBigimg.urls.Add(pa);
                            }
                        }
                    }
                }
            }
        }

        private void ContentLabel_LongPressing(object sender, MR.Gestures.LongPressEventArgs e)
        {
            PopupPage popup = new DynamicPopupPage();
            string copyText = contentLabel.Text;
            // The popup receives the visible text, followed by a space and the link when the
            // message has one.
            if(data != null && data.link != null && data.link.Length > 0)
            {
                copyText+=" "+ data.link;
            }
            popup.BindingContext = copyText;
            PageUtility.FindPage(this).Navigation.PushPopupAsync(popup);
        }
    }
}

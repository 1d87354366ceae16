/*
 * Renders one dynamic message in a list cell. Each time the binding context changes, it fills the
 * like count and liker names and shows or hides the like, message, delete and link areas. It also
 * lays out the message's thumbnails in a three-column grid. The data field set there is what the
 * tap handlers read. Tapping like adds or removes a praise through DynamicClient and then patches
 * the labels in place rather than rebinding. Other taps open a link page, an image preview or a
 * delete prompt, and a long press on the content opens a popup with its text.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using ellavio.Logic.Utility;

namespace ellavio.Pages.Dynamic.Listcell {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class PersonDynamicCell : global::Xamarin.Forms.ViewCell {
        
        /// <summary>
        /// The bound message, reassigned on every binding change and read by every tap handler.
        /// </summary>
        private global::ellavio.Model.Dynamic.DynamicMessage data;

        List<string> list = new List<string>();
        ellavio.Logic.Dynamic.DynamicClient DClient = new ellavio.Logic.Dynamic.DynamicClient();
        /// <summary>
        /// Fetched once when the cell is built, so every binding of this cell instance compares
        /// likes and ownership against this same user.
        /// </summary>
        Model.Server.ServerUser user = ellavio.Logic.UserInfo.GetUser();
        /// <summary>
        /// Carries the full-size image URLs and the tapped index to the preview page. It is
        /// replaced on each binding so a recycled cell does not keep URLs from an earlier message.
        /// </summary>
        ellavio.Model.Dynamic.ViewBigImage ViewBigimg = new ellavio.Model.Dynamic.ViewBigImage();
        public PersonDynamicCell()
        {
            InitializeComponent();

            // Cells are filled from the handler rather than the constructor, because the context
            // arrives, and may change, after construction.
            this.BindingContextChanged += PersonDynamicCell_BindingContextChanged;
        }

        void onDeleteTapped(object sender, EventArgs args)
        {
            DelDynamic();
        }
        async void DelDynamic()
        {
            // The answer is true only when the "删除" button is chosen.
            var answer = await ellavio.Logic.Utility.PageUtility.FindPage(this).DisplayAlert("", "是否删除动态", "删除", "取消");
            if (answer)
            {
                ellavio.Logic.Dynamic.DynamicClient DClient = new ellavio.Logic.Dynamic.DynamicClient();
                // The call is not awaited, and the cell's own view is left unchanged here.
                DClient.DelDynamic(data.id);
            }
        }
        void OnLinkTapped(object sender, EventArgs args)
        {
            string url = data.link;
            if (data.link.IndexOf("http://") == -1 && data.link.IndexOf("https://") == -1)
            {
                url = "http://" + url;
            }

            // The page is built and pushed only when OpenPageVerification returns true for this
            // page type name.
            if (ellavio.Logic.Utility.PageUtility.OpenPageVerification("ellavio.Pages.Dynamic.DynamicLinkPage"))
            {
                ellavio.Pages.Dynamic.DynamicLinkPage page = new ellavio.Pages.Dynamic.DynamicLinkPage();
                page.BindingContext = url;
                PageUtility.FindPage(this).Navigation.PushAsync(page);
            }

        }

        void onZanTapped(object sender, EventArgs args)
        {
            if (data == null)
            {
                return;
            }
            zanLayout.IsEnabled = true;

            // The filled icon stands for "current user already liked", so a tap toggles. Neither
            // call is awaited, so the handler returns before the server replies.
            if (LikeimgFull.IsVisible)
            {
                DelDunamicPraised();
            }
            else
            {
                AddDunamicPraised();
            }
        }
        async Task AddDunamicPraised()

        {
            var state = await DClient.AddDunamicPraise(user.id, data.id);

            // A status of 1 means the server accepted the praise; anything else shows the server's
            // error text as a toast and leaves the labels as they were.
            if (state.status == 1)
            {
                if (user != null)
                {
                    int count = 0;
                    // A positive count means names are already listed, so the new name is appended
                    // after a comma: "3" with "A,B,C" becomes "4" with "A,B,C,Me". An empty or
                    // zero count starts the list fresh.
                    if (Int32.TryParse(this.zanCountLabel.Text, out count) && count > 0)
                    {
                        this.zanCountLabel.Text = (count + 1).ToString();
                        zanlistNameLabel.Text += "," + user.name;
                    }
                    else
                    {
                        this.zanCountLabel.Text = "1";
                        zanlistNameLabel.Text = user.name;
                    }
                }
                //赞图标变化
                LikeimgEmpty.IsVisible = false;
                LikeimgFull.IsVisible = true;
            }
            else
            {

                Acr.UserDialogs.UserDialogs.Instance.Toast(state.error);

            }
        }

        async Task DelDunamicPraised()

        {
            var state = await DClient.DelDunamicPraise(data.id);

            if (state.status == 1)
            {
                //减少赞
                if (user != null)
                {
                    int count = 0;
                    // A non-numeric label leaves count at 0, which then clears the names below.
                    if (Int32.TryParse(this.zanCountLabel.Text, out count))
                    {
                        if (count > 0)
                        {
                            count -= 1;
                            this.zanCountLabel.Text = count.ToString();
                        }
                    }

                    // When the last like is removed, the name list is emptied instead of being
                    // filtered.
                    if (count == 0)
                    {
                        zanlistNameLabel.Text = "";
                    }
                    else
                    {
                        string name = zanlistNameLabel.Text;
                        // Rebuilds the list without every entry equal to the user's name and
                        // without empty entries. For example, "A,Me,B" becomes "A,B,", and the
                        // trailing comma is then cut to give "A,B".
                        string[] arrayName = name.Split(',');
                        name = "";
                        for (int i = 0; i < arrayName.Length; i++)
                        {
                            if (arrayName[i].Length > 0 && arrayName[i] != user.name)
                            {
                                name += arrayName[i] + ",";
                            }

                        }
                        if (name.Length > 0 && name.Last() == ',')
                        {
                            name = name.Substring(0, name.Length - 1);
                        }
                        zanlistNameLabel.Text = name;
                    }

                }
                //赞图标变化
                LikeimgEmpty.IsVisible = true;
                LikeimgFull.IsVisible = false;
            }
            else
            {

                Acr.UserDialogs.UserDialogs.Instance.Toast(state.error);

            }
        }


        void PersonDynamicCell_BindingContextChanged(object sender, EventArgs e)
        {
            // The cast throws if the context is anything other than a DynamicMessage; a null
            // context leaves the previous content on screen.
            data = (ellavio.Model.Dynamic.DynamicMessage)this.BindingContext;
            if (data == null)
            {
                return;
            }

            int uid = user.id;

            createtimeLabel.Text = ellavio.Logic.Utility.TimeUtility.GetDynamicCreatetimee(data.createtime);


            //点赞
            if (data.zanlist != null && data.zanlist.Count > 0)
            {
                zanCountLabel.Text = data.zanlist.Count+"";

                bool Iszan = false;
                string zanlistName = "";

                // Joins the rznames with commas and no trailing comma, while setting Iszan if any
                // entry's uid matches the current user.
                for (int i = 0; i < data.zanlist.Count; i++)
                {
                    if (uid == data.zanlist[i].uid)
                    {
                        Iszan = true;
                    }

                    if (i == data.zanlist.Count - 1)
                    {
                        zanlistName += data.zanlist[i].rzname;
                    }
                    else
                    {
                        zanlistName +=data.zanlist[i].rzname + ",";
                    }
                }
                zanlistNameLabel.Text = zanlistName;

                if (Iszan)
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
                // An empty count here is what makes AddDunamicPraised start at "1" instead of
                // incrementing.
                zanCountLabel.Text = "";
                zanlistNameLabel.Text = "";
                LikeimgEmpty.IsVisible = true;
                LikeimgFull.IsVisible = false;
            }
            //用户为空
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


            //只显示自己发动态
            if (uid == data.uid)
            {

                DelteLayout.IsVisible = true;
            }
            else
            {
                DelteLayout.IsVisible = false;
            }

            //网站链接
            if (data.link != null && data.link.Length > 0)
            {
                linkLayout.IsVisible = true;
            }
            else
            {
                linkLayout.IsVisible = false;
            }
               

            // A recycled cell would otherwise keep the previous message's thumbnails and row
            // layout.
            grid.Children.Clear();
            grid.ColumnDefinitions.Clear();
            grid.RowDefinitions.Clear();
            grid.IsVisible = false;
            ViewBigimg = new ellavio.Model.Dynamic.ViewBigImage();

            if (data.imgs != null && data.imgs.Length > 0)
            {
                grid.IsVisible = true;

                // Entries are separated by '|', and each entry is a comma list. Its first part
                // becomes a thumbnail in the grid; any further parts go to the preview URLs. Five
                // entries give ceil(5/3) = 2, so the loop adds one explicit 80-high row.
                string[] imgArry = data.imgs.Split('|');
                int count = (int)Math.Ceiling(imgArry.Length / 3.0);
               
                for (int i = 0; i < count - 1 ; i++)
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = 80 });

                }
              
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 80 });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 80 });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 80 });

                var tapGestureRecognizer = new TapGestureRecognizer();
                // One recognizer is shared by all thumbnails; each image's ClassId holds its entry
                // index, which tells the taps apart.
                tapGestureRecognizer.Tapped += (s, args) =>
                {
                    int position = 0;
                    try
                    {
                        // If ClassId cannot be parsed, the exception is swallowed and position
                        // stays 0.
                        position = Convert.ToInt32(((FFImageLoading.Forms.CachedImage)s).ClassId);
                    }
                    catch (Exception ex)
                    {

                    }
                    ViewBigimg.position = position;

                    // The preview reuses the same ViewBigimg object, so it sees every URL gathered
                    // for this binding.
                    if (ellavio.Logic.Utility.PageUtility.OpenPageVerification("ellavio.Pages.Dynamic.PreViewImage")) { 
                        ellavio.Pages.Dynamic.PreViewImage preview = new ellavio.Pages.Dynamic.PreViewImage();
                        preview.BindingContext = ViewBigimg;
                        PageUtility.FindPage(this).Navigation.PushAsync(preview);
                    }
                    
                };


                int row = 0;
                int column = 0;
               
                for (int i = 0; i < imgArry.Length; i++)
                {
                    if (imgArry[i].Length > 0)
                    {

                        string[] tempimgArry = imgArry[i].Split(',');
                        for (int j = 0; j < tempimgArry.Length; j++)
                        {
                            string imgurl = tempimgArry[j];
                            if (j == 0)
                            {
                                // Placement uses the raw entry index, so an empty entry still uses
                                // up a slot and leaves that grid cell blank. Index 4, for example,
                                // lands at row 1, column 1.
                                row = i / 3;
                                column = i % 3;

                                var img = new FFImageLoading.Forms.CachedImage { ClassId = i + "", Aspect = Aspect.AspectFill, WidthRequest = 80, HeightRequest = 80, Source = imgurl, LoadingPlaceholder = "newsimgloading.png", ErrorPlaceholder = "error.png", RetryCount = 0, DownsampleToViewSize = true, DownsampleWidth = 80 };
                                grid.Children.Add(img, column, row);
                                img.GestureRecognizers.Add(tapGestureRecognizer);
                            }
                            else
                            {
                                // Only parts after the first are added, so an entry with a single
                                // URL adds nothing to the preview list.
                                ViewBigimg.urls.Add(imgurl);
                            }
                        }
                    }
                }
            }

        }


        void ContentLabel_LongPressing(object sender, MR.Gestures.LongPressEventArgs e)
        {
            // The popup receives the label's displayed text as its binding context, not the
            // message object.
            PopupPage popup = new DynamicPopupPage();
            popup.BindingContext = contentLabel.Text;
            PageUtility.FindPage(this).Navigation.PushPopupAsync(popup);
        }
    }
}
#pragma warning restore 1591

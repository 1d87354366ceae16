/*
 * Lets the user compose and publish a post with at most 140 characters of text, an optional link
 * and at most nine images, shown in a fixed grid of nine cells. Images arrive in three ways:
 * through the binding context, through an ImagesSelected message carrying local paths, or from a
 * saved draft. Uploaded images yield a comma-separated result that is split into a key and a
 * display value. These pairs are kept in Listimg in slot order. ShowImage picks its cell from
 * Listimg.Count, so each Add has to come before its ShowImage call. Leaving the page saves a draft
 * and drops the message subscriptions; publishing joins the pairs into one string and clears the
 * draft.
 */
namespace ellavio.Pages.Dynamic {
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Linq;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class DynamicPublish : global::Xamarin.Forms.ContentPage, global::FormsControls.Base.IAnimationPage {
        
        /// <summary>
        /// Compared with MemoryCacheUtility.SelectImagePageName so that only the page that set it
        /// acts on an ImagesSelected message.
        /// </summary>
        public const string pageName = "ellavio.Pages.Dynamic.DynamicPublish";
        
        /// <summary>
        /// Identifier passed to OpenPageVerification before the gallery is opened.
        /// </summary>
        public const string _ImageSelectPageName = "imageSelectPageName";
        
        /// <summary>
        /// True while UpLoadImage runs; both back handlers refuse to leave the page while it is
        /// set.
        /// </summary>
        private bool isUploadImageing;
        
        /// <summary>
        /// Maps the second part of an upload result (the key, which is what the preview page lists
        /// and sends back) to the first part (the value given to the grid image as its Source).
        /// Enumeration order is used as grid slot order throughout, and Count is capped at nine by
        /// every adding path.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> Listimg;
        
        public global::FormsControls.Base.IPageAnimation PageAnimation {
            get;
        }
        
        public DynamicPublish() {
            this.Listimg = new System.Collections.Generic.Dictionary<string, string>();
            // Gives the page a short push animation that slides in from the bottom.
            FormsControls.Base.PushPageAnimation pushPageAnimation = new FormsControls.Base.PushPageAnimation();
            pushPageAnimation.Duration = FormsControls.Base.AnimationDuration.Short;
            pushPageAnimation.Subtype = FormsControls.Base.AnimationSubtype.FromBottom;
            this.PageAnimation = pushPageAnimation;
            // Must run before the handlers below are attached, because the named controls are
            // created here.
            this.InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            this.LinkEntry.TextChanged += new System.EventHandler<Xamarin.Forms.TextChangedEventArgs>(this.LinkEntry_TextChanged);
            this.LinkEntry.Focused += new System.EventHandler<Xamarin.Forms.FocusEventArgs>(this.LinkEntry_Focused);
            this.LinkEntry.Unfocused += new System.EventHandler<Xamarin.Forms.FocusEventArgs>(this.LinkEntry_Unfocused);
            this.ContentEditor.TextChanged += new System.EventHandler<Xamarin.Forms.TextChangedEventArgs>(this.ContentEditor_TextChanged);
            // Listimg must already exist here, since restoring a draft adds to it. The method has
            // no await, so the restore finishes before the constructor goes on.
            this.LoadPublishCache();
            this.BindingContextChanged += new System.EventHandler(this.DynamicPublish_BindingContextChanged);
            Xamarin.Forms.MessagingCenter.Subscribe<PreViewImage, System.Collections.Generic.List<string>>(this, "SendDelImage", this.ViewimgChanged, null);
            ellavio.DS.DSHelper.UmengAnalytics.PageStart("发表动态页");
            // Removing any earlier ImagesSelected subscription held on Application.Current keeps a
            // previous instance of this page from also receiving the selection.
            Xamarin.Forms.MessagingCenter.Unsubscribe<Xamarin.Forms.Application, System.Collections.Generic.List<string>>(Xamarin.Forms.Application.Current, "ImagesSelected");
            Xamarin.Forms.MessagingCenter.Subscribe<Xamarin.Forms.Application, System.Collections.Generic.List<string>>(Xamarin.Forms.Application.Current, "ImagesSelected", delegate(Xamarin.Forms.Application sender, System.Collections.Generic.List<string> images) {
                    // SelectImagePageName is set in OnAppearing, so a selection is uploaded only
                    // while this page type is the one that asked for images.
                    if ((ellavio.Logic.Utility.MemoryCacheUtility.SelectImagePageName == DynamicPublish.pageName)) {
                        this.UpLoadImage(images);
                    }
                }, null);
            Xamarin.Forms.MessagingCenter.Subscribe<Xamarin.Forms.Application>(Xamarin.Forms.Application.Current, "ImagesCanel", delegate(Xamarin.Forms.Application sender) {
                }, null);
        }
        
        protected override void OnAppearing() {
            base.OnAppearing();
            // Claims the shared image selection for this page each time it becomes visible,
            // including when it returns from the gallery or the preview.
            ellavio.Logic.Utility.MemoryCacheUtility.SelectImagePageName = DynamicPublish.pageName;
        }
        
        /// <summary>
        /// The binding context is a string: a single part is a local path that still has to be
        /// uploaded, while "value,key" is an already uploaded image added as is. Nothing happens
        /// once nine images are held.
        /// </summary>
        private void DynamicPublish_BindingContextChanged(object sender, System.EventArgs e) {
            string imgid = ((string)(this.BindingContext));
            if (((imgid != null) 
                        && (imgid.Length > 0))) {
                if ((this.Listimg.Count < 9)) {
                    string[] imgs = imgid.Split(',');
                    if ((imgs.Length == 1)) {
                        this.UpLoadOneImage(imgs[0]);
                        return;
                    }

                    // Keys identify images, so a key that is already present is not added a second
                    // time.
                    if (this.Listimg.ContainsKey(imgs[1])) {
                        Acr.UserDialogs.UserDialogs.Instance.Toast("图片已存在列表中", default(System.Nullable<System.TimeSpan>));
                    }
                    else {
                        this.Listimg.Add(imgs[1], imgs[0]);
                    }

                    this.ShowImage(imgs[0]);
                    return;
                }

                Acr.UserDialogs.UserDialogs.Instance.Toast("最多能上传9张图片", default(System.Nullable<System.TimeSpan>));
            }
        }
        
        /// <summary>
        /// The cached draft is a JObject whose "content" and "link" properties hold the text. Those
        /// two are removed first so that every property left is an image key/value pair, which is
        /// added and shown in stored order. Any exception is swallowed and leaves whatever had been
        /// restored up to that point.
        /// </summary>
        private async System.Threading.Tasks.Task LoadPublishCache() {
            ellavio.Logic.Dynamic.DynamicDataCache cache = new ellavio.Logic.Dynamic.DynamicDataCache();
            Newtonsoft.Json.Linq.JObject pub = cache.GetPubilsh();
            try {
                string content = pub["content"].ToString();
                string link = pub["link"].ToString();
                if ((content != null)) {
                    pub.Remove("content");
                    this.ContentEditor.Text = content;
                }

                if ((link != null)) {
                    pub.Remove("link");
                    this.LinkEntry.Text = link;
                }

                foreach (var item in pub) {
                    this.Listimg.Add(item.Key, item.Value.ToString());
                    this.ShowImage(item.Value.ToString());
                }
            }
            catch (System.Exception ) {
            }
        }
        
        private void ContentEditor_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e) {
            if (((this.ContentEditor.Text != null) 
                        && (this.ContentEditor.Text.Length > 140))) {
                // Setting Text raises TextChanged again, but the length is then exactly 140, so
                // the truncation does not repeat.
                this.ContentEditor.Text = this.ContentEditor.Text.Substring(0, 140);
                Acr.UserDialogs.UserDialogs.Instance.Toast("发布动态文字不能超140字", default(System.Nullable<System.TimeSpan>));
            }
        }
        
        /// <summary>
        /// Receives the image keys that remain after the preview page deletes some. An empty list
        /// resets all nine cells and hides every cell except the first, which stays visible as the
        /// add cell.
        /// </summary>
        private void ViewimgChanged(PreViewImage arg1, System.Collections.Generic.List<string> list) {
            if ((list.Count == 0)) {
                this.Listimg.Clear();
                this.Grid00img.Source = "addimg.png";
                this.Grid01img.Source = "addimg.png";
                this.Grid02img.Source = "addimg.png";
                this.Grid03img.Source = "addimg.png";
                this.Grid10img.Source = "addimg.png";
                this.Grid11img.Source = "addimg.png";
                this.Grid12img.Source = "addimg.png";
                this.Grid13img.Source = "addimg.png";
                this.Grid20img.Source = "addimg.png";
                ((Xamarin.Forms.StackLayout)(this.Grid01img.Parent)).IsVisible = false;
                ((Xamarin.Forms.StackLayout)(this.Grid02img.Parent)).IsVisible = false;
                ((Xamarin.Forms.StackLayout)(this.Grid03img.Parent)).IsVisible = false;
                ((Xamarin.Forms.StackLayout)(this.Grid10img.Parent)).IsVisible = false;
                ((Xamarin.Forms.StackLayout)(this.Grid11img.Parent)).IsVisible = false;
                ((Xamarin.Forms.StackLayout)(this.Grid12img.Parent)).IsVisible = false;
                ((Xamarin.Forms.StackLayout)(this.Grid13img.Parent)).IsVisible = false;
                ((Xamarin.Forms.StackLayout)(this.Grid20img.Parent)).IsVisible = false;
                return;
            }

            // Acts only when images were removed. A list of equal or greater length leaves the
            // grid untouched.
            if ((list.Count < this.Listimg.Count)) {
                this.Grid00img.Source = "addimg.png";
                this.Grid01img.Source = "addimg.png";
                this.Grid02img.Source = "addimg.png";
                this.Grid03img.Source = "addimg.png";
                this.Grid10img.Source = "addimg.png";
                this.Grid11img.Source = "addimg.png";
                this.Grid12img.Source = "addimg.png";
                this.Grid13img.Source = "addimg.png";
                this.Grid20img.Source = "addimg.png";
                ((Xamarin.Forms.StackLayout)(this.Grid01img.Parent)).IsVisible = false;
                ((Xamarin.Forms.StackLayout)(this.Grid02img.Parent)).IsVisible = false;
                ((Xamarin.Forms.StackLayout)(this.Grid03img.Parent)).IsVisible = false;
                ((Xamarin.Forms.StackLayout)(this.Grid10img.Parent)).IsVisible = false;
                ((Xamarin.Forms.StackLayout)(this.Grid11img.Parent)).IsVisible = false;
                ((Xamarin.Forms.StackLayout)(this.Grid12img.Parent)).IsVisible = false;
                ((Xamarin.Forms.StackLayout)(this.Grid13img.Parent)).IsVisible = false;
                ((Xamarin.Forms.StackLayout)(this.Grid20img.Parent)).IsVisible = false;
                // Copies the pairs before Listimg is cleared, so that each remaining key can still
                // be looked up for its value.
                System.Collections.Generic.Dictionary<string, string> dic = new System.Collections.Generic.Dictionary<string, string>();
                for (int i = 0; (i 
                            < this.Listimg.Count); i = (i + 1)) {
                    dic.Add(this.Listimg.ElementAt(i).Key, this.Listimg.ElementAt(i).Value);
                }

                this.Listimg.Clear();
                // Re-adding in the order of the received list makes ShowImage refill the cells
                // from slot 0. For example, if keys A, B and C remain as A and C, then A goes to
                // Grid00 and C to Grid01, and the Grid02 cell is shown as the next add cell.
                for (int i = 0; (i 
                            < list.Count); i = (i + 1)) {
                    string str = dic[list[i]];
                    this.Listimg.Add(list[i], str);
                    this.ShowImage(str);
                }
            }
        }
        
        /// <summary>
        /// On status 1, ClosePage first saves the draft and unsubscribes; ClearPublish must come
        /// after it to erase that draft. On failure the error is shown and the button disabled by
        /// onAddDynacimTapped is enabled again.
        /// </summary>
        private async System.Threading.Tasks.Task AddDynamic(string upurl) {
            ellavio.Logic.Dynamic.DynamicClient client = new ellavio.Logic.Dynamic.DynamicClient();
            ellavio.Model.Dynamic.DynamicStateModel response = await client.AddDynamic(ellavio.Logic.UserInfo.GetUserId(), this.ContentEditor.Text, upurl, this.LinkEntry.Text);
            if ((response.status == 1)) {
                ellavio.Logic.Dynamic.DynamicDataCache cache = new ellavio.Logic.Dynamic.DynamicDataCache();
                this.ClosePage();
                cache.ClearPublish();
                Acr.UserDialogs.UserDialogs.Instance.Toast("发布动态成功", default(System.Nullable<System.TimeSpan>));
                Navigation.PopAsync(true);
                return;
            }
            else {
                Acr.UserDialogs.UserDialogs.Instance.Toast(response.error, default(System.Nullable<System.TimeSpan>));
                this.AddDynamciBut.IsEnabled = true;
            }
        }
        
        /// <summary>
        /// Shows a loading overlay for one local path. On success the returned "value,key" string
        /// is split and stored the same way as the other paths.
        /// </summary>
        private async System.Threading.Tasks.Task UpLoadOneImage(string path) {
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading("正在上传图片...", default(System.Nullable<Acr.UserDialogs.MaskType>));
            ellavio.Model.local.FileModel fc = await ellavio.Logic.Utility.FileUpLoadUtility.FileUpLoad(path, " vallezo_dynamic");
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            if (fc.state) {
                string[] imgs = fc.filePath.Split(',');
                this.Listimg.Add(imgs[1], imgs[0]);
                this.ShowImage(imgs[0]);
            }
            else {
                Acr.UserDialogs.UserDialogs.Instance.Toast(fc.mess, default(System.Nullable<System.TimeSpan>));
            }
        }
        
        private void LinkEntry_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e) {
            this.LayoutClear.IsVisible = false;
        }
        
        private void LinkEntry_Focused(object sender, Xamarin.Forms.FocusEventArgs e) {
            // Shows the clear button on focus only when the link already has text. Unfocus always
            // hides it.
            if ((this.LinkEntry.Text.Length > 0)) {
                this.LayoutClear.IsVisible = true;
            }
        }
        
        private void LinkEntry_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e) {
            if ((this.LinkEntry.Text.Length > 0)) {
                this.LayoutClear.IsVisible = true;
                return;
            }

            this.LayoutClear.IsVisible = false;
        }
        
        /// <summary>
        /// Checks, in order, that the network is reachable, that content is not empty and that a
        /// non-empty link passes IsUrl. It then builds the image string and submits.
        /// </summary>
        private void onAddDynacimTapped(object sender, System.EventArgs args) {
            if ((ellavio.Logic.Utility.NetworkUtility.InternetConnectionStatus() == ellavio.Model.Network.NetworkStatus.NotReachable)) {
                Acr.UserDialogs.UserDialogs.Instance.Toast("请先打开您的网络", default(System.Nullable<System.TimeSpan>));
                return;
            }

            if ((this.ContentEditor.Text.Length == 0)) {
                Acr.UserDialogs.UserDialogs.Instance.Toast("请输入内容", default(System.Nullable<System.TimeSpan>));
                return;
            }

            if (((this.LinkEntry.Text.Length > 0) 
                        && (ellavio.Logic.Utility.MyRegex.IsUrl(this.LinkEntry.Text) == false))) {
                Acr.UserDialogs.UserDialogs.Instance.Toast("请输入正确的链接", default(System.Nullable<System.TimeSpan>));
                return;
            }

            string imgPath = "";
            if ((this.Listimg.Count > 0)) {
                // Each pair is written back as "value,key", and pairs are joined with "|". For
                // example, entries k1→v1 and k2→v2 give "v1,k1|v2,k2". With no images the string
                // stays empty.
                imgPath = (this.Listimg.First().Value + ("," + this.Listimg.First().Key));
                for (int i = 1; (i 
                            < this.Listimg.Count); i = (i + 1)) {
                    imgPath = (imgPath + ("|" 
                                    + (this.Listimg.ElementAt(i).Value + ("," + this.Listimg.ElementAt(i).Key))));
                }
            }

            // Disabled until AddDynamic reports a failure, which prevents a second submission
            // while the request is in flight.
            this.AddDynamciBut.IsEnabled = false;
            this.AddDynamic(imgPath);
        }
        
        private void onClearTapped(object sender, System.EventArgs args) {
            this.LinkEntry.Text = "";
        }
        
        private async void OnGridTapped(object sender, System.EventArgs args) {
            // Each cell's ClassId holds its slot number, from 0 to 8.
            int position = Convert.ToInt32(((Xamarin.Forms.StackLayout)(sender)).ClassId);
            if ((this.Listimg.Count == 0)) {
                if (ellavio.Logic.Utility.PageUtility.OpenPageVerification(DynamicPublish._ImageSelectPageName)) {
                    this.PickPhotoAction(9);
                }

                return;
            }

            if ((this.Listimg.Count > 0)) {
                // The cell at index Count is the visible add cell. For example, with three images,
                // tapping slot 3 opens the gallery for 9 − 3 = 6 more.
                if ((this.Listimg.Count == position)) {
                    if (ellavio.Logic.Utility.PageUtility.OpenPageVerification(DynamicPublish._ImageSelectPageName)) {
                        this.PickPhotoAction((9 - this.Listimg.Count));
                    }

                    return;
                }

                // Tapping a filled cell opens the preview at that slot, with the keys in slot
                // order and deletion enabled; deletions come back through SendDelImage.
                ellavio.Model.Dynamic.ViewBigImage viewimgmodel = new ellavio.Model.Dynamic.ViewBigImage();
                viewimgmodel.position = position;
                viewimgmodel.ShowDel = true;
                for (int i = 0; (i 
                            < this.Listimg.Count); i = (i + 1)) {
                    viewimgmodel.urls.Add(this.Listimg.ElementAt(i).Key);
                }

                if (ellavio.Logic.Utility.PageUtility.OpenPageVerification("ellavio.Pages.Dynamic.PreViewImage")) {
                    PreViewImage pvi = new PreViewImage();
                    pvi.BindingContext = viewimgmodel;
                    this.Navigation.PushAsync(pvi);
                }
            }
        }
        
        private void ShowImage(string img) {
            // The slot is the index of the entry just added, so Add must run first. Example: after
            // the third Add, Count is 3 and slot is 2, so Grid02img gets the image and the Grid03
            // cell becomes visible as the next add cell. The ninth slot reveals no further cell.
            int slot = (this.Listimg.Count - 1);
            if ((slot == 0)) {
                this.Grid00img.Source = img;
                ((Xamarin.Forms.StackLayout)(this.Grid01img.Parent)).IsVisible = true;
            }
            else if ((slot == 1)) {
                this.Grid01img.Source = img;
                ((Xamarin.Forms.StackLayout)(this.Grid02img.Parent)).IsVisible = true;
            }
            else if ((slot == 2)) {
                this.Grid02img.Source = img;
                ((Xamarin.Forms.StackLayout)(this.Grid03img.Parent)).IsVisible = true;
            }
            else if ((slot == 3)) {
                this.Grid03img.Source = img;
                ((Xamarin.Forms.StackLayout)(this.Grid10img.Parent)).IsVisible = true;
            }
            else if ((slot == 4)) {
                this.Grid10img.Source = img;
                ((Xamarin.Forms.StackLayout)(this.Grid11img.Parent)).IsVisible = true;
            }
            else if ((slot == 5)) {
                this.Grid11img.Source = img;
                ((Xamarin.Forms.StackLayout)(this.Grid12img.Parent)).IsVisible = true;
            }
            else if ((slot == 6)) {
                this.Grid12img.Source = img;
                ((Xamarin.Forms.StackLayout)(this.Grid13img.Parent)).IsVisible = true;
            }
            else if ((slot == 7)) {
                this.Grid13img.Source = img;
                ((Xamarin.Forms.StackLayout)(this.Grid20img.Parent)).IsVisible = true;
            }
            else if ((slot == 8)) {
                this.Grid20img.Source = img;
            }
        }
        
        private async void PickPhotoAction(int imagesCount) {
            await this.SelectImage(imagesCount);
        }
        
        private async System.Threading.Tasks.Task SelectImage(int n) {
            // The media plugin must be initialized before its capability flags are read.
            await Plugin.Media.CrossMedia.Current.Initialize();
            if ((!Plugin.Media.CrossMedia.Current.IsPickPhotoSupported || !Plugin.Media.CrossMedia.Current.IsPickVideoSupported)) {
                this.DisplayAlert("No Camera", ":( No camera available.", "OK");
                return;
            }

            ellavio.Logic.Utility.MemoryCacheUtility.Add("ANDROIDSENDIMAGE", true);
            // n caps how many images the gallery may return, which keeps the total at or below
            // nine.
            ellavio.DS.DSHelper.MediaService.OpenGallery(n);
        }
        
        private async System.Threading.Tasks.Task UpLoadImage(System.Collections.Generic.List<string> uploadimglist) {
            int notImagecount = this.Listimg.Count;
            int error = 0;
            this.isUploadImageing = true;
            int count = 0;
            try {
                // Caps the batch at the free slots. For example, with 7 images held and 5
                // selected, count becomes 9 − 7 = 2 and the rest are ignored.
                if (((uploadimglist.Count + notImagecount) 
                            > 9)) {
                    count = (9 - notImagecount);
                }
                else {
                    count = uploadimglist.Count;
                }

                for (int i = 0; (i < count); i = (i + 1)) {
                    if ((this.Listimg.Count >= 9)) {
                        break;
                    }

                    // A null path counts as a failure but does not stop the rest of the batch.
                    if ((uploadimglist[i] == null)) {
                        error = (error + 1);
                        continue;
                    }

                    // The image is downsampled, written as a JPEG at quality 50 under external
                    // storage with a name taken from the current Unix seconds, and that file is
                    // what gets uploaded.
                    Android.Graphics.Bitmap bitmap = getSmallBitmap(uploadimglist[i]);
                    string sdCardPath = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
                    TimeSpan t = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0));
                    string fileName = Convert.ToInt64(t.TotalSeconds).ToString();
                    string filepath = System.IO.Path.Combine(sdCardPath, (fileName + "test.png"));
                    var stream = new System.IO.FileStream(filepath, System.IO.FileMode.Create);
                    bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 50, stream);
                    stream.Close();
                    ellavio.Model.local.FileModel fc = await ellavio.Logic.Utility.FileUpLoadUtility.FileUpLoad(filepath, "vallezo_dynamic");
                    if (fc.state) {
                        string[] uploadimg = fc.filePath.Split(',');
                        // A duplicate key is reported and skipped without counting as an error.
                        if (this.Listimg.ContainsKey(uploadimg[1])) {
                            Acr.UserDialogs.UserDialogs.Instance.Toast("图片已存在列表中", default(System.Nullable<System.TimeSpan>));
                            continue;
                        }

                        this.Listimg.Add(uploadimg[1], uploadimg[0]);
                        this.ShowImage(uploadimg[0]);
                        continue;
                    }

                    error = (error + 1);
                }

                this.isUploadImageing = false;
                // The summary takes count minus error as the number of successes. For example, a
                // count of 4 with 1 error reports 3 succeeded and 1 failed.
                if ((error == 0)) {
                    Acr.UserDialogs.UserDialogs.Instance.Toast(("上传成功" 
                                    + (count + "张")), default(System.Nullable<System.TimeSpan>));
                }
                else {
                    Acr.UserDialogs.UserDialogs.Instance.Toast(("上传成功" 
                                    + ((count - error) 
                                    + ("张,失败" 
                                    + (error + "张")))), default(System.Nullable<System.TimeSpan>));
                }
            }
            catch (System.Exception ) {
                // Clears the flag so the user can leave the page again after an unexpected
                // exception.
                this.isUploadImageing = false;
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
        }
        
        /// <summary>
        /// Decodes twice. The first pass, with InJustDecodeBounds set, only fills OutWidth and
        /// OutHeight. The second pass decodes the pixels with the sample size computed from those
        /// bounds against 480×800.
        /// </summary>
        public static Android.Graphics.Bitmap getSmallBitmap(string filePath) {
            Android.Graphics.BitmapFactory.Options options = new Android.Graphics.BitmapFactory.Options();
            options.InJustDecodeBounds = true;
            Android.Graphics.BitmapFactory.DecodeFile(filePath, options);
            options.InSampleSize = DynamicPublish.calculateInSampleSize(options, 480, 800);
            options.InJustDecodeBounds = false;
            return Android.Graphics.BitmapFactory.DecodeFile(filePath, options);
        }
        
        /// <summary>
        /// Returns 1 when both sides fit. Otherwise it takes the smaller of the rounded height and
        /// width ratios, so the larger side is not shrunk past its target. Example: 3000×4000 gives
        /// a width ratio of round(6.25) = 6 and a height ratio of round(5.0) = 5, so 5 is used.
        /// </summary>
        public static int calculateInSampleSize(Android.Graphics.BitmapFactory.Options options, int reqWidth, int reqHeight) {
            int height = options.OutHeight;
            int width = options.OutWidth;
            int inSampleSize = 1;
            if (((height > reqHeight) 
                        || (width > reqWidth))) {
                int heightRatio = (int)(Math.Round((float)height / (float)reqHeight));
                int widthRatio = (int)(Math.Round((float)width / (float)reqWidth));
                inSampleSize = ((heightRatio < widthRatio) ? heightRatio : widthRatio);
            }

            return inSampleSize;
        }
        
        private void onBackTapped(object sender, System.EventArgs args) {
            if (this.isUploadImageing) {
                Acr.UserDialogs.UserDialogs.Instance.Toast("正在上传图片，不能退出!", default(System.Nullable<System.TimeSpan>));
                return;
            }

            this.ClosePage();
            this.Navigation.PopAsync(true);
        }
        
        /// <summary>
        /// Returning true consumes the hardware back press, which keeps the page open during an
        /// upload.
        /// </summary>
        protected override bool OnBackButtonPressed() {
            if (this.isUploadImageing) {
                Acr.UserDialogs.UserDialogs.Instance.Toast("正在上传图片，不能退出!", default(System.Nullable<System.TimeSpan>));
                return true;
            }

            this.ClosePage();
            return base.OnBackButtonPressed();
        }
        
        /// <summary>
        /// Runs on every way out of the page, publishing included. It saves the current text, link
        /// and images as the draft that LoadPublishCache restores next time. Unsubscribing matters
        /// because the selection subscriptions are held on Application.Current and would otherwise
        /// keep reaching this page.
        /// </summary>
        private void ClosePage() {
            ellavio.Logic.Dynamic.DynamicDataCache cache = new ellavio.Logic.Dynamic.DynamicDataCache();
            cache.SavePubilsh(this.ContentEditor.Text, this.LinkEntry.Text, this.Listimg);
            ellavio.DS.DSHelper.UmengAnalytics.PageEnd("发表动态页");
            MessagingCenter.Unsubscribe<PreViewImage, System.Collections.Generic.List<string>>(this, "SendDelImage");
            MessagingCenter.Unsubscribe<Xamarin.Forms.Application, System.Collections.Generic.List<string>>(Xamarin.Forms.Application.Current, "ImagesSelected");
            MessagingCenter.Unsubscribe<Xamarin.Forms.Application>(Xamarin.Forms.Application.Current, "ImagesCanel");
        }
        
        public void OnAnimationStarted(bool isPopAnimation) {
        }
        
        public void OnAnimationFinished(bool isPopAnimation) {
        }
    }
}

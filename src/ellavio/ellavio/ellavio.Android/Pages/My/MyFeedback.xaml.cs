/*
 * Runs a feedback page where the user types up to 140 characters, attaches up to nine images in a
 * nine-slot grid and sends both to the server through UserClient.AddFeedBack. Picked images arrive
 * as an "ImagesSelected" message on Application.Current. UpLoadImage uploads them one by one and
 * stores them in Listimg, which drives ShowImage, the slot taps and the submit string. Tapping a
 * filled slot opens PreViewImage, whose "SendDelImage" message returns the keys still kept, and
 * ViewimgChanged rebuilds the grid from them. OnAppearing must set the shared selected-page name
 * before the gallery result arrives, or the upload handler ignores the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using FormsControls.Base;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.DS.DSHelper;
using ellavio.Logic;
using ellavio.Logic.Api;
using ellavio.Logic.Utility;
using ellavio.Model.Dynamic;
using ellavio.Model.local;
using ellavio.Model.Server;
using ellavio.Pages.Dynamic;

namespace ellavio.Pages.My
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyFeedback : ContentPage, IAnimationPage
    {
        /// <summary>
        /// Compared with MemoryCacheUtility.SelectImagePageName so that only this page reacts to
        /// gallery results.
        /// </summary>
        public const string pageName = "ellavio.Pages.My.MyFeedback";
        /// <summary>
        /// Key passed to PageUtility.OpenPageVerification before the gallery is opened.
        /// </summary>
        public const string _ImageSelectPageName = "imageSelectPageName";

        /// <summary>
        /// Maps the second comma-separated part of each uploaded file path to its first part. The
        /// value is what the grid shows, and the key is what the preview page lists and sends back.
        /// Its Count is also the index of the next empty slot.
        /// </summary>
        private Dictionary<string, string> Listimg;

        public IPageAnimation PageAnimation { get; }

        public MyFeedback()
        {
            Listimg = new Dictionary<string, string>();

            PushPageAnimation pa = new PushPageAnimation();
            pa.Duration = AnimationDuration.Short;
            pa.Subtype = AnimationSubtype.FromBottom;
            PageAnimation = pa;

            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            UmengAnalytics.PageStart("意见反馈页");

            ContentEditor.Focused += ContentEditor_Focused;
            ContentEditor.TextChanged += ContentEditor_TextChanged;

            // The preview page reports the images left after a delete; every exit path below
            // unsubscribes this handler.
            MessagingCenter.Subscribe<PreViewImage, List<string>>(this, "SendDelImage", ViewimgChanged);

            // The subscriber is Application.Current, not this page, so each new page instance
            // would add another handler. Unsubscribing first leaves one handler, bound to the
            // latest instance.
            MessagingCenter.Unsubscribe<Application, List<string>>(Application.Current, "ImagesSelected");
            MessagingCenter.Subscribe<Application, List<string>>(Application.Current, "ImagesSelected", async (sender, images) =>
            {
                // Gallery results are broadcast app-wide, so this check against the name set in
                // OnAppearing keeps images picked for another page from being uploaded here.
                if (MemoryCacheUtility.SelectImagePageName == pageName)
                {
                    try
                    {
                        await UpLoadImage(images);
                    }
                    catch (Exception ex)
                    {
                        // An exception skips the HideLoading inside UpLoadImage, so the loading
                        // dialog it opened is closed here.
                        UserDialogs.Instance.HideLoading();
                        UserDialogs.Instance.Toast(ex.Message);
                    }
                }
            });
            MessagingCenter.Subscribe<Application>(Application.Current, "ImagesCanel", (sender) => { });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            MemoryCacheUtility.SelectImagePageName = MyFeedback.pageName;
        }

        public void OnAnimationStarted(bool isPopAnimation)
        {

        }

        public void OnAnimationFinished(bool isPopAnimation)
        {

        }

        /// <summary>
        /// An empty list resets everything, and a shorter list than Listimg rebuilds the grid. An
        /// equal or longer list leaves the grid as it is.
        /// </summary>
        private void ViewimgChanged(PreViewImage arg1, List<string> list)
        {
            if (list.Count == 0)
            {
                Listimg.Clear();
                // Slot 0 keeps the add icon and stays visible; only the other eight slots are
                // hidden, so exactly one add slot remains.
                Grid00img.Source = "addimg.png";
                Grid01img.Source = "addimg.png";
                Grid02img.Source = "addimg.png";
                Grid03img.Source = "addimg.png";
                Grid10img.Source = "addimg.png";
                Grid11img.Source = "addimg.png";
                Grid12img.Source = "addimg.png";
                Grid13img.Source = "addimg.png";
                Grid20img.Source = "addimg.png";

                ((StackLayout)Grid01img.Parent).IsVisible = false;
                ((StackLayout)Grid02img.Parent).IsVisible = false;
                ((StackLayout)Grid03img.Parent).IsVisible = false;
                ((StackLayout)Grid10img.Parent).IsVisible = false;
                ((StackLayout)Grid11img.Parent).IsVisible = false;
                ((StackLayout)Grid12img.Parent).IsVisible = false;
                ((StackLayout)Grid13img.Parent).IsVisible = false;
                ((StackLayout)Grid20img.Parent).IsVisible = false;
            }
            else
            {
                if (list.Count < Listimg.Count)
                {
                    Grid00img.Source = "addimg.png";
                    Grid01img.Source = "addimg.png";
                    Grid02img.Source = "addimg.png";
                    Grid03img.Source = "addimg.png";
                    Grid10img.Source = "addimg.png";
                    Grid11img.Source = "addimg.png";
                    Grid12img.Source = "addimg.png";
                    Grid13img.Source = "addimg.png";
                    Grid20img.Source = "addimg.png";

                    ((StackLayout)Grid01img.Parent).IsVisible = false;
                    ((StackLayout)Grid02img.Parent).IsVisible = false;
                    ((StackLayout)Grid03img.Parent).IsVisible = false;
                    ((StackLayout)Grid10img.Parent).IsVisible = false;
                    ((StackLayout)Grid11img.Parent).IsVisible = false;
                    ((StackLayout)Grid12img.Parent).IsVisible = false;
                    ((StackLayout)Grid13img.Parent).IsVisible = false;
                    ((StackLayout)Grid20img.Parent).IsVisible = false;

                    // Copied first because Listimg is cleared next and the values are still needed
                    // for lookup by key.
                    Dictionary<string, string> newListimg = new Dictionary<string, string>();
                    for(int i=0; i<Listimg.Count; i++)
                    {
                        newListimg.Add(Listimg.ElementAt(i).Key, Listimg.ElementAt(i).Value);
                    }
                    Listimg.Clear();

                    // Example: Listimg holds A, B, C and the preview returns [A, C]. After the
                    // reset, A is re-added and shown in slot 0, and C in slot 1, which makes slot
                    // 2 visible as the add slot.
                    for (int i=0; i<list.Count; i++)
                    {
                        // Keys come from bigImage.urls, which OnGridTapped fills from Listimg
                        // keys, so each one is expected in the copy.
                        var x = newListimg[list[i]];
                        Listimg.Add(list[i], x);

                        ShowImage(x);
                    }
                }
            }
        }

        private void ContentEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Assigning the truncated text raises TextChanged again, but at 140 characters the
            // condition is false, so it stops after one extra round.
            if (ContentEditor.Text != null&&ContentEditor.Text.Length>140)
            {
                ContentEditor.Text = ContentEditor.Text.Substring(0, 140);

                UserDialogs.Instance.Toast("反馈文字不能超140字");
            }
        }

        private void ContentEditor_Focused(object sender, FocusEventArgs e)
        {
            // Clears the editor on focus while it still contains the prompt phrase, so the user's
            // typing doesn't land after it.
            if(ContentEditor.Text.IndexOf("您的意见是我们前进的动力")>=0)
            {
                ContentEditor.Text = "";
            }
        }

        private void Onsubmit(object sender, EventArgs args)
        {
            // Example: entries key k1 → value v1 and key k2 → value v2 give "v1,k1|v2,k2", which
            // puts each upload path back in its original part order.
            var upurl = "";
            if(Listimg.Count>0)
            {
                upurl = Listimg.First().Value + "," + Listimg.First().Key;
                for(int i=1; i<Listimg.Count; i++)
                {
                    upurl += "|"+Listimg.ElementAt(i).Value+","+ Listimg.ElementAt(i).Key;
                }
            }

            // Not awaited, so FeekBack runs up to its first await and the rest finishes later.
            FeekBack(upurl);
        }

        private async Task FeekBack(string upurl)
        {
            // Rejects text that is empty or that still begins with the prompt phrase.
            if(ContentEditor.Text.Length==0||ContentEditor.Text.IndexOf("您的意见是我们前进的动力")==0)
            {
                UserDialogs.Instance.Toast("请输入反馈内容");
                return;
            }

            ServerUser user = UserInfo.GetUser();

            UserClient uc = new UserClient();
            var sr = await uc.AddFeedBack(user.id, user.name, ContentEditor.Text, user.mobile, upurl);
            // Status 1 means success. Otherwise the server's error text is shown and the page
            // stays open for another try.
            if(sr.status==1)
            {
                UserDialogs.Instance.Toast("反馈成功");
                UmengAnalytics.PageEnd("意见反馈页");
                // Matches the "SendDelImage" subscription made in the constructor.
                MessagingCenter.Unsubscribe<PreViewImage, List<string>>(this, "SendDelImage");
                Navigation.PopAsync();
            }
            else
            {
                UserDialogs.Instance.Toast(sr.error);
            }
        }

        private void back_Tapped(object sender, EventArgs e)
        {
            // Pops only when DelayOperate returns true for this key with 1000.
            if(PageUtility.DelayOperate("ellavio.Pages.My.MyFeedbackback", 1000))
            {
                UmengAnalytics.PageEnd("意见反馈页");
                MessagingCenter.Unsubscribe<PreViewImage, List<string>>(this, "SendDelImage");
                Navigation.PopAsync();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Same cleanup as the other exits, then default back handling.
            UmengAnalytics.PageEnd("意见反馈页");
            MessagingCenter.Unsubscribe<PreViewImage, List<string>>(this, "SendDelImage");

            return base.OnBackButtonPressed();
        }

        private void OnCallTapped(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri(String.Format("tel:{0}", "4001234567")));
        }

        private async void OnGridTapped(object sender, EventArgs args)
        {
            // The tapped slot's ClassId holds its zero-based index.
            int startindex = Convert.ToInt32(((StackLayout)sender).ClassId);

            if (Listimg.Count==0)
            {
                if(PageUtility.OpenPageVerification(_ImageSelectPageName))
                {
                    PickPhotoAction(9);
                }
            }
            else if(Listimg.Count>0)
            {
                // The slot whose index equals the image count is the visible add slot. For
                // example, with 4 images, tapping slot 4 opens the picker allowing 5 more.
                if(Listimg.Count==startindex)
                {
                    if (PageUtility.OpenPageVerification(_ImageSelectPageName))
                    {
                        PickPhotoAction(9 - Listimg.Count);
                    }
                }
                else
                {
                    // Any other slot opens the preview at that position with delete enabled.
                    ViewBigImage bigImage = new ViewBigImage();
                    bigImage.position = startindex;
                    bigImage.ShowDel = true;

                    for (int i=0; i<Listimg.Count; i++)
                    {
                        bigImage.urls.Add(Listimg.ElementAt(i).Key);
                    }

                    if (PageUtility.OpenPageVerification("ellavio.Pages.Dynamic.PreViewImage"))
                    {
                        PreViewImage preViewImage = new PreViewImage();
                        preViewImage.BindingContext = bigImage;
                        Navigation.PushAsync(preViewImage);
                    }

                }
            }
        }

        private void ShowImage(string img)
        {
            // Must be called after the image is added to Listimg, because Count-1 is then the
            // newest image's index. Example: a third image gives case 2, which fills Grid02img and
            // reveals Grid03 as the add slot. Case 8 fills the last slot and reveals nothing.
            switch (Listimg.Count-1)
            {
                case 0: Grid00img.Source = img; ((StackLayout)Grid01img.Parent).IsVisible = true; break;
                case 1: Grid01img.Source = img; ((StackLayout)Grid02img.Parent).IsVisible = true; break;
                case 2: Grid02img.Source = img; ((StackLayout)Grid03img.Parent).IsVisible = true; break;
                case 3: Grid03img.Source = img; ((StackLayout)Grid10img.Parent).IsVisible = true; break;
                case 4: Grid10img.Source = img; ((StackLayout)Grid11img.Parent).IsVisible = true; break;
                case 5: Grid11img.Source = img; ((StackLayout)Grid12img.Parent).IsVisible = true; break;
                case 6: Grid12img.Source = img; ((StackLayout)Grid13img.Parent).IsVisible = true; break;
                case 7: Grid13img.Source = img; ((StackLayout)Grid20img.Parent).IsVisible = true; break;
                case 8: Grid20img.Source = img; break;
                default: break;
            }
        }

        /// <summary>
        /// An async void wrapper lets the synchronous tap handler start selection without awaiting
        /// it.
        /// </summary>
        private async void PickPhotoAction(int imagesCount)
        {
            await SelectImage(imagesCount);
        }

        private async Task SelectImage(int n)
        {
            await CrossMedia.Current.Initialize();

            // Both photo and video picking must be supported, or selection stops after the alert.
            if (!CrossMedia.Current.IsPickPhotoSupported || !CrossMedia.Current.IsPickVideoSupported)
            {
                DisplayAlert("No Camera", ":( No camera available.", "OK");
                return;
            }

            // The flag goes into the shared cache before the gallery opens; the chosen images come
            // back later through the "ImagesSelected" message.
            MemoryCacheUtility.Add("ANDROIDSENDIMAGE", true);
            MediaService.OpenGallery(n);
        }

        private async Task UpLoadImage(List<string> uploadimglist)
        {
            var haveUploadNum = Listimg.Count;                                    //不可添加图片数量
            int error = 0;

            UserDialogs.Instance.ShowLoading("正在上传图片...");

            int count = 0;
            // Caps the total at nine. Example: 7 already uploaded and 4 picked gives count 2, so
            // the last two picked are not uploaded.
            if ((uploadimglist.Count+ haveUploadNum) > 9)
            {
                count=9 - haveUploadNum;
            }
            else
            {
                count=uploadimglist.Count;
            }
            for (int i = 0; i < count; i++)
            {
                // A null path is counted as a failure without an upload attempt.
                if (uploadimglist[i] == null)
                {
                    error++;
                }
                else
                {
                    var x = await FileUpLoadUtility.FileUpLoad(uploadimglist[i], "ywg_dynamic");

                    if (x.state)
                    {
                        // Part 0 is shown and stored as the value; part 1 becomes the key.
                        var result = x.filePath.Split(',');
                        Listimg.Add(result[1], result[0]);
                        ShowImage(result[0]);
                    }
                    else
                    {
                        error++;
                    }
                }
            }
            UserDialogs.Instance.HideLoading();

            // Counts cover only the images attempted within the cap, not everything that was
            // picked.
            if (error == 0)
            {
                UserDialogs.Instance.Toast("上传成功" + count + "张");
            }
            else
            {
                UserDialogs.Instance.Toast("上传成功" + (count - error) + "张,失败" + error + "张");
            }
        }
    }
}

/*
 * Lets the user build a contract template from up to twelve uploaded images and submit it to the
 * server. Images come either from NotificationManagerService.ChooseImage after a tile tap, or
 * through the app-wide "ImagesSelected" message. UpLoadImage uploads each image, records it in
 * Listimg and fills the next of twelve grid tiles through ShowImage. Tapping a filled tile opens
 * PreViewImage with the stored keys, and its "SendDelImage" reply makes ViewimgChanged rebuild
 * Listimg and the tiles from the keys that remain. Onsubmit flattens Listimg into one string for
 * AddContract, and both back paths remove the subscriptions made in the constructor.
 */
using Acr.UserDialogs;
using ellavio.DS;
using ellavio.DS.DSHelper;
using ellavio.Logic;
using ellavio.Logic.Utility;
using ellavio.Model.Dynamic;
using ellavio.Model.local;
using ellavio.Model.Server;
using ellavio.Pages.Dynamic;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FormsControls.Base;

namespace ellavio.Pages.tool.agreement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UploadImg : ContentPage, IAnimationPage
    {
        /// <summary>
        /// Written to MemoryCacheUtility.SelectImagePageName in OnAppearing and compared in the
        /// "ImagesSelected" handler; it also forms the key for the back-button DelayOperate check.
        /// </summary>
        public const string pageName = "ellavio.Pages.tool.agreement.UploadImg";
        /// <summary>
        /// Name passed to PageUtility.OpenPageVerification before each call to PickPhotoAction.
        /// </summary>
        public const string _ImageSelectPageName = "imageSelectPageName";
        /// <summary>
        /// Key is the second comma-separated part of an upload's filePath, and value is the first
        /// part, which is what a tile displays. Its count never exceeds twelve, because UpLoadImage
        /// caps it. The count is also the index of the slot that currently acts as the add tile.
        /// </summary>
        Dictionary<string, string> Listimg;

        /// <summary>
        /// Set once in the constructor: a medium-length push animation that slides in from the
        /// bottom.
        /// </summary>
        public IPageAnimation PageAnimation { get; }

        /// <summary>
        /// Subscriptions are made here rather than in OnAppearing, so they last from construction
        /// until a back path or a successful submit removes them.
        /// </summary>
        public UploadImg()
        {
            Listimg = new Dictionary<string, string>();
            PageAnimation = new PushPageAnimation
            {
                Duration = AnimationDuration.Medium,
                Subtype = AnimationSubtype.FromBottom
            };
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // Paired with the UmengAnalytics.PageEnd calls in onBackTapped and
            // OnBackButtonPressed.
            UmengAnalytics.PageStart("合同图片上传页");
            // The preview page sends the keys it still holds after deletions, and ViewimgChanged
            // re-lays out the tiles from them.
            MessagingCenter.Subscribe<PreViewImage, List<string>>(this, "SendDelImage", ViewimgChanged);
            // The subscriber here is Application.Current rather than this page, so this also
            // clears a handler left by an earlier instance of this page.
            MessagingCenter.Unsubscribe<Xamarin.Forms.Application, List<string>>(Xamarin.Forms.Application.Current, "ImagesSelected");//先移除他原有的消息
            MessagingCenter.Subscribe<Xamarin.Forms.Application, List<string>>(Xamarin.Forms.Application.Current, "ImagesSelected", async (sender, images) =>
            {
                // Every page listening on the shared message receives it; only the page whose name
                // OnAppearing stored last acts on it.
                if (MemoryCacheUtility.SelectImagePageName == pageName)
                {
                    try
                    {
                        await UpLoadImage(images);
                    }
                    catch (Exception ex)
                    {
                        // UpLoadImage has no catch of its own, so this closes its loading dialog
                        // if an upload or a duplicate key throws.
                        UserDialogs.Instance.HideLoading();
                        UserDialogs.Instance.Toast(ex.Message);
                    }
                }
            });
            // Registers a handler that does nothing; it is removed again in both back paths.
            MessagingCenter.Subscribe<Xamarin.Forms.Application>(Xamarin.Forms.Application.Current, "ImagesCanel", (sender) =>
            {

            });

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Claims the shared "ImagesSelected" result for this page each time it becomes
            // visible.
            MemoryCacheUtility.SelectImagePageName = pageName;
        }
        /// <summary>
        /// 从系统选择框获取正确图片URL
        /// </summary>
        /// <returns></returns>
        async Task<FileModel> GetImageSource()
        {
            // A null stream from the platform helper yields null. Otherwise the stream is uploaded
            // as a jpg under "vallezo_agreement" and the upload result is returned.
            System.IO.Stream imageStream = await DependencyService.Get<IImageHelper>().GetImageStreamAsync();
            if (imageStream != null)
            {
                return await FileUpLoadUtility.StreamFileUpLoadAsync(imageStream, "jpg", "vallezo_agreement");
            }
            return null;
        }

        async void OnGridTapped(object sender, EventArgs args)
        {
            // The sender must be a StackLayout whose ClassId holds its slot index, 0 to 11, so
            // that it can be compared with Listimg.Count.
            int n = Convert.ToInt32((sender as StackLayout).ClassId);
            if (Listimg.Count == 0)
            {
                if (PageUtility.OpenPageVerification(_ImageSelectPageName))
                {
                    PickPhotoAction(12);
                }
            }
            else if (Listimg.Count > 0)
            {
                // A tapped index equal to the count is the add tile. With 5 images it is slot 5,
                // and the picker allows 12 - 5 = 7 more.
                if (Listimg.Count == n)
                {
                    if (PageUtility.OpenPageVerification(_ImageSelectPageName))
                    {
                        PickPhotoAction(12 - Listimg.Count);
                    }
                }
                else//点击图片
                {

                    // Any lower index is a filled tile: the preview opens at that position with
                    // deletion enabled and all keys in Listimg enumeration order.
                    ViewBigImage model = new ViewBigImage();
                    model.position = n;
                    model.ShowDel = true;
                    for (int i = 0; i < Listimg.Count; i++)
                    {
                        model.urls.Add(Listimg.ElementAt(i).Key);
                    }
                    if (PageUtility.OpenPageVerification("ellavio.Pages.Dynamic.PreViewImage"))
                    {
                        PreViewImage preViewImage = new PreViewImage { BindingContext = model };
                        Navigation.PushAsync(preViewImage);
                    }
                }
            }
        }

        void Onsubmit(Object sender, EventArgs args)
        {
            // Does nothing but show a toast when no image has been uploaded.
            string image = "";
            if (Listimg.Count > 0)
            {
                var modelName = ModelNameEntry.Text;
                // An empty name entry is replaced by a fixed prefix plus the current time as
                // HH:mm:ss.
                if (modelName.Length == 0)
                {
                    modelName = "合同模板_" + DateTime.Now.ToString("HH:mm:ss");
                }

                if (Listimg.Count > 0)//大于 
                {
                    // Each entry becomes "value,key", and entries are joined by '|'. For example,
                    // {k1:v1, k2:v2} gives "v1,k1|v2,k2".
                    image = Listimg.First().Value + "," + Listimg.First().Key;
                    for (int i = 1; i < Listimg.Count; i++)
                    {
                        image = image + "|" + Listimg.ElementAt(i).Value + "," + Listimg.ElementAt(i).Key;
                    }
                }

                AddContract(modelName, image);
            }
            else
            {
                UserDialogs.Instance.Toast("请上传合同模板");
            }
        }

        async void AddContract(string name, string upurl)
        {
            // Sends the name, the current user's companyshort and the joined image string.
            Logic.Tool.AgreementClient client = new Logic.Tool.AgreementClient();
            ServerUser serverUser = UserInfo.GetUser();
            ServerState serverState = await client.AddContract(name, serverUser.companyshort, upurl);
            // Continues only on status 1 when navigation to UploadTip is also allowed. It drops
            // this page's delete subscription and sets AgreeMantMain.IsNeedRefresh.
            if (serverState.status == 1 && PageUtility.OpenPageVerification("ellavio.Pages.tool.agreement.UploadTip"))
            {
                MessagingCenter.Unsubscribe<PreViewImage, List<string>>(this, "SendDelImage");
                UploadTip uploadTip = new UploadTip();
                Navigation.PushAsync(uploadTip);
                AgreeMantMain.IsNeedRefresh = true;
            }
            else
            {
                // Also reached when status is 1 but OpenPageVerification refuses, in which case
                // serverState.error is still what the toast shows.
                UserDialogs.Instance.Toast(serverState.error);
            }

        }

        void onBackTapped(object sender, EventArgs args)//返回按钮
        {
            // Teardown and the pop run only when PageUtility.DelayOperate passes for this page's
            // key with 1000.
            if (PageUtility.DelayOperate(pageName + "back", 1000))
            {
                UmengAnalytics.PageEnd("合同图片上传页");
                // All three subscriptions are removed before popping, so this instance no longer
                // reacts to image or delete messages after it leaves.
                MessagingCenter.Unsubscribe<Xamarin.Forms.Application, List<string>>(Xamarin.Forms.Application.Current, "ImagesSelected");
                MessagingCenter.Unsubscribe<Xamarin.Forms.Application>(Xamarin.Forms.Application.Current, "ImagesCanel");
                MessagingCenter.Unsubscribe<PreViewImage, List<string>>(this, "SendDelImage");
                Navigation.PopAsync();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Performs the same teardown as onBackTapped for the hardware back button, then defers
            // to the default behaviour.
            UmengAnalytics.PageEnd("合同图片上传页");
            MessagingCenter.Unsubscribe<Xamarin.Forms.Application, List<string>>(Xamarin.Forms.Application.Current, "ImagesSelected");
            MessagingCenter.Unsubscribe<Xamarin.Forms.Application>(Xamarin.Forms.Application.Current, "ImagesCanel");
            MessagingCenter.Unsubscribe<PreViewImage, List<string>>(this, "SendDelImage");
            return base.OnBackButtonPressed();
        }

        void ShowImage(string img)
        {
            // Must be called after the Add to Listimg, since Count - 1 is taken as the slot just
            // filled. Each case shows the image in that slot and makes the next slot's StackLayout
            // visible, so the following tile becomes the add tile.
            switch (Listimg.Count - 1)
            {
                case 0:
                    Grid00img.Source = img;
                    ((StackLayout)Grid01img.Parent).IsVisible = true;
                    break;
                case 1:
                    Grid01img.Source = img;
                    ((StackLayout)Grid02img.Parent).IsVisible = true;
                    break;
                case 2:
                    Grid02img.Source = img;
                    ((StackLayout)Grid03img.Parent).IsVisible = true;
                    break;
                case 3:
                    Grid03img.Source = img;
                    ((StackLayout)Grid10img.Parent).IsVisible = true;
                    break;
                case 4:
                    Grid10img.Source = img;
                    ((StackLayout)Grid11img.Parent).IsVisible = true;
                    break;
                case 5:
                    Grid11img.Source = img;
                    ((StackLayout)Grid12img.Parent).IsVisible = true;
                    break;
                case 6:
                    Grid12img.Source = img;
                    ((StackLayout)Grid13img.Parent).IsVisible = true;
                    break;
                case 7:
                    Grid13img.Source = img;
                    ((StackLayout)Grid20img.Parent).IsVisible = true;
                    break;
                case 8:
                    Grid20img.Source = img;
                    ((StackLayout)Grid21img.Parent).IsVisible = true;
                    break;
                case 9:
                    Grid21img.Source = img;
                    ((StackLayout)Grid22img.Parent).IsVisible = true;
                    break;
                case 10:
                    Grid22img.Source = img;
                    ((StackLayout)Grid23img.Parent).IsVisible = true;
                    break;
                // The twelfth slot has no next tile to reveal.
                case 11:
                    Grid23img.Source = img;
                    break;
                default:
                    break;
            }

        }

        async Task SelectImage(int n)
        {
            // Media plugin initialisation is awaited before its capability flags are read.
            await CrossMedia.Current.Initialize();

            // Both photo and video picking must be supported, or an alert is shown and the gallery
            // is not opened.
            if (!CrossMedia.Current.IsPickPhotoSupported || !CrossMedia.Current.IsPickVideoSupported)
            {
                DisplayAlert("No Camera", ":( No camera available.", "OK");
                return;
            }

            // The ANDROIDSENDIMAGE flag is stored before MediaService.OpenGallery is called with
            // the limit n.
            MemoryCacheUtility.Add("ANDROIDSENDIMAGE", true);
            MediaService.OpenGallery(n);

        }



        async void PickPhotoAction(int imagesCount)
        {
            // The chosen paths are handed to UpLoadImage without awaiting it, so this path
            // bypasses the try/catch in the "ImagesSelected" handler.
            UpLoadImage(await NotificationManagerService.ChooseImage(imagesCount));
        }

       

        async Task UpLoadImage(List<string> uploadimglist)
        {
            // Uploads one path at a time, in order, and shows a loading dialog until all are done.
            int OldCounut = Listimg.Count();
            int error = 0;//定义错误次数
            UserDialogs.Instance.ShowLoading("正在上传图片...");
            int count = 0;
            // Caps the batch at the free slots. With 9 stored and 5 chosen, count = 3, and only
            // the first three paths are processed.
            if (uploadimglist.Count + OldCounut >12)
            {
                count = 12 - OldCounut;
            }
            else
            {
                count = uploadimglist.Count;
            }
            for (int i = 0; i < count; i++)
            {
                // Null entries and failed uploads are each counted as an error and skipped, so
                // later images still upload.
                if (uploadimglist[i] == null)
                {
                    error++;
                    continue;
                }
                var state = await FileUpLoadUtility.FileUpLoad(uploadimglist[i], "vallezo_dynamic");
                if (state.state)
                {
                    // The returned filePath must contain a comma. Part 0 is shown and stored as
                    // the value, and part 1 becomes the key; a key already present makes Add
                    // throw.
                    String[] split = state.filePath.Split(new Char[] { ',' });
                    Listimg.Add(split[1], split[0]);
                    ShowImage(split[0]);
                }
                else
                {
                    error++;
                    continue;//上传失败就 需要过滤
                }

            }

            UserDialogs.Instance.HideLoading();
            // With count 3 and one failure, the toast reports 2 succeeded and 1 failed.
            if (error == 0)
            {
                UserDialogs.Instance.Toast("上传成功" + count + "张");
            }
            else
            {
                UserDialogs.Instance.Toast("上传成功" + (count - error) + "张,失败" + error + "张");
            }
        }

        /// <summary>
        /// 删除图片
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="list"></param>
        void ViewimgChanged(PreViewImage arg1, List<string> list)
        {

            // The list holds the keys the preview kept. An empty list clears everything and hides
            // every slot except the first, which then shows addimg.png as the add tile.
            if (list.Count == 0)//清空
            {
                Listimg.Clear();
                Grid00img.Source = "addimg.png";
                Grid01img.Source = "addimg.png";
                Grid02img.Source = "addimg.png";
                Grid03img.Source = "addimg.png";
                Grid10img.Source = "addimg.png";
                Grid11img.Source = "addimg.png";
                Grid12img.Source = "addimg.png";
                Grid13img.Source = "addimg.png";
                Grid20img.Source = "addimg.png";
                Grid21img.Source = "addimg.png";
                Grid22img.Source = "addimg.png";
                Grid23img.Source = "addimg.png";
                ((StackLayout)Grid01img.Parent).IsVisible = false;
                ((StackLayout)Grid02img.Parent).IsVisible = false;
                ((StackLayout)Grid03img.Parent).IsVisible = false;
                ((StackLayout)Grid10img.Parent).IsVisible = false;
                ((StackLayout)Grid11img.Parent).IsVisible = false;
                ((StackLayout)Grid12img.Parent).IsVisible = false;
                ((StackLayout)Grid13img.Parent).IsVisible = false;
                ((StackLayout)Grid20img.Parent).IsVisible = false;
                ((StackLayout)Grid21img.Parent).IsVisible = false;
                ((StackLayout)Grid22img.Parent).IsVisible = false;
                ((StackLayout)Grid23img.Parent).IsVisible = false;

            }
            else if (list.Count < Listimg.Count)//删除了,重新布局
            {
                // Fewer keys than stored: all tiles are reset before the remaining images are
                // re-placed from slot 0. An equal or larger list changes nothing.
                Grid00img.Source = "addimg.png";
                Grid01img.Source = "addimg.png";
                Grid02img.Source = "addimg.png";
                Grid03img.Source = "addimg.png";
                Grid10img.Source = "addimg.png";
                Grid11img.Source = "addimg.png";
                Grid12img.Source = "addimg.png";
                Grid13img.Source = "addimg.png";
                Grid20img.Source = "addimg.png";
                Grid21img.Source = "addimg.png";
                Grid22img.Source = "addimg.png";
                Grid23img.Source = "addimg.png";
                ((StackLayout)Grid01img.Parent).IsVisible = false;
                ((StackLayout)Grid02img.Parent).IsVisible = false;
                ((StackLayout)Grid03img.Parent).IsVisible = false;
                ((StackLayout)Grid10img.Parent).IsVisible = false;
                ((StackLayout)Grid11img.Parent).IsVisible = false;
                ((StackLayout)Grid12img.Parent).IsVisible = false;
                ((StackLayout)Grid13img.Parent).IsVisible = false;
                ((StackLayout)Grid20img.Parent).IsVisible = false;
                ((StackLayout)Grid21img.Parent).IsVisible = false;
                ((StackLayout)Grid22img.Parent).IsVisible = false;
                ((StackLayout)Grid23img.Parent).IsVisible = false;
                // The values must be copied out before Listimg is cleared, because the rebuild
                // looks them up by key. Every key in the list must exist here.
                Dictionary<string, string> copylist = new Dictionary<string, string>();//复制的字典
                for (int i = 0; i < Listimg.Count; i++)
                {
                    copylist.Add(Listimg.ElementAt(i).Key, Listimg.ElementAt(i).Value);
                }
                Listimg.Clear();
                // Re-adds the entries in the preview's order; ShowImage then refills the slots and
                // reveals the next add tile. For example, with keys [a, b, c] and a returned list
                // of [a, c], a fills slot 0, c fills slot 1, and slot 2 becomes the add tile.
                for (int i = 0; i < list.Count; i++)
                {
                    var value = copylist[list[i]];
                    Listimg.Add(list[i], value);
                    ShowImage(value);
                }
            }

        }

        /// <summary>
        /// Required by IAnimationPage; neither animation hook does anything.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
    }
}

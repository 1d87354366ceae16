/*
 * Shows a list of agreements that AgreementClient fetches into an ObservableCollection bound to
 * listView. The constructor loads page 1, and OnAppearing reloads page 1 whenever the static
 * IsNeedRefresh flag is set. A tap finds the agreement whose id matches the row layout's ClassId
 * and opens TemplateList only for state 1. A long press asks for confirmation, deletes on the
 * server, then removes the row locally. Analytics page start and end calls bracket the page's
 * lifetime.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using FormsControls.Base;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.DS;
using DSHelper = ellavio.DS.DSHelper;
using ellavio.Logic.Tool;
using ellavio.Logic.Utility;
using ellavio.Model.Tool;

namespace ellavio.Pages.tool.agreement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgreeMantMain : ContentPage, IAnimationPage
    {
        public const String pageName = "ellavio.Pages.tool.agreement.AgreeMantMain";
        /// <summary>
        /// One client instance serves both the list fetch and the delete call.
        /// </summary>
        AgreementClient agreementClient;

        /// <summary>
        /// This collection is the listView ItemsSource, so clearing, adding or removing here
        /// updates the shown rows.
        /// </summary>
        ObservableCollection<Agreement> list;
        public IPageAnimation PageAnimation { get; } = new PushPageAnimation()
        {
            Duration = AnimationDuration.Medium,
            Subtype = AnimationSubtype.FromBottom
        };
        /// <summary>
        /// GetAllContracted reads this field. LoadDataByPage uses its own parameter of the same
        /// name instead.
        /// </summary>
        int page;

        public const double PageSize = 20;
        /// <summary>
        /// This flag is static, so another page can set it to make this list reload page 1 on its
        /// next appearance. It is read in OnAppearing.
        /// </summary>
        public static bool IsNeedRefresh;


        public AgreeMantMain()
        {
            agreementClient = new AgreementClient();

            list = new ObservableCollection<Agreement>();
            page = 1;

            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // The rows arrive after the awaited fetch and go into the same collection object
            // assigned below, so they still show.
            LoadDataByPage(1);
            listView.ItemsSource = list;
            listView.SeparatorColor = Color.FromRgb(243, 243, 243);
            DSHelper.UmengAnalytics.PageStart("电子合同列表页");
        }

        /// <summary>
        /// Each row's StackLayout stores the agreement id in ClassId. The loop compares that id as
        /// a string with each item's id, and nothing happens if no item matches.
        /// </summary>
        void CellTapped(object sender, MR.Gestures.TapEventArgs e)
        {
            var layout = (StackLayout)sender;
            string classId = layout.ClassId;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].id.ToString() == classId)
                {
                    Agreement info = list[i];
                    // Only state 1 opens the template list. Any other state shows a toast and
                    // stops.
                    if (info.state != 1) //审核中
                    {
                        Acr.UserDialogs.UserDialogs.Instance.Toast("审核中");
                        return;
                    }
                    else
                    {
                        // The push is gated by page name, and the tapped Agreement becomes the new
                        // page's BindingContext.
                        if (PageUtility.OpenPageVerification(TemplateList.pageName))
                        {
                            var infoPage = new TemplateList();
                            infoPage.BindingContext = info;
                            Navigation.PushAsync(infoPage);
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// This handles a raw JSON reply: status 1 means success, and the data array is
        /// deserialized into Agreements and appended.
        /// </summary>
        void GetAllContracted(AgreementClient sender, JObject json)
        {
            if (json == null)
                return;
            int code = json.Value<int>("status");
            if (code == 1)
            {
                if (page == 1)
                {
                    list.Clear();
                }
                List<Agreement> temp = json["data"].ToObject<List<Agreement>>();
                // A missing or empty array shows NoneModelLayout. If page is 1, the list was
                // already cleared above, so the view ends up empty.
                if (temp == null || (temp != null && temp.Count == 0))
                {
                    NoneModelLayout.IsVisible = true;
                    return;
                }
                else
                {
                    NoneModelLayout.IsVisible = false;
                    foreach (Agreement item in temp)
                    {
                        list.Add(item);
                    }
                }
            }
        }

        void onAddTapped(object sender, EventArgs args)
        {
            // The add button opens UploadImg when any agreements are loaded, and AgreeStatement
            // when none are.
            if (list.Count > 0)
            {
                if (PageUtility.OpenPageVerification(UploadImg.pageName))
                {
                    var infoPage = new UploadImg();
                    Navigation.PushAsync(infoPage);
                }
            }
            else
            {
                if (PageUtility.OpenPageVerification(AgreeStatement.pageName))
                {
                    var infoPage = new AgreeStatement();
                    Navigation.PushAsync(infoPage);
                }
            }
        }

        void CellLongPressing(object sender, EventArgs args)
        {
            var layout = (StackLayout)sender;
            string classId = layout.ClassId;
            DelContract(classId);
        }

        /// <summary>
        /// The row is removed only on status 1, and only the first row with a matching id. On
        /// failure, the server's error text is shown and the list stays unchanged.
        /// </summary>
        async Task DelContract(string id)
        {
            //提示用户删除
            bool del = await DisplayAlert("", "是否删除合同模板", "删除", "取消");
            if (del)
            {
                var state = await agreementClient.DelContract(id);
                if (state.status == 1)
                {
                    Acr.UserDialogs.UserDialogs.Instance.Toast("删除成功");

                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i].id.ToString() == id)
                        {
                            list.RemoveAt(i);
                            break;
                        }
                    }
                }
                else
                {
                    Acr.UserDialogs.UserDialogs.Instance.Toast(state.error);
                }
            }
        }

        /// <summary>
        /// A null result or a status other than 1 leaves the list untouched. Page 1 clears before
        /// appending, while other pages append after the existing rows.
        /// </summary>
        async Task LoadDataByPage(int page)
        {
            var agreementLoad = await agreementClient.GetAllContract(page);
            if (agreementLoad != null && agreementLoad.status == 1)
            {
                if (page == 1)
                {
                    list.Clear();
                }
                if (agreementLoad.ListAgreement == null || (agreementLoad.ListAgreement != null && agreementLoad.ListAgreement.Count == 0))
                {
                    NoneModelLayout.IsVisible = true;
                    return;
                }
                else
                {
                    NoneModelLayout.IsVisible = false;
                    foreach (Agreement item in agreementLoad.ListAgreement)
                    {
                        list.Add(item);
                    }
                }
            }
        }

        void onBackTapped(object sender, EventArgs args)
        {
            // PageEnd is recorded on both the back-tap path and the hardware back path, pairing
            // with PageStart in the constructor.
            DSHelper.UmengAnalytics.PageEnd("电子合同列表页");
            Navigation.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            DSHelper.UmengAnalytics.PageEnd("电子合同列表页");
            return base.OnBackButtonPressed();
        }


        protected override void OnAppearing()
        {
            if (IsNeedRefresh)
            {
                // This reloads from page 1, which clears the list and refills it.
                LoadDataByPage(1);
            }
            base.OnAppearing();
        }

        public void OnAnimationStarted(bool isPopAnimation)
        {

        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
    }
}

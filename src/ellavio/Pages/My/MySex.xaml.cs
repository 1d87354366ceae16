/*
 * Gender picker with two fixed rows: male with value 1 and female with value 2. It is built from
 * the Sex passed as binding context, whose value marks the current choice. A tap sets every row's
 * visible flag so that only the tapped row is true. The context's own visible flag selects the
 * mode: true saves the choice to the server behind a loading dialog, false sends the updated list
 * on SelectSexComplated. Either way the page then pops.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using FormsControls.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.DS.DSHelper;
using ellavio.Logic.Api;
using ellavio.Model.Local;

namespace ellavio.Pages.My
{
    /// <summary>
    /// 选择性别: BindingContext 的 visible 为 false(完善信息)时以 "SelectSexComplated" 返回选中项(visible 为 true);
    /// 为 true(修改资料)时直接提交 UpdateUsers(sex)
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MySex : ContentPage, IAnimationPage
    {
        public const string pageName = "ellavio.Pages.My.MySex";
        public const string SelectSexComplated = "SelectSexComplated";

        public MySex()
        {
            PageAnimation = new PushPageAnimation() { Duration = AnimationDuration.Medium, Subtype = AnimationSubtype.FromRight };
            InitializeComponent();
            BindingContextChanged += MySex_BindingContextChanged;
            UmengAnalytics.PageStart("性别选择页");
            NavigationPage.SetHasNavigationBar(this, false);
        }

        public IPageAnimation PageAnimation { get; }

        void MySex_BindingContextChanged(object sender, EventArgs e)
        {
            // Requires a non-null Sex context; a row is pre-marked only when its value equals the
            // current one.
            Sex current = (Sex)BindingContext;
            listView.ItemsSource = new ObservableCollection<Sex>
            {
                new Sex("男", "1", current.value == "1"),
                new Sex("女", "2", current.value == "2")
            };
        }

        async void listView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var list = (ObservableCollection<Sex>)listView.ItemsSource;
            foreach (Sex s in list)
            {
                // Reference comparison with the tapped item: tapping 女 sets 男.visible false and
                // 女.visible true.
                s.visible = s == e.Item;
            }
            // Ends analytics before either path leaves the page.
            UmengAnalytics.PageEnd("性别选择页");
            if (((Sex)BindingContext).visible)
            {
                UserDialogs.Instance.ShowLoading("数据提交中");
                // Only the tapped value is sent, under the key sex.
                await new UserClient().UpdateUsers(new Dictionary<string, string> { { "sex", ((Sex)e.Item).value } });
                UserDialogs.Instance.HideLoading();
            }
            else
            {
                // Sends the whole list, in which only the tapped row has visible set to true.
                MessagingCenter.Send<MySex, ObservableCollection<Sex>>(this, SelectSexComplated, list);
            }
            // Pops only after the save has finished or the message has been sent.
            await Navigation.PopAsync();
        }

        void back_Tapped(object sender, EventArgs e)
        {
            UmengAnalytics.PageEnd("性别选择页");
            Navigation.PopAsync();
        }

        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
    }
}

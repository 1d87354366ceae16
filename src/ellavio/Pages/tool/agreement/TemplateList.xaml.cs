/*
 * Lets the user fill in the fields of an agreement template and turn them into an image that is
 * sent to the open chat page. When the binding context is set to an Agreement, its settings JSON
 * is parsed into one EntryObject per property and shown in listView. The entry handlers copy each
 * typed text into the matching item's val by key and show or hide a clear icon. Tapping create
 * sends the agreement id and every key/val pair to MaterialClient.GetAgreementDetail, hands the
 * returned image to the chat page and pops back. Analytics page start and end calls bracket the
 * page's life.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ellavio.Model;
using ellavio.Model.Tool;
using ellavio.Logic;
using ellavio.DS.Linphone;
using FormsControls.Base;

using System.Collections.ObjectModel;
using ellavio.Logic.Tool;
using Newtonsoft.Json.Linq;
using Plugin.MediaManager.Abstractions.Implementations;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using ellavio.Logic.Utility;
using Acr.UserDialogs;


namespace ellavio.Pages.tool.agreement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TemplateList : ContentPage,IAnimationPage
    {

        public const string pageName = "ellavio.Pages.tool.agreement.TemplateList";
        ellavio.Logic.Tool.MaterialClient MaterialClient;
		Agreement agreement;
        /// <summary>
        /// Set as listView's ItemsSource, so items added here appear as rows; the handlers find
        /// rows in it by key.
        /// </summary>
        ObservableCollection<EntryObject> list;

        public IPageAnimation PageAnimation { get; } = new PushPageAnimation
        {
            Duration = AnimationDuration.Short,
            Subtype = AnimationSubtype.FromRight,
        };

		public TemplateList()
        {
            MaterialClient = new ellavio.Logic.Tool.MaterialClient();
            list = new ObservableCollection<EntryObject>();

            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            BindingContextChanged +=TemplateList_BindingContextChanged;
            listView.ItemsSource = list;

            DS.DSHelper.UmengAnalytics.PageStart("电子合同编辑页");
		}

		void TemplateList_BindingContextChanged(object sender, EventArgs e)
		{
			
			// A null context leaves the name label and the list untouched.
			agreement = (Agreement)BindingContext;
			if (agreement == null)
			{
				return;
			}

            NameLabel.Text = agreement.name == null ?"" : agreement.name;

            // settings must hold a JSON object, or JObject.Parse throws. Each top-level property
            // becomes one row: {"a":"1"} gives key "a", value "1" and an empty val that waits for
            // input.
            JObject objArr =  JObject.Parse(agreement.settings);
            foreach (KeyValuePair<string,JToken> keyvalue in objArr)
            {
                EntryObject entryObj = new EntryObject();
                entryObj.key = keyvalue.Key;
                entryObj.value = keyvalue.Value.ToString();
                entryObj.val = "";
                list.Add(entryObj);
            }

		}

        void OnClearTapped(object sender, EventArgs args)
        {
            StackLayout stack = sender as StackLayout;
            // Relies on the row layout: the tapped StackLayout's ClassId is the row key, and the
            // first child of its AbsoluteLayout parent is the Entry.
            Entry entry = (stack.Parent as  AbsoluteLayout).Children.First() as Entry;

            // Changing the Entry text raises TextChanged, which also hides the clear icon.
            entry.Text = "";

            string key = stack.ClassId;

            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].key == key)
                {
                    list[i].val = "";
                    break;
                }

            }

        }

        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The Entry's ClassId carries the row key, and only the first row with that key is
            // updated.
            string key = (sender as Entry).ClassId;
            string value = (sender as Entry).Text;

            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].key == key)
                {
                    list[i].val = value;
                    break;
                }
            }

            // The clear icon is the last child of the StackLayout that is the last child of the
            // Entry's parent. It shows only while the text is non-empty.
            Image img = ((((sender as Entry).Parent as AbsoluteLayout).Children.Last() as StackLayout)?.Children.Last() as Image);

            if (value.Length > 0)
            {
                img.IsVisible = true;
            }
            else {
                img.IsVisible = false;
            }

        }

        void Entry_focused(object sender, FocusEventArgs e)
        {
            Image img = ((((sender as Entry).Parent as AbsoluteLayout).Children.Last() as StackLayout)?.Children.Last() as Image);
            if((sender as Entry).Text.Length > 0) {
                img.IsVisible = true;
            }
        }

        void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            // Hides the clear icon whenever the Entry loses focus, whatever its text.
            Image img = ((((sender as Entry).Parent as AbsoluteLayout).Children.Last() as StackLayout)?.Children.Last() as Image);
            img.IsVisible = false;
        }


        void onCreateImgTapped(object sender, EventArgs args)
        {
            // Starts CreateImage without awaiting it, so the tap handler returns at once.
            CreateImage();
        }

		async Task  CreateImage(){
            Dictionary<string, string> agreementParam = new Dictionary<string, string>();

            // Keys in settings must differ from "id" and from each other, because Dictionary.Add
            // throws on a repeated key.
            agreementParam.Add("id",agreement.id);

			for (int i = 0;i < list.Count; i++)
            {
                agreementParam.Add(list[i].key, list[i].val);
            }

            UserDialogs.Instance.ShowLoading(PageTextResource.TipPageLoading);
			AgreementImageModel model = await MaterialClient.GetAgreementDetail(agreementParam);
            UserDialogs.Instance.HideLoading();
            // A null model leaves the user on this page with the fields as typed.
            if (model != null)
            {
                //提交聊天页片
                App.openChatPage?.ShowChatPopAgreemetImage(this.agreement.name, model.id, model.picPath);

                //退出到聊天页
                await Navigation.PopAsync();
            }
        }

        void onBackTapped(object sender, EventArgs args)
        {
            // Leaves the page only when PageUtility.DelayOperate allows it for this key.
            if (PageUtility.DelayOperate("ellavio.Pages.tool.agreement.TemplateListback"))
            {
                DS.DSHelper.UmengAnalytics.PageEnd("电子合同编辑页");
                Navigation.PopAsync();
            }
            
        }

        protected override bool OnBackButtonPressed()
        {
            // Ends the same analytics page label that the constructor started when the system back
            // button is used.
            DS.DSHelper.UmengAnalytics.PageEnd("电子合同编辑页");
            return base.OnBackButtonPressed();
        }

        public void OnAnimationStarted(bool isPopAnimation) { }
        public void OnAnimationFinished(bool isPopAnimation) { }
    }
}

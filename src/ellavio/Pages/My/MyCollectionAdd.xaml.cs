/*
 * Lets the user type text into an editor and post it as a collection entry through CollectClient.
 * A button click first passes this page's name to OpenPageVerification, and AddCollect runs only
 * when that returns true. AddCollect rejects empty or placeholder text, builds the form fields,
 * awaits the client, then pops the page on status 1 or toasts the returned error.
 */
using Acr.UserDialogs;
using ellavio.Logic.Api;
using ellavio.Logic.Utility;
using ellavio.Model.Chat;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ellavio.Pages.My
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyCollectionAdd : ContentPage
    {
		public const string pageName = "ellavio.Pages.My.MyCollectionAdd";
		public MyCollectionAdd()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // Clears the editor on focus only while it still contains the placeholder prompt, so
            // typed text is kept.
            ContentEditor.Focused += (sender, e) =>
            {
                if (ContentEditor.Text.IndexOf("填写您要收藏的内容") >=0) {
                    ContentEditor.Text = "";
                }
            };
        }

        void Handle_Clicked(object sender, System.EventArgs e)
        {
            if (ellavio.Logic.Utility.PageUtility.OpenPageVerification(pageName))
            {
                AddCollect();
            }
        }

        void onBackTapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

		private async void AddCollect() {
			if (string.IsNullOrEmpty(ContentEditor.Text) || ContentEditor.Text.IndexOf("填写您要收藏的内容") >= 0)
			{
				UserDialogs.Instance.Toast("收藏内容不能为空");
				return;
			}

			Dictionary<string, string> postData = new Dictionary<string, string>();
            postData.Add("type", "20");
            postData.Add("linkid", "");
			var name = ContentEditor.Text;
            // Text over 100 characters is cut to its first 99: 150 characters give a 99-character
            // name, while exactly 100 stay whole.
            if (name.Length > 100) {
                name = name.Substring(0, 99);
            }
            postData.Add("name", name);
			postData.Add("img", "");
			// Content always carries the full untruncated text.
			postData.Add("content", ContentEditor.Text);

            var client = new CollectClient();
			AddCollect result = await client.AddCollect(postData);
			if (result.status == 1)
			{
				UserDialogs.Instance.Toast("收藏成功");
				await Navigation.PopAsync();
			}
			else {
				UserDialogs.Instance.Toast(result.error);
			}
		}
    }
}

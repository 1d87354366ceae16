/*
 * Shows the detail of one dynamic message taken from a DynamicInfo binding context (avatar, name,
 * text, time, likers and a grid of pictures) and lets the current user like or unlike it. Setting
 * BindingContext runs LoadData, which fills the labels and builds the picture grid. The like
 * toggle treats the visibility of LikeimgFull as whether the user has already liked the message.
 * After a successful server call it edits the count and name labels in place instead of reloading.
 * The analytics page start logged in the constructor is ended on both back paths.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AsNum.XFControls;
using FormsControls.Base;
using ellavio.Pages.Chat;
using ellavio.Model.Server;
using ellavio.Model.Dynamic;
using ellavio.Logic;
using System.Threading.Tasks;
using ellavio.Logic.Dynamic;
using Acr.UserDialogs;

namespace ellavio.Pages.Dynamic
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DynamicMsgDetail : ContentPage, IAnimationPage
	{
		public const string pageName = "ellavio.Pages.Dynamic.DynamicMsgDetail";
		public IPageAnimation PageAnimation { get; } = new PushPageAnimation
		{
			Duration = AnimationDuration.Short,
			Subtype = AnimationSubtype.FromRight
		};
		/// <summary>
		/// Kept from LoadData so the like handlers know which message id to send.
		/// </summary>
		private DynamicMessage dynamicMessage;
		public DynamicMsgDetail()
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);
			// LoadData runs only once a binding context is assigned, so the page shows nothing
			// until then.
			this.BindingContextChanged += DynamicMsgDetail_BindingContextChanged;
			ellavio.DS.DSHelper.UmengAnalytics.PageStart("动态消息详情页");
		}

		private void DynamicMsgDetail_BindingContextChanged(object sender, EventArgs e)
		{
			DynamicInfo dinfo = (DynamicInfo)this.BindingContext;
			// A null context, for example when the context is cleared, is ignored so the labels
			// keep their last values.
			if (dinfo == null) return;
			LoadData(dinfo);
		}
		private void LoadData(DynamicInfo dinfo)
		{
			dynamicMessage = dinfo.dynamic;
			int userId = UserInfo.GetUserId();
			//用户头像
			if (dynamicMessage.img != null)
				touXimg.Source = dynamicMessage.img.Split(',')[0];
			else
				touXimg.Source = dinfo.sex == 1 ? "man_white.png" : "woman_white.png";
			nameLabel.Text = dynamicMessage.name;
			contentLabel.Text = dynamicMessage.content;
			createtimeLabel.Text = dynamicMessage.createtime;
			//赞列表
			if (dynamicMessage.zanlist != null && dynamicMessage.zanlist.Count > 0)
			{
				zanCountLabel.Text = dynamicMessage.zanlist.Count + "";
				bool bFlag = false;
				string zanNamesStr = "";
				for (int i = 0; i < dynamicMessage.zanlist.Count; i++)
				{
					// Marks the heart as filled when the signed-in user's id appears among the
					// likers.
					if (userId == dynamicMessage.zanlist[i].uid) bFlag = true;
					if (i == dynamicMessage.zanlist.Count - 1)
						zanNamesStr += dynamicMessage.zanlist[i].rzname;
					else
						zanNamesStr += dynamicMessage.zanlist[i].rzname + ",";
				}
				zanlistNameLabel.Text = zanNamesStr;
				if (bFlag)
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
			//动向九图
			if (dynamicMessage.imgs != null)
			{
				var imgAry = dynamicMessage.imgs.Split(',');
				// The row count comes from three pictures per row: 7 entries give ceil(7/3) = 3
				// rows, and the loop adds 2 of them.
				int rowNum = (int)Math.Ceiling(imgAry.Length / 3.0);
				for (int i = 0; i < rowNum - 1; i++)
				{
					grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80) });
				}
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
				for (int i = 0; i < imgAry.Length - 1; i++)
				{
					if (imgAry[i].Length > 0)
					{
						int col = 0;//列
						int row = 0;//行
						row = i / 3;
						col = i % 3;
						string[] tmpAry = imgAry[i].Split('|');
						string imgUrl = tmpAry[0];
						if (tmpAry.Length == 2) imgUrl = tmpAry[1];
						if (imgUrl.IndexOf("http://") == -1) imgUrl = "http://" + imgUrl;
						grid.Children.Add(new Image { Source = imgUrl, Aspect = Aspect.AspectFill }, col, row);
					}
				}
			}
		}

		private void onBackTapped(Object sender, EventArgs args)
		{
			ellavio.DS.DSHelper.UmengAnalytics.PageEnd("动态消息详情页");
			Navigation.PopAsync(true);
		}
		protected override bool OnBackButtonPressed()
		{
			ellavio.DS.DSHelper.UmengAnalytics.PageEnd("动态消息详情页");
			return base.OnBackButtonPressed();
		}

		/// <summary>
		/// The broadcast is sent whether or not the server call succeeded.
		/// </summary>
		private async void onZanTapped(Object sender, EventArgs args)
		{
            if (LikeimgFull.IsVisible)
				await this.DelDunamicPraised(dynamicMessage.id);
			else
				await this.AddDunamicPraised(dynamicMessage.id);
			//brocast更新动态界面
			MessagingCenter.Send<ChatView, bool>(ChatView.Current, "RefreshDynamic", true);
		}
		/// <summary>
		/// 赞动态
		/// </summary>
		private async Task AddDunamicPraised(int id)
		{
			DynamicClient client = new DynamicClient();
			var user = UserInfo.GetUser();
			ServerState ss = await client.AddDunamicPraise(user.id, dynamicMessage.id);
			if (ss.status == 1)
			{
				if (user != null)
				{
					int count = 0;
					try
					{
						// If the label text does not parse, count stays 0, the count label is left
						// unchanged, and the name list is replaced by the user's name alone.
						count = Convert.ToInt32(zanCountLabel.Text);
						zanCountLabel.Text = (count + 1) + "";
					}
					catch
					{
					}
					zanlistNameLabel.Text = count > 0 ? zanlistNameLabel.Text + "," + user.name : user.name;
				}
				LikeimgEmpty.IsVisible = false;
				LikeimgFull.IsVisible = true;
			}
			else
			{
				UserDialogs.Instance.Toast(ss.error);
			}
		}
		/// <summary>
		/// 删除赞
		/// </summary>
		private async Task DelDunamicPraised(int id)
		{
			DynamicClient client = new DynamicClient();
			ServerState ss = await client.DelDunamicPraise(id);
			if (ss.status == 1)
			{
				var user = UserInfo.GetUser();
				if (user != null)
				{
					int count = 0;
					try
					{
						count = Convert.ToInt32(zanCountLabel.Text);
						if (count > 0)
						{
							zanCountLabel.Text = (count - 1) + "";
						}
					}
					catch
					{
					}
					string nameStrs = zanlistNameLabel.Text;
					// The user's name is removed together with one adjacent comma. For "A,Me,B",
					// the index is 2, so the code removes 3 characters from index 1 and leaves
					// "A,B". For "Me,B" it leaves "B", and for "Me" alone Math.Min limits the
					// removal to 2 characters, which leaves "".
					int nameIndex = nameStrs == null ? -1 : nameStrs.IndexOf(user.name);
					if (nameIndex > 0)
						nameStrs = nameStrs.Remove(nameIndex - 1, user.name.Length + 1);
					else if (nameIndex == 0)
						nameStrs = nameStrs.Remove(0, Math.Min(user.name.Length + 1, nameStrs.Length));
					zanlistNameLabel.Text = nameStrs;
				}
				LikeimgEmpty.IsVisible = true;
				LikeimgFull.IsVisible = false;
			}
			else
			{
				UserDialogs.Instance.Toast(ss.error);
			}
		}

		/// <summary>
		/// These animation callbacks do nothing here.
		/// </summary>
		public void OnAnimationStarted(bool isPopAnimation)
		{

		}

		public void OnAnimationFinished(bool isPopAnimation)
		{

		}
	}
}

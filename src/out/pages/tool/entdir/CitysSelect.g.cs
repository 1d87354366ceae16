using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ellavio.Pages.tool.entdir {
	/// <summary>
	/// 省、市选择
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CitysSelect : ContentPage, FormsControls.Base.IAnimationPage {
		public const string pageName = "ellavio.Pages.tool.entdir.CitysSelect";

		private string title; // 类型

		private ellavio.Logic.Tool.EntdirClient entdirClient; // 列表客户端

		private int sid = 0; // 省 id

		private int cid = 0; // 市 id

		private string sname;
		private string cname;

		private ellavio.Model.Location location;

		private List<ellavio.Model.Tool.Citys> list = new List<ellavio.Model.Tool.Citys>();

		private ellavio.Model.Tool.Citys SelectCity;

        public const string SendCitysInfo = "SendCitysInfo";

		public FormsControls.Base.IPageAnimation PageAnimation { get; } = new FormsControls.Base.PushPageAnimation(){
					Duration = FormsControls.Base.AnimationDuration.Short,
					Subtype = FormsControls.Base.AnimationSubtype.FromBottom
				};

		public CitysSelect() {
			this.InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);
            entdirClient = new ellavio.Logic.Tool.EntdirClient();
			this.BindingContextChanged += CitysSelect_BindingContextChanged;
			this.listView.ItemTapped += ListView_ItemTapped;

			DS.DSHelper.UmengAnalytics.PageStart("钢企名录城市选择页");
		}

		void CitysSelect_BindingContextChanged (object sender, EventArgs e) {
			int id = (int)this.BindingContext;
			if (id > 0)
			{
				sid = id;
			}
			title = "省份";
			Ltitle.Text = "选择省份";
			GetAllProvinced();
			GetLocation();
		}

		private async void GetLocation(){
			await System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds( 50 ));
			location = Logic.Utility.LocationUtility.GetMemoryCacheLocation();
			if(location!=null){
				this.LocationLabel.Text = $"{location.Province}-{location.City}";
			}else{
				this.LocationLabel.Text = "正在获取位置...";
				Acr.UserDialogs.UserDialogs.Instance.ShowLoading("正在获取位置...");
				var positions = await Logic.Utility.LocationUtility.GetCurrentLocationNoDefault();
				if(positions!=null){
					location = await Logic.Utility.LocationUtility.ReverseAddress(positions);
					if (location != null) {
						this.LocationLabel.Text = $"{location.Province}-{location.City}";
					
					} else {
						this.LocationLabel.Text = "未知位置,点击刷新";
					}
					Acr.UserDialogs.UserDialogs.Instance.HideLoading();
				}else{
					this.LocationLabel.Text = "未知位置,点击刷新";
					Acr.UserDialogs.UserDialogs.Instance.Toast("没有定位权限");
					Acr.UserDialogs.UserDialogs.Instance.HideLoading();
				}
			}	
		}

		void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			if (title=="省份") 
			{
				var obj = (ellavio.Model.Tool.Citys)this.listView.SelectedItem;
				InitAllCitysed(obj.id);
				sid = obj.id;
                sname = obj.name;
            }
			else
			{
                var obj = (ellavio.Model.Tool.Citys)this.listView.SelectedItem;
                cid = obj.id;
                cname = obj.name;
                var SelectCitysModel = new ellavio.Model.Tool.SelectCitysModel();
                SelectCitysModel.sid = sid;
                SelectCitysModel.cid = cid;
                SelectCitysModel.sname = sname;
                SelectCitysModel.cname = cname;
                MessagingCenter.Send<CitysSelect, ellavio.Model.Tool.SelectCitysModel>(this, SendCitysInfo, SelectCitysModel);
				this.Navigation.PopAsync();
            }
    }

		private async System.Threading.Tasks.Task InitAllCitysed(int id)
		{
			title = "城市";
			Ltitle.Text = "选择"+title;
			var res = await entdirClient.GetCardCity(id);
			if(res.status==1){
				list = res.data;
				if( list != null && list.Count >= 0 ){
					this.listView.ItemsSource = list;
					this.listView.ItemTemplate = new ellavio.Template.ToolListCellDataTemplateSelector("");
				}
			}
		}

		private async System.Threading.Tasks.Task GetAllProvinced()
		{
			var res = await entdirClient.GetCardProvince();
			if(res.status==1){
				list = res.data;
				if( list != null && list.Count >= 0 ){
					int i = 0;
					foreach (var item in list)
					{
						i++;
						if (item.id == sid)
						{
							item.visible = "true";
							SelectCity = item;
							break;
						}
					}
					this.listView.ItemsSource = list;
					this.listView.ItemTemplate = new ellavio.Template.ToolListCellDataTemplateSelector("");
					i = (i - 3 > 0 && list[i - 1].id == sid ? i - 3 : 0) ;
					if (list.Count > 0)
						this.listView.ScrollTo(list[i],ScrollToPosition.Start,false);
				}
			}
		}

		async void OnLocationTapped(object sender, EventArgs args)
		{
			if (location != null)
			{
				var SelectCitysModel = new ellavio.Model.Tool.SelectCitysModel();
                SelectCitysModel.latitude = location.Latitude;
                SelectCitysModel.longitude = location.Longitude;
                SelectCitysModel.sname = location.Province;
                SelectCitysModel.cname = location.City;
                MessagingCenter.Send<CitysSelect, ellavio.Model.Tool.SelectCitysModel>(this, SendCitysInfo, SelectCitysModel);
				this.Navigation.PopAsync();
			}else{
				GetLocation();
			}
		}

		void onBackTapped(object sender, EventArgs args){
			if(Logic.Utility.PageUtility.DelayOperate( $"{pageName}back",1000)){
				DS.DSHelper.UmengAnalytics.PageEnd("钢企名录城市选择页");
				this.Navigation.PopAsync();
			}
		}

		protected override bool OnBackButtonPressed()
		{
			DS.DSHelper.UmengAnalytics.PageEnd("钢企名录城市选择页");
			return base.OnBackButtonPressed();
		}

        public void OnAnimationStarted(bool isPopAnimation)
        {}

        public void OnAnimationFinished(bool isPopAnimation)
        {}
	}
}

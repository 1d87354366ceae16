/*
 * Shows a paged, pull-to-refresh list of Entdir entries filtered by a city id and, when known, by
 * coordinates, and lets the user toggle each entry's pertain flag, call its numbers, pick a city,
 * search, or open related pages. LoadDataByPage is the single fetch path: the constructor,
 * pull-to-refresh, reaching the last row, a city pick, a location update and OnAppearing all call
 * it. Page 1 replaces the list and later pages append to it. The sid, cid, cname and citymodel
 * fields are shared state, set from the cache, the location listener or the city picker, and read
 * on each fetch. Row handlers read a 1-based index from the tapped layout's ClassId to find the
 * entry in list.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using ellavio.Model.Tool;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ellavio.Logic.Tool;
using ellavio.Model.Local;
using System;
using ellavio.Model;
using FormsControls.Base;
using Newtonsoft.Json.Linq;
using ellavio.Logic.Utility;
using System.Threading.Tasks;
using ellavio.Model.Server;
using ellavio.DS.DSHelper;
using Rg.Plugins.Popup.Extensions;

namespace ellavio.Pages.tool.entdir {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EntdirMain : Xamarin.Forms.ContentPage, IAnimationPage {

		//PageAnimation
		public IPageAnimation PageAnimation { get; } = new PushPageAnimation() {
			Duration = AnimationDuration.Short,
			Subtype = AnimationSubtype.FromBottom
		};

		/// <summary>
		/// Source页面的PageName
		/// </summary>
		public const string pageName = "ellavio.Pages.tool.entdir.EntdirMain";

		/// <summary>
		/// 钢企名录的网络请求对象
		/// </summary>
		private EntdirClient entdirClient = new EntdirClient();

		/// <summary>
		/// 钢企名录列表
		/// </summary>
		private ObservableCollection<Entdir> list = new ObservableCollection<Entdir>();

		/// <summary>
		/// 保存当前点击收藏的图标控件
		/// </summary>
		private Image PertainImage;

		/// <summary>
		/// 当前页数
		/// </summary>
		private int page = 1;
		/// <summary>
		/// 每页加载数量
		/// </summary>
		public const double PageSize = 20;

		/// <summary>
		/// 选择区域:省
		/// </summary>
		private int sid = 28;
		/// <summary>
		/// 选择区域:市
		/// </summary>
		private int cid = 326;

		/// <summary>
		/// 省的显示
		/// </summary>
		private string sname;
		/// <summary>
		/// 市的显示
		/// </summary>
		private string cname;
		/// <summary>
		/// 市的详细数据
		/// </summary>
		private SelectCitysModel citymodel;

		/// <summary>
		/// 钢企名录是否需要刷新
		/// </summary>
		public static bool IsNeedRefresh = false;

		/// <summary>
		/// 钢企名录构造函数
		/// </summary>
		public EntdirMain() {
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);
			listView.IsPullToRefreshEnabled = true;
			listView.Refreshing += ListView_Refreshing;
			// The list view is bound once to this collection, so later Clear and Add calls update
			// the rows in place.
			listView.ItemsSource = list;
			// The cached city must be applied before the first load, because LoadDataByPage reads
			// cid and citymodel when it builds its request.
			GetLastSelectCity();//选择城市
			LoadDataByPage(1);//获取数据
			// Clearing the selection right away means tapping the same row again still raises
			// ItemSelected.
			listView.ItemSelected += (sender, e) => { listView.SelectedItem = null; };
            //定位当前城市
            LocationUtility.ListenPositionChanged((location) => {
                // A null fix is ignored, and in that case no reload happens.
                if (location == null)
                    return;
                SelectCitysModel model = new SelectCitysModel();                
                model.latitude = location.Latitude;
                model.longitude = location.Longitude;
                model.sname = location.Province;
                model.cname = location.City;
                // The city fields are replaced only when the fix has both a province and a city
                // name. The reload below runs either way, so each position update refetches page
                // 1.
                if (model != null && model.sname != null && model.sname.Length > 0 && model.cname != null &&
                    model.cname.Length > 0) {
                    citymodel = model;
                    sid = model.sid;
                    cid = model.cid;
                    if (model.cname.Length > 2) {
                        cname = model.cname.Substring(0, 2);
                    } else {
                        cname = model.cname;
                    }
                    // Both names are cut to two characters for the header. For example, a
                    // three-character city name gives only its first two characters after the
                    // dash.
                    this.location.Text = model.sname.Substring(0, 2) + "-" + cname;
                }
              LoadDataByPage(1);
            });

			//开启 Umeng 统计
			UmengAnalytics.PageStart("钢企名录主页");				  

			// LockTools is prepared here because onPhoneTapped reads and changes its IsLock flag.
			LockTools.Init();

		}

		/// <summary>
		/// 获取上一次选择的城市
		/// </summary>
		private void GetLastSelectCity() {
			// The city fields keep their initial values when the cache returns null or a model
			// with an empty province or city name.
			SelectCitysModel model = new ToolDataCache().GetLastSelectCity();
			if (model != null && model.sname != null && model.sname.Length > 0 && model.cname != null &&
				model.cname.Length > 0) {
				citymodel = model;
				sid = model.sid;
				cid = model.cid;
				if (model.cname.Length > 2) {
					cname = model.cname.Substring(0, 2);
				} else {
					cname = model.cname;
				}
				this.location.Text = model.sname.Substring(0, 2) + "-" + cname;
			}

		}

		/// <summary>
		/// 滚动到最后一项时加载下一页数据
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ListView_ItemAppearing(object sender, ItemVisibilityEventArgs e) {
			Entdir entdir = (Entdir)e.Item;
			if (entdir == null || list.Count == 0)
				return;
			// The next page is requested only when the row coming into view is the current last
			// entry, matched by id.
			if (list[list.Count - 1].id == entdir.id) {
				// The next page number is worked out from how many rows are loaded. With 40 rows,
				// Ceiling(40/20) = 2, so page 3 is loaded. With 35 rows, Ceiling(1.75) = 2, which
				// also gives page 3.
				int page = 1 + (int)(Math.Ceiling(list.Count / PageSize));
				this.page = page;
				LoadDataByPage(page);

			}
		}

		/// <summary>
		/// 下拉刷新
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ListView_Refreshing(object sender, EventArgs e) {
			LoadDataByPage(1);
		}

		private async void Added(int index) {
			// The 1-based index is turned into a list position. The entry's flag and icon change
			// only after the server reports status 1.
			ServerState state = await entdirClient.AddCard(list[index - 1].id);
			if (state.status == 1) {
				list[index - 1].pertain = 1;
				// PertainImage is the icon saved by the tap handler, so the reply updates the icon
				// of the last row that was tapped.
				if (PertainImage != null) PertainImage.Source = "pertain.png";
				UserDialogs.Instance.Toast("收藏成功!");
			} else {
				UserDialogs.Instance.Toast(state.error);
			}
		}

		private async void Deled(int index) {
			// This mirrors Added: on status 1 it clears the flag and greys the icon, and on any
			// other status it shows the server's error text.
			ServerState state = await entdirClient.DelCard(list[index - 1].id);
			if (state.status == 1) {
				list[index - 1].pertain = 0;
				if (PertainImage != null) PertainImage.Source = "pertain_gray.png";
				UserDialogs.Instance.Toast("删除收藏成功!");
			} else {
				UserDialogs.Instance.Toast(state.error);
			}
		}

		/// <summary>
		/// 点击收藏
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void onPertainTapped(object sender, EventArgs args) {
			try {
				StackLayout layout = sender as StackLayout;
				// ClassId is read as the 1-based row index that LoadDataByPage stores in each
				// entry. The empty catch quietly ignores a wrong sender, a bad number or an index
				// that is out of range.
				int index = Convert.ToInt32(layout.ClassId);
				PertainImage = layout.Children.First() as Image;
				// A pertain value of 0 means the entry is not yet saved. Any other value sends a
				// delete request instead.
				if (list[index - 1].pertain == 0)
					Added(index);
				else
					Deled(index);
			} catch {
			}

		}

		/// <summary>
		/// 长按收藏
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void OnLongPressingPertain(object sender, MR.Gestures.LongPressEventArgs e) {
			try {
				StackLayout grid = sender as StackLayout;
				int index = Convert.ToInt32(grid.ClassId);
				// On a long press the icon is found further down the tree: the first child
				// StackLayout, then its last child StackLayout, then that layout's first child
				// Image.
				StackLayout layout =
					(grid.Children.First() as StackLayout).Children.Last() as StackLayout;
				PertainImage = layout.Children.First() as Image;
				if (list[index - 1].pertain == 0)
					Added(index);
				else
					Deled(index);

			} catch {
			}
		}


		/// <summary>
		/// 拨打手机号
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void onPhoneTapped(object sender, EventArgs args) {
			int index = Convert.ToInt32((sender as StackLayout).ClassId);
			// A single mobile field can hold several numbers joined by '/'.
			string[] arr = list[index - 1].mobile.Split('/');
			//单个电话号码时直接拨打
			if (arr.Length == 1) {
				// Dialing happens only while IsLock is true. The flag is set to false before the
				// call, and UnLock is given 3 seconds on a background task.
				if (LockTools.IsLock) {
					LockTools.IsLock = false;
					Device.OpenUri(new Uri($"tel:{arr[0]}"));
					//3秒后解锁
					Task.Run(() => {
						LockTools.UnLock(TimeSpan.FromSeconds(3));
					});
				}


			}

			//多个电话号码时弹出选择
			else if (arr.Length > 1) {
				Rg.Plugins.Popup.Pages.PopupPage page = new CallPopupPage();
				// The popup gets the whole array of numbers as its binding context.
				page.BindingContext = arr;
				Navigation.PushPopupAsync(page);
			}

		}

		/// <summary>
		/// 收藏列表
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void onColltionListTapped(object sender, EventArgs args) {
			if (PageUtility.OpenPageVerification("ellavio.Pages.tool.entdir.EntdirCollection")) {
				var page = new EntdirCollection();
				Navigation.PushAsync(page);
			}

		}

		/// <summary>
		/// 选择城市
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private async void onLocationTapped(object sender, EventArgs args) {
			if (PageUtility.OpenPageVerification("ellavio.Pages.tool.entdir.CitysSelect")) {
				// The subscription must be in place before the picker opens so that its
				// SendCitysInfo reply reaches cityinfo. It is removed in cityinfo and in both back
				// handlers.
				MessagingCenter.Subscribe<CitysSelect, SelectCitysModel>(
					this, "SendCitysInfo", cityinfo);

				CitysSelect page = new CitysSelect();
				// The current province id is passed to the picker as its binding context.
				page.BindingContext = sid;
				Navigation.PushAsync(page);
			}
		}

		private void cityinfo(CitysSelect sender, SelectCitysModel model)//通图传 模型
		{
			// Unsubscribing first means each opening of the picker delivers at most one reply.
			MessagingCenter.Unsubscribe<CitysSelect, SelectCitysModel>(
				this, "SendCitysInfo");
			//点击选择城市时回调SelectCitysModel
			citymodel = model;
			// The model is cached even when its names are empty. The fields and the list change
			// only when both names are present.
			new ToolDataCache().SaveLastSelectCity(model);
			if (model.sname != null && model.sname.Length > 0 && model.cname != null &&
			model.cname.Length > 0) {
				sid = model.sid;
				cid = model.cid;
				if (model.cname.Length > 2) {
					cname = model.cname.Substring(0, 2);
				} else {
					cname = model.cname;
				}
				this.location.Text = model.sname.Substring(0, 2) + "-" + cname;
				LoadDataByPage(1);
			}


		}

		/// <summary>
		/// 搜索框
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void onSearchTapped(object sender, EventArgs args) {
			if (PageUtility.OpenPageVerification("ellavio.Pages.tool.entdir.EntdirSearch")) {
				var page = new EntdirSearch();
				Navigation.PushAsync(page);
			}
		}

		/// <summary>
		/// 点击出现这里按钮
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void onShowHereTapped(object sender, EventArgs args) {
			UPUserShowed();
		}




		/// <summary>
		/// 我要展示,跳转到公司完善页面
		/// </summary>
		private async void UPUserShowed() {
			ServerState state = await entdirClient.UPUserShow();
			if (state.status == 1) {
				if (PageUtility.OpenPageVerification("ellavio.Pages.My.MyModifyInfo")) {
					// The notice is shown only when the server accepts the request and the page
					// check passes.
					UserDialogs.Instance.Toast("必须填写“钢厂”和“品名”，才能在钢企名录中展示！");
					var page = new My.MyModifyInfo();
					Navigation.PushAsync(page);
				}

			} else {
				UserDialogs.Instance.Toast(state.error);
			}
		}

		/// <summary>
		/// 退出当前页面
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void onBackTapped(object sender, EventArgs args) {
			// The back handlers repeat the same cleanup so that both exit paths end the
			// subscription and the statistics session.
			MessagingCenter.Unsubscribe<CitysSelect, SelectCitysModel>(
					  this, "SendCitysInfo");
			//结束友盟统计页面
			UmengAnalytics.PageEnd("钢企名录主页");
			Navigation.PopAsync(true);
		}

		/// <summary>
		/// 重写返回按钮
		/// </summary>
		/// <returns>The button pressed.</returns>
		protected override bool OnBackButtonPressed() {
			MessagingCenter.Unsubscribe<CitysSelect, SelectCitysModel>(
					  this, "SendCitysInfo");
			//结束友盟统计页面
			UmengAnalytics.PageEnd("钢企名录主页");
			return base.OnBackButtonPressed();
		}

		/// <summary>
		/// 根据分页加载数据
		/// </summary>
		/// <param name="page"></param>
		private async void LoadDataByPage(int page) {
			this.page = page;
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			// The city filter is sent only when cid is positive, and coordinates only when both
			// are positive.
			if (cid > 0) parameters.Add("city", cid + "");
			parameters.Add("page", page + "");
			if (citymodel != null && citymodel.latitude > 0 && citymodel.longitude > 0) {
				parameters.Add("latitude", citymodel.latitude + "");
				parameters.Add("longitude", citymodel.longitude + "");
			}

			EntdirLoad result = await entdirClient.GetCardList(parameters);

			if (result.status == 1 && result.data != null && result.data.Count >= 0) {
				// The appearing handler is detached while rows are added, so new rows that come
				// into view do not start another load in the middle of the loop.
				listView.ItemAppearing -= ListView_ItemAppearing;
				if (page == 1) list.Clear();
				int number = 1;
				foreach (Entdir entdir in result.data) {
					// Indexes run on across pages. On page 2 the first entry gets (2-1)*20+1 = 21.
					entdir.index = (int)((page - 1) * PageSize + number);
					list.Add(entdir);
					number++;
				}
				listView.ItemAppearing += ListView_ItemAppearing;
			}
			// The refresh spinner is stopped even when the request fails, because this line runs
			// after the success branch either way.
			listView.IsRefreshing = false;

		}

		protected override void OnAppearing() {
			// IsNeedRefresh is static and public, so any code can set it. The flag is cleared
			// before reloading, so one request gives exactly one reload.
			if (IsNeedRefresh) {
				IsNeedRefresh = false;
				LoadDataByPage(1);
			}
			base.OnAppearing();
		}

		public void OnAnimationStarted(bool isPopAnimation) { }

		public void OnAnimationFinished(bool isPopAnimation) { }
	}
}

/*
 * Shows the user's chosen news channels in a four-column grid (MyLayout) and the remaining
 * channels in a second grid (RecommandLayout), and lets the user move tiles between the grids or
 * reorder them. Setting BindingContext to a List<ClassItem> builds the top grid and then starts
 * GetAllClass, which loads the full channel list from the API, or from the cache if that fails,
 * and fills the bottom grid with the channels not already chosen. Each tile is an
 * MR.Gestures.AbsoluteLayout whose LabelModel binding holds its slot index, its grid (status 0
 * top, 1 bottom) and its x/y. Tiles are positioned by TranslateTo, not by layout bounds. IsEdit,
 * IsChange and IsAddLabel decide whether SaveSelfClass runs, which writes both grids to the cache
 * and broadcasts the new top list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MR.Gestures;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Logic.Api;
using ellavio.Logic.news;
using ellavio.Logic.Utility;
using ellavio.Model.Massage;
using ellavio.Model.View;
using ellavio.DS.DSHelper;
using AbsoluteLayout = Xamarin.Forms.AbsoluteLayout;
using Label = Xamarin.Forms.Label;
using Image = Xamarin.Forms.Image;


namespace ellavio.Pages.News
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditLabelPopup : PopupPage
	{
		/// <summary>
		/// MessagingCenter key; SaveSelfClass sends the saved top list (List&lt;ClassItem&gt;)
		/// under it.
		/// </summary>
		public const string UpdateNewsClass = "UpdateNewsClass";
		/// <summary>
		/// MessagingCenter key; Close2 sends the chosen slot index (int) under it.
		/// </summary>
		public const string UpdateNewsClassPositon= "UpdateNewsClassPositon";
		/// <summary>
		/// Key for PageUtility.DelayOperate: preview taps use it as is, while edit taps append
		/// "delay", so the two modes are throttled separately.
		/// </summary>
		public const string pageName = "ellavio.Pages.News.EditLabelPopup";
		private double SreenWidth = ScreenUtility.GetDPS();
		private double SreenHight = ScreenUtility.GetHeightDPS();
		List<ClassItem> classList;
		/// <summary>
		/// Set in EditLabelPopup_BindingContextChanged: width is (screen width - 20) / 4 and height
		/// is half of that, e.g. 380 gives 90 x 45.
		/// </summary>
		private double CellWidth = 0;
		private double CellHight = 0;
		/// <summary>
		/// IsEdit is toggled by the edit button; IsChange is set by tile moves, drags and
		/// server-side pruning; IsAddLabel is set when a bottom tile is added in preview mode so
		/// that closing saves it.
		/// </summary>
		private bool IsEdit = false;
		private bool IsChange = false;
		private bool IsAddLabel = false;
		public EditLabelPopup()
		{
			InitializeComponent();
			this.BindingContextChanged += EditLabelPopup_BindingContextChanged;
			// Paired with the PageEnd call at the end of Close.
			UmengAnalytics.PageStart("标签编辑页");
		}
		private void Close_Tapped(object sender, EventArgs e)
		{
			Close();
		}
		protected override bool OnBackButtonPressed()
		{
			Close();
			// Returning true consumes the back press, so the popup closes through Close and its
			// save prompt.
			return true;
		}
		/// <summary>
		/// 退出
		/// </summary>
		private async Task Close()
		{
			//采纳保存选项后退出
			if (IsChange)
			{
				// DisplayAlert returns true for the first button ("save"); both branches then pop
				// the popup.
				if (await DisplayAlert("", "数据有变，是否保存？", "保存", "直接退出"))
				{
					SaveSelfClass();
					Navigation.PopPopupAsync(true);
				}
				else {   //直接退出
					Navigation.PopPopupAsync(true); 
				}
			}
			else
			{    //否则直接退出，若添加到频道，保存一下;
				if (IsAddLabel)
				{    //点击新闻推荐列表进入
					SaveSelfClass();
					IsAddLabel = false;
				}
				Navigation.PopPopupAsync(true);
		    }          
			UmengAnalytics.PageEnd("标签编辑页");
		}

		/// <summary>
		/// 针对从 新晋推荐面板选中添加;
		/// </summary>
		/// <param name="position">Position.保存后位置</param>
		private void Close2(int position)
		{
			// Reached from a top-grid tap in preview mode.
			if (IsAddLabel)
			{          //若添加过 先保存
                SaveSelfClass();
				IsAddLabel = false;
				//新增完；通知 要在新增完后，可以滑页到新增项目位置
				Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
				{   //保存完采纳 发送要跳转页的位置   
					MessagingCenter.Send<EditLabelPopup, int>(this, UpdateNewsClassPositon, position);
					return false;
				});
			}
			// Sent immediately in every case; when a channel was added, the timer above also
			// resends it once after 500 ms, because returning false stops the timer.
			MessagingCenter.Send<EditLabelPopup, int>(this, UpdateNewsClassPositon, position);
			Navigation.PopPopupAsync(true);
		}
		/// <summary>
		/// 编辑||完成
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		private void OnEditTapped(object sender, EventArgs e)
		{    //编辑状态修改
			// Leaving edit mode saves only when something moved, and IsChange is cleared first.
			if (IsEdit)
			{
				IsEdit = false;
				EditBut.Text = "编辑";
				TipsLabel.Text = "点击进入频道";
				if (IsChange)
				{
					IsChange = false;
					SaveSelfClass();
				}
			}
			else {
				IsEdit = true;
				EditBut.Text = "完成";
				TipsLabel.Text = "拖拽可进行排序";
			}
			// Starts at 1, so child 0 (the first tile added, kept fixed) never shows the close
			// icon.
			for (int i = 1; i < MyLayout.Children.Count; i++)
			{
				var layout = (MR.Gestures.AbsoluteLayout)MyLayout.Children.ElementAt(i);
				SwitchImageVisible(layout, IsEdit);
			}
		}
		/// <summary>
		/// 接收到参数绑定
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		private void EditLabelPopup_BindingContextChanged(object sender, EventArgs e)
		{
			// BindingContext must be a List<ClassItem>. A null or empty list returns here, so
			// neither grid is built and GetAllClass is never started.
			classList = (List<ClassItem>)BindingContext;
			if (classList == null || classList.Count == 0)
			{
				return;
			}
			classList = classList.OrderBy(a => a.ordernum).ToList();
			CellWidth = (SreenWidth - 20) / 4;
			CellHight = CellWidth / 2;
			// Rows are ceil(count / 4), each CellHight + 10 tall, e.g. 6 channels give 2 rows and
			// 2 * (45 + 10) = 110. InitRecommand later resizes both grids from the full list.
			MyLayout.HeightRequest = Math.Ceiling((double)classList.Count / 4) * (CellHight + 10);
			RecommandLayout.HeightRequest = Math.Ceiling((double)classList.Count / 4) * (CellHight + 10);
			InitUI(MyLayout, classList, 0);
			// Not awaited; it runs after the top grid exists because its pruning and exclusion
			// read the top grid and classList.
			GetAllClass();      //请求频道列表
		}
		/// <summary>
		///根据 数据来源，初始化布局
		/// </summary>
		/// <param name="mainlayout">Mainlayout.</param>
		/// <param name="list">List.</param>
		/// <param name="status">Status.0 个性布局上面；1 频道布局下面</param>
		private void InitUI(AbsoluteLayout mainlayout, List<ClassItem> list, int status)
		{
			for (int i = 0; i < list.Count; i++)
			{
                // Every tile gets bounds (0, 0, CellWidth, CellHight) and is moved to its slot by
                // translation. For example, i = 5 lands in column 1, row 1, at x = CellWidth and y
                // = CellHight. The binding's x/y mirror that offset.
                var layout = new MR.Gestures.AbsoluteLayout()
                {
                    BackgroundColor = Color.FromHex("#f3f3f3")
                };    //添加动作层
				layout.Margin = new Thickness(5, 5, 5, 5);
                layout.BindingContext = new LabelModel
                {
                    index = i,
                    status = status,
                    id = list[i].id,
                    name = list[i].name,
                    x = i % 4 * CellWidth,
                    y = (i / 4) * CellHight,
                };
                //点击触发
				layout.Tapped += AbsoluteLayout_Tapped;

				layout.Panning += AbsoluteLayout_Panning;
				layout.Panned += AbsoluteLayout_Panned;
				var color = Color.FromHex("#5c5c5c");
				// A tile with id 0 is drawn red; the pan handlers require id > 0, so it cannot be
				// dragged.
				if (list[i].id == 0)
				{
					color = Color.Red;
				}
                var label = new Label()
			    {			//封装基本模块label
				    Text = list[i].name,
				    HorizontalTextAlignment = TextAlignment.Center,
				    VerticalTextAlignment = TextAlignment.Center,
				    TextColor = color
			    };
			    AbsoluteLayout.SetLayoutBounds(label, new Rectangle(.5, .5, 1, 1));
			    AbsoluteLayout.SetLayoutFlags(label, AbsoluteLayoutFlags.All);

                // The close icon must stay the last child, because SwitchImageVisible takes
                // Children.Last(). Its proportional bounds place it past the tile's top-right
                // corner.
                var img = new Image()
                {     //封装编辑状态标志图
					Source = "close.png",
					IsVisible = false
				};
				AbsoluteLayout.SetLayoutBounds(img, new Rectangle(1.2, -0.2, .5, .5));
				AbsoluteLayout.SetLayoutFlags(img, AbsoluteLayoutFlags.All);
				layout.Children.Add(label);
				layout.Children.Add(img);
				//设置坐标;
				AbsoluteLayout.SetLayoutBounds(layout, new Rectangle(0, 0, CellWidth, CellHight));
				mainlayout.Children.Add(layout);      //添加到图层;
			}
			//初始化位置
			InitPosition(mainlayout);
		}

		private async void AbsoluteLayout_Tapped(object sender, TapEventArgs e)
		{
			// async void event handler; taps are ignored in edit mode for the tile in slot 0 of
			// the top grid.
			if (IsEdit)   //谨遵 编辑状态点击有效
			{
				var tlayout = (MR.Gestures.AbsoluteLayout)sender;
				var tBinding = (LabelModel)tlayout.BindingContext;
				if (tBinding.status == 0 && tBinding.index == 0)     //首个不能操作(推荐)
				{
					return;
				}
				if (PageUtility.DelayOperate($"{pageName}delay", 500))
				{
					// Captured before TranslationByIndex overwrites binding.index;
					// MoveLabelByindex needs the old slot to close the gap.
					int drawindex = tBinding.index;
					if (tBinding.status == 0)
					{    //  将点击布局_移动_至推荐队列;
						SwitchImageVisible(tlayout, false);    //切换编辑图标

						// Appends the tile at slot number equal to the target grid's child count.
						// MoveLabelByindex then shifts every source tile above the old slot down
						// by one, e.g. removing slot 2 of 6 turns slots 3, 4, 5 into 2, 3, 4.
						await TranslationByIndex(RecommandLayout, tlayout, RecommandLayout.Children.Count, 1);
						if (MyLayout.Children.Count>1)         //检查原布局的结构是否紧凑;
						{
							MoveLabelByindex(MyLayout, drawindex);
						}
					}
					else
					{    //否则_点击_的在推荐队列，将点击的_移动_至个人布局；
						// A tile moved into the top grid during edit mode shows its close icon.
						SwitchImageVisible(tlayout, true);
						await TranslationByIndex(MyLayout, tlayout, MyLayout.Children.Count, 0);
						if (RecommandLayout.Children.Count > 0)
						{
							MoveLabelByindex(RecommandLayout, drawindex);
						}
					}
					IsChange = true;   //频道变动
				}
			}
			else {   //预览模式下直接跳转相应频道
				if (PageUtility.DelayOperate(pageName, 500))
				{
					var tlayout = (MR.Gestures.AbsoluteLayout)sender;
					var tBinding = (LabelModel)tlayout.BindingContext;
					var drawindex = tBinding.index;
            		// In preview mode, a top tile closes the popup and reports its slot. A bottom
            		// tile is appended to the top grid with IsAddLabel set; if the bottom grid is
            		// then empty, the lists are saved right away.
            		if (tBinding.status == 0)
				    {   //跳转到指定的频道与last位置相同
						Close2(drawindex);
				    }else {         // n.将推荐的 放到频道底部；添加
						IsAddLabel = true;
						await TranslationByIndex(MyLayout, tlayout, MyLayout.Children.Count, 0);
						if (RecommandLayout.Children.Count > 0)
						{
							MoveLabelByindex(RecommandLayout, drawindex);
						}
						else {   //无可推荐 直接保存;别无动作了
							SaveSelfClass();
							IsAddLabel = false;
						}
				    }
				}
           	}
		}

		/// <summary>
		/// At the end of a pan, the drop point is the tile's slot origin plus the total drag
		/// distance, and FindNearPosition chooses the slot.
		/// </summary>
		private void AbsoluteLayout_Panned(object sender, PanEventArgs e)
		{
			//拖动newlayout 到老的平移位置
			if (IsEdit)
			{
				var layout = (MR.Gestures.AbsoluteLayout)sender;
				var layoutbinding = (LabelModel)layout.BindingContext;
				if (layoutbinding.status == 0 && layoutbinding.id > 0)
				{   //拖动非_第一个_陈列条 (推荐的不动)
					double x = layoutbinding.x + e.TotalDistance.X;
					double y = layoutbinding.y + e.TotalDistance.Y;
					FindNearPosition(layoutbinding.index,layout, x, y);
				}
			}
        }
		/// <summary>
		/// Follows the finger. The binding x/y stay at the slot origin during the pan, so
		/// TotalDistance is always added to the original slot position.
		/// </summary>
		private void AbsoluteLayout_Panning(object sender, PanEventArgs e)
		{
			if (IsEdit)
			{
				var layout = (MR.Gestures.AbsoluteLayout)sender;
				var layoutbinding = (LabelModel)layout.BindingContext;
				if (layoutbinding.status == 0 && layoutbinding.id > 0)
				{
					double x = layoutbinding.x + e.TotalDistance.X;
					double y = layoutbinding.y + e.TotalDistance.Y;
					layout.TranslateTo(x, y);
				}
			}
        }


		#region aboutMethod 基本方法;
		/// <summary>
		/// 初始化布局元素之间的间距
		/// </summary>
		private void InitPosition(AbsoluteLayout mainlayout)
		{
			// A 1 ms TranslateTo places the tiles effectively at once, with slots filled in child
			// order.
			for (int i = 0; i < mainlayout.Children.Count; i++)
			{
				var newlayout = (MR.Gestures.AbsoluteLayout)mainlayout.Children.ElementAt(i);
				newlayout.TranslateTo((i % 4) * CellWidth, (i / 4) * CellHight, 1);
			}
		}

		/// <summary>
		/// 切换布局至指定位置；
		/// </summary>
		/// <param name="index">位号</param>
		/// <param name="layout">动元素</param>
		/// <param name="mainlayout">目标布局</param>
		/// <param name="status">状态标识--便于{查</param>
		private async Task TranslationByIndex(AbsoluteLayout mainlayout, MR.Gestures.AbsoluteLayout layout, int index, int status)
		{
		    // Mutates the shared LabelModel in place, so index, status and x/y move together with
		    // the tile.
		    LabelModel binding = (LabelModel)layout.BindingContext;   //-校正目标位号 索引 等属性
			binding.index = index;
			binding.status = status;
			binding.x = (index % 4) * CellWidth;
			binding.y = (index / 4) * CellHight;
			layout.BindingContext = binding;              //操作布局移动者 坐标转移：TL>>RL;RL>>TL ；
			layout.TranslateTo((index % 4) * CellWidth, (index / 4) * CellHight, 1);
			mainlayout.Children.Add(layout);      //追加到目标布局 图层底部;
		}

		/// <summary>
		/// 依据位号(将位名大于此值的布局)前移一位；
		/// </summary>
		/// <param name="index">Index.</param>
		private async Task MoveLabelByindex(AbsoluteLayout mainlayout, int index)
		{
			for (int i = 0; i < mainlayout.Children.Count; i++)
			{
				var layout = (MR.Gestures.AbsoluteLayout)mainlayout.Children.ElementAt(i);
                var binding = (LabelModel)layout.BindingContext;
				if ((binding.index) > index)
				{   //特征布局_起_占位 置换坐标让出位置
					binding.index = binding.index - 1;         //位名变动;
					binding.x = (binding.index % 4) * CellWidth;
					binding.y = (binding.index / 4) * CellHight;
					layout.BindingContext = binding;          //标签变动
					layout.TranslateTo((binding.index % 4) * CellWidth, (binding.index / 4) * CellHight);      //重画布局;
				}
			}
		}

		/// <summary>
		/// 切换 编辑图片的状态
		/// </summary>
		/// <param name="parent">Parent.指定布局</param>
		/// <param name="visible">If set to <c>true</c> visible.状态</param>
		private void SwitchImageVisible(MR.Gestures.AbsoluteLayout parent, bool visible)
		{     //过滤图片 同时设置可见与否
			var img = (Xamarin.Forms.Image)parent.Children.Last();
			img.IsVisible = visible;
		}

		/// <summary>
		/// 将位与非自定义过程中，判断 位的方位，相关其他项目重定位
		/// </summary>
		/// <param name="drawLayout">Draw layout.指 绘图层</param>
		/// <param name="x">X</param>
		/// <param name="y">Y</param>
		private void FindNearPosition(int drawindex ,MR.Gestures.AbsoluteLayout drawLayout, double x, double y)
		{
			// The hit test uses the dragged tile's centre (x + CellWidth / 2, y + CellHight / 2)
			// against each tile's slot rectangle, with strict bounds. Child 0 is skipped, and
			// position_near must be above 0, so slot 0 is never a drop target.
			int position_near = -1;
			double new_x = x + CellWidth / 2;
			double new_y = y + CellHight / 2;
			for (int i = 1; i < MyLayout.Children.Count; i++)
			{
				var item = (LabelModel)((MR.Gestures.AbsoluteLayout)(MyLayout.Children.ElementAt(i))).BindingContext;
				if ((new_x > item.x) && (new_y > item.y) && (new_x < (item.x + CellWidth)) && (new_y < (item.y + CellHight)))
				{
					position_near = item.index;
					break;
				}
			}
			if (position_near > 0)
			{
				// Dragging forward, e.g. from slot 2 to slot 5, shifts slots 3, 4, 5 back to 2, 3,
				// 4, and the dragged tile takes 5.
				if (position_near > drawindex)
				{     //左移位
					//将拖动的 _起始布局[添加从母体布局_外层的位置与 目标位置相当的项]
					for (int i = 1; i < MyLayout.Children.Count; i++)
					{     //索引小于0 (个性设置的最后一位j外层的 标志位)--不作处理!  (>磁场 ) 左移位
						var layout = (MR.Gestures.AbsoluteLayout)MyLayout.Children.ElementAt(i);
						var binding = (LabelModel)layout.BindingContext;
						if (binding.index > drawindex && binding.index <= position_near)
						{   //操作的区域_布局区:只限于 (起始磁场 ) 与相应位置的区域
							binding.index = binding.index - 1;         //左移一位 操作 >_唯一位
							binding.x = (binding.index % 4) * CellWidth;
							binding.y = (binding.index / 4) * CellHight;
							layout.BindingContext = binding;          //标签变动
							layout.TranslateTo((binding.index % 4) * CellWidth, (binding.index / 4) * CellHight);      //n.单一左旋
						}
					}
					//拖动标签--复位--依据位名==around:new_index
					//平滑状态改变 =bindingdata
					var drawbinding = (LabelModel)drawLayout.BindingContext;
					drawbinding.index = position_near;
					drawbinding.x = (position_near % 4) * CellWidth;
					drawbinding.y = (position_near / 4) * CellHight;
					drawLayout.BindingContext = drawbinding;
					drawLayout.TranslateTo((position_near % 4) * CellWidth, (position_near / 4) * CellHight);
				}
				else {         //右移位
					for (int i = 1; i < MyLayout.Children.Count; i++)
					{     //索引小于0 (个性设置的最后一位j外层的 标志位)-不作处理!
						var layout = (MR.Gestures.AbsoluteLayout)MyLayout.Children.ElementAt(i);
						var binding = (LabelModel)layout.BindingContext;
						if (binding.index < drawindex && binding.index >= position_near)
						{   //右移一位 (起始区_双闭_目标区域)
							binding.index = binding.index + 1;
							binding.x = (binding.index % 4) * CellWidth;
							binding.y = (binding.index / 4) * CellHight;
							layout.BindingContext = binding;          //标签变动
							layout.TranslateTo((binding.index % 4) * CellWidth, (binding.index / 4) * CellHight);      //重画布局;
						}

					}
					var drawbinding = (LabelModel)drawLayout.BindingContext;
					drawbinding.index = position_near;
					drawbinding.x = (position_near % 4) * CellWidth;
					drawbinding.y = (position_near / 4) * CellHight;
					drawLayout.BindingContext = drawbinding;
					drawLayout.TranslateTo((position_near % 4) * CellWidth, (position_near / 4) * CellHight);
				}
				IsChange = true;
			}
			else
			{   //a.重定位置
				// No tile under the centre, so the tile returns to its own slot.
				var drawbinding = (LabelModel)drawLayout.BindingContext;
				drawLayout.TranslateTo((drawbinding.index % 4) * CellWidth, (drawbinding.index / 4) * CellHight);
            }
		}
		//c.保存改变的频道
		private void SaveSelfClass()
		{
			// The lists are built in child order, but ordernum is the tile's slot index, so the
			// saved order comes from ordernum. The cache keys are "SelfClass" and
			// "RecommandClass".
			List<ClassItem> SelfList = new List<ClassItem>();
			List<ClassItem> RecommandList = new List<ClassItem>();
			//处理个性设置 以便本地缓存
			for (int i = 0; i < MyLayout.Children.Count; i++)
			{
				var layout = (MR.Gestures.AbsoluteLayout)MyLayout.Children.ElementAt(i);
				var binding = (LabelModel)layout.BindingContext;
				SelfList.Add(new ClassItem
				{
					id = binding.id,
					name = binding.name,
					ordernum = binding.index
				});
			}
			for (int i = 0; i < RecommandLayout.Children.Count; i++)
			{
				var layout = (MR.Gestures.AbsoluteLayout)RecommandLayout.Children.ElementAt(i);
				var binding = (LabelModel)layout.BindingContext;
				RecommandList.Add(new ClassItem
				{
					id = binding.id,
					name = binding.name,
					ordernum = binding.index
				});
			}
			new NewsDataCache().SaveAllClass(SelfList, "SelfClass");
			new NewsDataCache().SaveAllClass(RecommandList, "RecommandClass");
			// 通知新闻频道发生变化 告知 更新数据源
			MessagingCenter.Send<EditLabelPopup, List<ClassItem>>(this, UpdateNewsClass, SelfList);
		}
		/// <summary>
		/// Reads the cached top list stored by SaveSelfClass.
		/// </summary>
		private List<ClassItem> GetSelfClass()
		{
			return new NewsDataCache().GetAllClass("SelfClass");
		}
		//d.网络请求数据目录，并处理;
		private async Task GetAllClass()
		{
			var api = new ArticleClient();
			// The cached full list is read before the request and compared with the server result
			// only by count.
			var Alldata = new NewsDataCache().GetAllClass("AllClass");
			var Sclass = await api.GetAllClass();
			// Success means status 1 and a non-empty data list; anything else falls back to the
			// cache.
			if (Sclass != null && Sclass.status == 1 && Sclass.data != null && Sclass.data.Count > 0)
			{
				//比较频道好 若小于所有缓存 则关注列表被删除; 将其删除
				if ((Sclass.data.Count) < Alldata.Count)
				{
					// Intersect keeps classList order and drops channels the server no longer
					// lists. The top grid is rebuilt from the result, and IsChange makes the
					// pruned list get saved below.
					var diffList = classList.Intersect(Sclass.data, new ClassItemComparer()).ToList();
					MyLayout.Children.Clear();
					InitUI(MyLayout, diffList, 0);
					IsChange = true;
				}
				else if ((Sclass.data.Count) > Alldata.Count)
				{
					//添加了新的关注更新数据库 保存
					new NewsDataCache().SaveAllClass(Sclass.data, "AllClass");
				}
				InitRecommand(Sclass.data);
				if (IsChange)
				{
					SaveSelfClass();
				}
			}
			else
			{             //加载本地缓存..
				if (Alldata != null && Alldata.Count > 0)
				{
					InitRecommand(Alldata);
				}
			}
		}
		/// <summary>
		/// 加载推荐的频道
		/// </summary>
		/// <param name="list">List.</param>
		private void InitRecommand(List<ClassItem> list)
		{    //设置layout容器
			   //1.动态布局整体大小
			MyLayout.HeightRequest = Math.Ceiling((double)list.Count / 4) * (CellHight + 10);
			// Both grids are sized from the full channel count, so either one can hold every
			// channel.
			RecommandLayout.HeightRequest = Math.Ceiling((double)list.Count / 4) * (CellHight + 10);
			if (classList == null)
			{
				// Falls back to the cached top list when no list came through BindingContext.
				classList = new NewsDataCache().GetAllClass("SelfClass");
			}
			// Only channels not already in the top list, compared with ClassItemComparer, go into
			// the bottom grid.
			var tlist = list.Except(classList, new ClassItemComparer()).ToList();
			if (tlist != null && tlist.Count > 0)
			{
				//2.初始化推荐列表
				InitUI(RecommandLayout, tlist, 1);
			}
  		}
		#endregion
	}
}

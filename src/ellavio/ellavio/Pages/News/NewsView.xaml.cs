/*
 * Shows a horizontal strip of category title labels above a carousel of news lists and keeps the
 * two in step. When the binding context is set to a list of class items, it sorts them by
 * ordernum, builds one tappable label per item whose BindingContext is its index, and gives the
 * same sorted list to the carousel. Tapping a label, or an "UpdateNewsClassPositon" message from
 * the edit-label popup, sets the carousel position. The carousel's Position change then restyles
 * the labels and scrolls the strip so the selected label sits near the centre. Each binding change
 * also refreshes the cached advert file, and the first one checks for an upgrade or shows a
 * one-time popup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FormsControls.Base;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Control;
using ellavio.DS.DSHelper;
using ellavio.Logic.Api;
using ellavio.Logic.Utility;
using ellavio.Model;
using ellavio.Model.DB;
using ellavio.Model.View;
using ellavio.Pages.Upgrade;
using ellavio.Template;

namespace ellavio.Pages.News
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsView : ContentView,IAnimationPage
    {
        /// <summary>
        /// Unselected and selected label colours, shared by the binding rebuild and the Position
        /// handler.
        /// </summary>
        Color DefaultTitleColor;
        Color SelectedTitleColor;

        public NewsView()
        {
            DefaultTitleColor = Color.FromHex("#5C5C5C");
            SelectedTitleColor = Color.FromHex("#4BC1D2");

            PageAnimation = new PushPageAnimation
            {
                Duration = AnimationDuration.Short,
                Subtype = AnimationSubtype.FromBottom
            };

            InitializeComponent();
            _IsFirst = true;
            BindingContextChanged += NewsView_BindingContextChanged;
            SizeChanged += NewsView_SizeChanged;

            newsListCarousel.PropertyChanged += NewsListCarousel_PropertyChanged;
            // The popup sends an int index into the sorted classList, which is also the label and
            // carousel index.
            MessagingCenter.Subscribe<EditLabelPopup, int>(this, "UpdateNewsClassPositon", UpdateNewsClassPositoned);

            InitSettingPage();
        }

        void InitSettingPage()
        {
            // The search icon is hidden on iOS when ScreenUtility.GetDPS() reports a width below
            // 375.
            if (Xamarin.Forms.Device.RuntimePlatform == Device.iOS &&
                ScreenUtility.GetDPS() < 375)
            {
                img_search.IsVisible = false;
            }
        }

        /// <summary>
        /// 跳转到指定的专题界面
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="postion">专题索引编号</param>
        void UpdateNewsClassPositoned(EditLabelPopup arg1, int postion)
        {
            // Labels are built one per classList item, so the label count bounds a valid carousel
            // index; anything outside falls back to the first page.
            if (postion >= 0 && postion < newsTitleLayout.Children.Count)
            {
                newsListCarousel.Position = postion;
            }
            else
            {
                newsListCarousel.Position = 0;
            }
        }

        void NewsListCarousel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Position")
            {
                var position = newsListCarousel.Position;
                //总宽度
                var totalWidth = NewsTab.Width;
                var titleTotalWidth = newsTitleLayout.Width;
                //当前模块的宽度
                var width = newsTitleLayout.Children[position].Width;
                //当前位置
                var x = newsTitleLayout.Children[position].X;

                //偏移
                var offsetX = totalWidth / 2 - width / 2;

                // Example: NewsTab width 360, selected label width 60 at x 400 gives offsetX = 180
                // - 30 = 150 and p = 250, so the label's centre lands at the strip's centre.
                var p = x - offsetX;

                if (p < 0)
                {
                    p = 0;
                }

                // The upper clamp limits p to the strip width minus the tab width plus offsetX;
                // with a strip 800 wide that is 800 - 360 + 150 = 590, so p = 250 is kept.
                if (p > titleTotalWidth - totalWidth + offsetX)
                {
                    p = titleTotalWidth - totalWidth + offsetX;
                }

                for (int i = 0; i < newsTitleLayout.Children.Count; i++)
                {
                    // The cast holds because the binding rebuild adds only Labels to
                    // newsTitleLayout.
                    Label element = (Label)newsTitleLayout.Children[i];
                    element.TextColor = position == i ? SelectedTitleColor : DefaultTitleColor;
                    element.FontAttributes = position == i ? Xamarin.Forms.FontAttributes.Bold : FontAttributes.None;
                }

                // When the strip is no wider than the tab there is nothing to scroll, so it
                // returns to the start. The scroll task is not awaited.
                if (NewsTab.Width != newsTitleLayout.Width)
                {
                    NewsTab.ScrollToAsync(p, 0, true);
                }
                else
                {
                    NewsTab.ScrollToAsync(0, 0, true);
                }
            }
        }

        /// <summary>
        /// Blocks carousel swiping for half a second, and the catch makes sure swiping is turned
        /// back on even if the delay throws.
        /// </summary>
        async Task Swith()
        {
            newsListCarousel.IsSwipingEnabled = false;
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(0.5));
                newsListCarousel.IsSwipingEnabled = true;
            }
            catch
            {
                newsListCarousel.IsSwipingEnabled = true;
            }
        }

        /// <summary>
        /// Limits the upgrade check and first-run popup to the first binding-context change.
        /// </summary>
        public bool IsFirstBinding = true;
        public bool _IsFirst;//是否第一次加载
        /// <summary>
        /// size 变化的时候就重新刷新
        /// </summary>
        void NewsView_SizeChanged(object sender, EventArgs e)
        {
            if (_IsFirst)
            {
                // The carousel gets the height left under the location and tab layouts. It is
                // sized only on the first size change, and later changes leave it as it is.
                var h = Height - (locationLayout.Height + tabLayout.Height);

                newsListCarousel.HeightRequest = h;
                newsListCarousel.WidthRequest = Width;
                _IsFirst = false;
            }
        }

        public IPageAnimation PageAnimation { get; }

        List<Circle> listCircle;

        async void NewsView_BindingContextChanged(object sender, EventArgs e)
        {
            // Not awaited, so the advert cache refresh runs alongside the rest of this handler.
            SaveAdToNext();

            if (IsFirstBinding)
            {
                IsFirstBinding = false;
                // A non-null upgrade result shows the upgrade prompt. Only when there is none does
                // the marker-file check run, so the first-run popup appears once and later
                // bindings skip it.
                var upgradeInfo = await Logic.Upgrade.Get();
                if (upgradeInfo != null)
                {
                    Navigation.PushPopupAsync(new UpgradePrompt(upgradeInfo.Title, upgradeInfo.IsCancel, upgradeInfo.Url, upgradeInfo.IsHotUpdate, upgradeInfo.Content));
                }
                else
                {
                    string path = FileHelper.GetCacheDirectory() + "/first_ywgo_cache.txt";

                    if (!File.Exists(path))
                    {
                        PopupPage popup = new MainPopupPage();
                        Navigation.PushPopupAsync(popup);
                        File.WriteAllText(path, "first overed.");
                    }
                }
            }

            var list = (List<ClassItem>)BindingContext;
            // A null context shows a toast and leaves the current titles and carousel as they are.
            if (list == null)
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("访问服务器失败，正常重试!");
                return;
            }

            // Stored in a field because EditLabel_Tapped passes this same sorted list to the
            // popup, whose positions index into it.
            classList = list.OrderBy(a => a.ordernum).ToList();
            // The rebuild runs on the main thread because this handler resumes after awaits.
            Device.BeginInvokeOnMainThread(() =>
            {
                newsTitleLayout.Children.Clear();

                for (int i = 0; i < classList.Count; i++)
                {
                    var model = classList[i];
                    Label element = new Label
                    {
                        VerticalTextAlignment = TextAlignment.Center,
                        Text = model.name
                    };
                    element.TextColor = i == 0 ? SelectedTitleColor : DefaultTitleColor;
                    element.FontSize = 14;
                    element.Margin = new Thickness(10, 0);
                    element.FontAttributes = i == 0 ? Xamarin.Forms.FontAttributes.Bold : FontAttributes.None;
                    // The label's index, which TitleTap_Tapped reads back to choose the carousel
                    // page.
                    element.BindingContext = i;
                    element.VerticalOptions = LayoutOptions.CenterAndExpand;

                    var tapGesture = new TapGestureRecognizer();
                    tapGesture.Tapped += TitleTap_Tapped;
                    element.GestureRecognizers.Add(tapGesture);


                    newsTitleLayout.Children.Add(element);
                }
                newsListCarousel.ItemTemplate = new NewsListDataTemplateSelector();
                newsListCarousel.ItemsSource = classList;
                newsTitleLayout.IsVisible = true;
                Addimage.IsVisible = true;
                // Resets to the first page. The labels were already styled with index 0 selected,
                // so the result is correct even if Position does not change.
                newsListCarousel.Position = 0;
                NewsTab.ScrollToAsync(0, 0, false);
            });
        }

        async void SaveAdToNext()
        {
            // Saves the "data" array only when the response parses, has status 1 and the array is
            // not empty. Any other outcome, including a parse error, deletes the cached file so
            // old adverts are not kept.
            string result = await ApiClient.PostAsync("appinfo", "GetAdverts");
            bool saved = false;
            string filename = FileHelper.GetCacheDirectory() + "/ywgo_cache_adfilename.txt";
            if (!string.IsNullOrEmpty(result))
            {
                JObject jo = null;
                try
                {
                    jo = JObject.Parse(result);
                }
                catch (Newtonsoft.Json.JsonReaderException)
                {
                }
                if (jo != null)
                {
                    if (jo.Value<int>("status") == 1)
                    {
                        var json = jo.Value<JArray>("data");
                        if (json != null && json.Count > 0)
                        {
                            File.WriteAllText(filename, json.ToString());
                            saved = true;
                        }
                    }
                }
            }

            if (!saved)
            {
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
            }
        }

        private void TitleTap_Tapped(object sender, EventArgs e)
        {
            // The sender is a title label whose BindingContext was set to its index during the
            // rebuild.
            int position = (int)(sender as Label).BindingContext;
            newsListCarousel.Position = position;
        }

        private void OnSearchTapped(object sender, EventArgs args)
        {
            // The page opens only if the check on its full type name passes.
            if (PageUtility.OpenPageVerification("ellavio.Pages.News.NewsSearch"))
            {
                NewsSearch newsSearch = new NewsSearch();
                Navigation.PushAsync(newsSearch);
            }
        }

        List<ClassItem> classList;
        private void EditLabel_Tapped(object sender, EventArgs e)
        {
            if (PageUtility.OpenPageVerification("ellavio.Pages.News.EditLabelPopup"))
            {
                PopupPage editLabelPopup = new EditLabelPopup();
                // The popup gets the same list instance that the carousel shows.
                editLabelPopup.BindingContext = classList;
                Navigation.PushPopupAsync(editLabelPopup);
            }
        }

        /// <summary>
        /// Empty callbacks that IAnimationPage requires; the view does nothing when an animation
        /// starts or finishes.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
    }
}

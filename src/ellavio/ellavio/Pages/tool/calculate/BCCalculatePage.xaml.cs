/*
 * Works out, for one trade, the weight of a single piece, the piece count and the total weight,
 * and keeps a stored list of added results with running sums. When a Trade is bound,
 * tradeTidLoaded fetches its details and builds input rows on the fly: numeric entries for formula
 * variables (isval 0), or a spec picker whose values come from a JSON object (isval 1), plus
 * optional extra inputs and a K-value row. Typing into the entries substitutes their text into the
 * trade's formula strings, which CalculateExpressionUtility evaluates to fill lizhongVal.
 * InputCount and TotalWeight then compute each other, and each handler detaches the other's
 * TextChanged handler so they do not loop. Picker results return through MessagingCenter from
 * ItemSelectPage, and SaveDataCache writes each record into the JArray kept by ToolDataCache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Linq;
using ellavio.Logic.Tool;
using ellavio.Model.Tool;
using ellavio.Pages.tool.mulselect;
using ellavio.Logic.Utility;
using FormsControls.Base;
using Acr.UserDialogs;
using ellavio.Logic.Converter;
using ellavio.DS.DSHelper;

namespace ellavio.Pages.tool.calculate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BCCalculatePage : ContentPage , IAnimationPage
    {
		/// <summary>
		/// The dictionaries and caches are created before InitializeComponent, but the handlers are
		/// wired afterwards because InputCount, TotalWeight and lizhongVal are XAML fields that
		/// only exist once the XAML has loaded. GetDataCache comes last because it writes to the
		/// currentCount and currentTotalweight labels.
		/// </summary>
		public BCCalculatePage ()
		{
            
            dictionaryEntry = new Dictionary<string, Entry>();
            dictionaryUinputsEntry = new Dictionary<string,Entry>();
            dictionaryClearImage = new Dictionary<string,StackLayout>();
            dictionaryLabel = new Dictionary<string, Label>();
            ToolCache = new ToolDataCache();
            JDataCache = new JArray();
            // PageAnimation is get-only, so the constructor is the only place it can be assigned:
            // a short push animation from the left.
            PushPageAnimation pushPageAnimation = new PushPageAnimation();
            pushPageAnimation.Duration = AnimationDuration.Short;
            pushPageAnimation.Subtype = AnimationSubtype.FromLeft;
            PageAnimation = pushPageAnimation;
            InitializeComponent ();
            NavigationPage.SetHasNavigationBar(this,false);
            // Nothing is built here. Rows appear only once a Trade becomes the binding context,
            // and the handler for that starts the server request.
            BindingContextChanged += BCCalculatePage_BindingContextChanged;
            InputCount.TextChanged += InputCountTextChanged;
            InputCount.Focused += InputCount_Focused;
            InputCount.Unfocused += InputCount_Unfocused;
            TotalWeight.TextChanged += TotalWeight_TextChanged;
            TotalWeight.Focused += TotalWeight_Focused;
            TotalWeight.Unfocused += TotalWeight_Unfocused;
            lizhongVal.TextChanged += LizhongVal_TextChanged;
            lizhongVal.Focused += LizhongVal_Focused;
            lizhongVal.Unfocused += LizhongVal_Unfocused;
            GetDataCache();
            UmengAnalytics.PageStart("板材型材管材计算器主页");
		}
        public const string pageName = "ellavio.Pages.tool.calculate.BCCalculatePage";

        /// <summary>
        /// Keyed by the label text taken from showvals. Each Entry's ClassId holds the matching
        /// calvals token, which is the variable name replaced inside tradeTid.weight.
        /// </summary>
        System.Collections.Generic.Dictionary<string, Entry> dictionaryEntry;

        /// <summary>
        /// Keyed by the label text from the uinputs JSON value. Each Entry's ClassId is the JSON
        /// key, which is replaced inside the sumweight and sumnum formulas.
        /// </summary>
        System.Collections.Generic.Dictionary<string, Entry> dictionaryUinputsEntry;

        /// <summary>
        /// Holds the clear buttons, keyed by the ClassId they share with their Entry, so the
        /// handlers can find a button from the sender. A key that appears both in calvals and in
        /// uinputs would make Add throw.
        /// </summary>
        System.Collections.Generic.Dictionary<string, StackLayout> dictionaryClearImage;

        System.Collections.Generic.Dictionary<string, Label> dictionaryLabel;  //需要保存KEY和 value

        /// <summary>
        /// Index of the item currently selected in a picker. The spec picker and the K picker both
        /// read and write this one field, so choosing in one moves the marked item in the other.
        /// </summary>
        int VisivleIndex = 0; //需要显示的属性值

        /// <summary>
        /// weigthL exists only in isval 1 mode. LabelK exists only for typeid 3 trades whose title
        /// contains 毛边板. Both stay null otherwise, which is why later code checks them before use.
        /// </summary>
        Label weigthL, LabelK;

        ToolDataCache ToolCache;

        /// <summary>
        /// In-memory copy of the saved records. It is reloaded from ToolCache by GetDataCache and
        /// written back whole by SaveDataCache.
        /// </summary>
        JArray JDataCache;

        
        /// <summary>
        /// Running piece count and total weight shown at the bottom of the page. GetDataCache
        /// rebuilds them from the cache, and SaveDataCache adds to them.
        /// </summary>
        int AddTotalNum = 0;

        double AddTotalWeight = 0;



        public static bool DataCacheIsChange = false;


        public IPageAnimation PageAnimation
        {
            get;
        }

        public object OtherViewDataCahngeed
        {
            get;
            private set;
        }

     
        /// <summary>
        /// Expects the BindingContext to be a Trade; on null it does nothing. Ltitle is set before
        /// tradeTidLoaded starts, because that method reads Ltitle.Text to decide whether to add
        /// the K row. The task is not awaited, so the rows appear only once the request completes.
        /// </summary>
        private void BCCalculatePage_BindingContextChanged(object sender, EventArgs e)
        {
            Trade trade = (Trade)this.BindingContext;
            if (trade == null)
            {
                return;
            }

            Ltitle.Text = trade.name;
            WeightUnit.Text = trade.weightunit;  //2018.5.10 11:48 重量单位增加，单位也要相应显示
            tradeTidLoaded(trade);
        }


        TradeTid tradeTid;
        /// <summary>
        /// Loads the trade details and builds the whole input area into mainlayout. Nothing changes
        /// unless the response status is 1. The showvals and calvals arrays must line up position
        /// for position, because the same index i picks both the label text and the variable name.
        /// </summary>
        async Task tradeTidLoaded(Trade trade)
        {
            TradeTidLoad res = await new ToolClient().GetTradeByTid(trade.id.ToString());
            if (res.status == 1)
            {
                
                TradeTid tradeData = res.data;
                tradeTid = tradeData;
                // Split takes both characters as separators, backslash and lowercase t. For
                // example, the text a\tb splits into "a", "" and "b"; the empty piece is why the
                // loop below skips zero-length values while still keeping i aligned with calvals.
                showvals = tradeData.showvals.Split('\\', 't');
                calvals = tradeData.calcvals.Split('\\', 't');
                dictionaryEntry.Clear();
                dictionaryLabel.Clear();
                // Formula mode: one labelled numeric Entry per non-empty showvals piece. Each
                // Entry has a clear button overlaid at its right edge inside an AbsoluteLayout.
                if (tradeData.isval == 0)
                {
                    int i;
                    for (i = 0; i < showvals.Length; i++)
                    {
                        if (showvals[i].Length > 0)
                        {
                            AbsoluteLayout ablay = new AbsoluteLayout()
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand
                            };
                            
                            Label lb = new Label { Text = showvals[i], FontSize = 14, HorizontalTextAlignment = TextAlignment.Start };
                            lb.HorizontalOptions = LayoutOptions.Start;
                            lb.VerticalOptions = LayoutOptions.Center;
                            lb.TextColor = Color.FromRgb(153, 153, 153);
                            Entry ete = new Entry
                            {
                                ClassId = calvals[i],
                                FontSize = 14,
                                Placeholder = "填写",
                                PlaceholderColor = Color.FromRgb(172, 172, 172),
                                TextColor = Color.FromRgb(92, 92, 92),
                                Keyboard = Keyboard.Numeric,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.FillAndExpand

                            };
                            // With all flags proportional, the Entry fills the whole
                            // AbsoluteLayout, leaving the clear button to sit on top of it.
                            AbsoluteLayout.SetLayoutBounds(ete, new Rectangle(0, 0.5, 1, 1));
                            AbsoluteLayout.SetLayoutFlags(ete, AbsoluteLayoutFlags.All);
                            
                            StackLayout sL = new StackLayout
                            {
                                ClassId = calvals[i],
                                Padding = new Thickness(0, 0, 0, 0),
                                IsVisible = false
                            };
                            Image imGb = new Image
                            {
                                Source = "close.png",
                                WidthRequest = 16,
                                HeightRequest = 16,
                                VerticalOptions = LayoutOptions.CenterAndExpand
                            };
                            // Only the position is proportional: 98% across and vertically
                            // centred. The 18×18 size is absolute, so the button stays small at
                            // any row width.
                            AbsoluteLayout.SetLayoutBounds(sL, new Rectangle(0.98, 0.5, 18, 18));
                            AbsoluteLayout.SetLayoutFlags(sL, AbsoluteLayoutFlags.PositionProportional);
                            
                           
                            sL.Children.Add(imGb);
                            
                            ablay.Children.Add(ete);
                            ablay.Children.Add(sL);
                            StackLayout sl = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand,Orientation=StackOrientation.Horizontal,BackgroundColor=Color.White, Padding = new Thickness(10, 8, 10, 8) };
                            sl.Children.Add(lb);
                            sl.Children.Add(ablay);

                            // Each row is followed by a 1-unit light grey BoxView that serves as a
                            // separator line.
                            mainlayout.Children.Add(sl);
                            mainlayout.Children.Add(new BoxView { Color = Color.FromRgb(243, 243, 243), HeightRequest = 1 });
                            //值的标签
                            dictionaryEntry.Add(showvals[i], ete);

                            dictionaryClearImage.Add(calvals[i], sL);

                        }
                    }
                }
                else if (tradeData.isval == 1)
                {

                    // Spec mode: weight is a JSON object that maps spec names to per-piece
                    // weights. The first property is shown as the default choice. Its text, for
                    // example "A": "1.5", has its quotes turned into spaces and is split on ':',
                    // giving " A " and "  1.5 " with the padding kept. A name that contains ':'
                    // would produce more pieces.
                    JObject jweight = JObject.Parse(tradeData.weight);
                    firstweight = jweight.First.ToString().Replace('\"', ' ').Split(':');
                    weigthL = new Label { Text = firstweight[0], FontSize = 14 };
                    weigthL.VerticalOptions = LayoutOptions.CenterAndExpand;
                    weigthL.HorizontalOptions = LayoutOptions.EndAndExpand;
                    weigthL.TextColor = Color.FromRgb(92, 92, 92);
                    weigthL.HorizontalTextAlignment = TextAlignment.End;

                    // Opens ItemSelectPage listing every property of jweight in order, with the
                    // one at VisivleIndex marked visible. The choice comes back as the
                    // "SendItemSelect" message handled by itemselected.
                    var tapweithLSL = new TapGestureRecognizer();
                    tapweithLSL.Tapped += (object s, EventArgs e) =>
                    {

                        // The picker is pushed only when PageUtility.OpenPageVerification returns
                        // true for that page name.
                        if (PageUtility.OpenPageVerification("ellavio.Pages.tool.mulselect.ItemSelectPage"))
                        {
                            ItemSelectPage grade = new ItemSelectPage();
                            ItemSelectModel gradeModel = new ItemSelectModel();
                            gradeModel.title = showvals[0];
                            gradeModel.index = VisivleIndex;
                            gradeModel.list = new List<ItemSelect>();
                            int index = 0;
                            foreach (KeyValuePair<String, Newtonsoft.Json.Linq.JToken> item in jweight)
                            {

                                ItemSelect citItme = new ItemSelect();
                                citItme.name = item.Key;
                                citItme.value = item.Value.ToString();
                                citItme.index = index;
                                if (VisivleIndex == index)
                                {
                                    citItme.visible = "true";
                                }
                                else
                                {
                                    citItme.visible = "false";
                                }
                                index++;
                                gradeModel.list.Add(citItme);
                            }
                            grade.BindingContext = gradeModel;
                            Navigation.PushAsync(grade);
                          }

                    };
                    // Builds two rows: one shows the spec attribute name (showvals[0]), the other
                    // shows the selected spec in weigthL with a next arrow.
                    AbsoluteLayout weightLayout = new AbsoluteLayout() { HorizontalOptions = LayoutOptions.FillAndExpand };
                    Label newWeigthL = new Label { Text = "规格属性名", FontSize = 14, TextColor = Color.FromRgb(153, 153, 153) };
                    newWeigthL.HorizontalOptions = LayoutOptions.StartAndExpand;
                    newWeigthL.VerticalOptions = LayoutOptions.CenterAndExpand;
                    newWeigthL.HorizontalTextAlignment = TextAlignment.Start;
                    Label labWeiM = new Label { Text = showvals[0], FontSize = 14, TextColor = Color.FromRgb(92, 92, 92) };
                    labWeiM.HorizontalOptions = LayoutOptions.EndAndExpand;
                    labWeiM.VerticalOptions = LayoutOptions.CenterAndExpand;
                    labWeiM.HorizontalTextAlignment = TextAlignment.End;
                    
                    AbsoluteLayout.SetLayoutBounds(newWeigthL, new Rectangle(0, 0.5, 0.5, 1));
                    AbsoluteLayout.SetLayoutFlags(newWeigthL, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(labWeiM, new Rectangle(1, 0.5, 0.5, 1));
                    AbsoluteLayout.SetLayoutFlags(labWeiM, AbsoluteLayoutFlags.All);
                    weightLayout.Children.Add(newWeigthL);

                    weightLayout.Children.Add(labWeiM);
                    StackLayout weightLS = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand,  Padding = new Thickness(10, 12, 10, 12) };
                    weightLS.Children.Add(weightLayout);

                    AbsoluteLayout wegt = new AbsoluteLayout { HorizontalOptions = LayoutOptions.FillAndExpand };

                        StackLayout wegtsl = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand, Children = { new Image { Source = "next.png", HorizontalOptions = LayoutOptions.EndAndExpand, HeightRequest = 16, WidthRequest = 16 } } };
                    AbsoluteLayout.SetLayoutBounds(weigthL, new Rectangle(0.9, 0.5, 0.5, 1));
                    AbsoluteLayout.SetLayoutFlags(weigthL, AbsoluteLayoutFlags.All);
                    // The arrow stack is stretched over the whole value area, so because the tap
                    // recognizer is attached to it, a tap anywhere on the value opens the picker.
                    AbsoluteLayout.SetLayoutBounds(wegtsl, new Rectangle(1, 0.5, 1, 1));
                    AbsoluteLayout.SetLayoutFlags(wegtsl, AbsoluteLayoutFlags.All);
                    wegt.Children.Add(weigthL);

                    wegt.Children.Add(wegtsl);

                       StackLayout rowLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10, 12, 10, 12) ,
                        Children = { new Label { Text = "规格属性值", FontSize = 14, TextColor = Color.FromRgb(153, 153, 153) ,VerticalOptions=LayoutOptions.CenterAndExpand ,HorizontalTextAlignment=TextAlignment.Start}}
                    };
                    rowLayout.Children.Add(wegt);
                   

                    wegtsl.GestureRecognizers.Add(tapweithLSL);
  
                    mainlayout.Children.Add(weightLS);
                    mainlayout.Children.Add(new BoxView { Color = Color.FromRgb(243, 243, 243), HeightRequest = 1 });
                    mainlayout.Children.Add(rowLayout);
                    mainlayout.Children.Add(new BoxView { Color = Color.FromRgb(243, 243, 243), HeightRequest = 1 });

                    dictionaryLabel.Add("weigthL",weigthL);

                    // This subscription is removed in onBackTapped and OnBackButtonPressed, which
                    // check the same isval == 1 condition.
                    MessagingCenter.Subscribe<ItemSelectPage, ItemSelect>(this, "SendItemSelect", itemselected);
                }

                //2018.5.9 14:18  增加新类型用户输入值

                if (tradeData.uinputs.Length > 0)
                {
                    // Extra user inputs are built in both modes. Each JSON key becomes the Entry
                    // ClassId, used by the count and total formulas, and each value becomes the
                    // label text. An empty uinputs string skips this block.
                    JObject juit = JObject.Parse(tradeData.uinputs);
                    foreach (KeyValuePair<String, JToken> item in juit)
                    {
                        AbsoluteLayout ablay = new AbsoluteLayout()
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        };

                        Label lb = new Label { Text = item.Value.ToString(), FontSize = 14, HorizontalTextAlignment = TextAlignment.Start };
                        lb.HorizontalOptions = LayoutOptions.Start;
                        lb.VerticalOptions = LayoutOptions.Center;
                        lb.TextColor = Color.FromRgb(153, 153, 153);
                        Entry ete2 = new Entry
                        {
                            ClassId = item.Key,
                            FontSize = 14,
                            Placeholder = "填写",
                            PlaceholderColor = Color.FromRgb(172, 172, 172),
                            TextColor = Color.FromRgb(92, 92, 92),
                            Keyboard = Keyboard.Numeric,
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        }; 
                        AbsoluteLayout.SetLayoutBounds(ete2, new Rectangle(0, 0.5, 1, 1));
                        AbsoluteLayout.SetLayoutFlags(ete2, AbsoluteLayoutFlags.All);

                        StackLayout sL = new StackLayout
                        {
                            ClassId = item.Key,
                            Padding = new Thickness(0, 0, 0, 0),
                            IsVisible = false
                        };
                        Image imGb = new Image
                        {
                            Source = "close.png",
                            WidthRequest = 16,
                            HeightRequest = 16,
                            VerticalOptions = LayoutOptions.CenterAndExpand
                        };
                        AbsoluteLayout.SetLayoutBounds(sL, new Rectangle(0.98, 0.5, 18, 18));
                        AbsoluteLayout.SetLayoutFlags(sL, AbsoluteLayoutFlags.PositionProportional);

                        sL.Children.Add(imGb);

                        ablay.Children.Add(ete2);
                        ablay.Children.Add(sL);
                        StackLayout sl = new StackLayout { Orientation = StackOrientation.Horizontal, BackgroundColor = Color.White, Padding = new Thickness(10, 8, 10, 8) };
                        sl.Children.Add(lb);
                        sl.Children.Add(ablay);

                        mainlayout.Children.Add(sl);
                        mainlayout.Children.Add(new BoxView { Color = Color.FromRgb(243, 243, 243), HeightRequest = 1 });
                        //值的标签
                        dictionaryUinputsEntry.Add(item.Value.ToString(), ete2);
                        dictionaryClearImage.Add(item.Key, sL);
                    }
                }
                //清除愿值的值
                foreach (var et in dictionaryEntry)
                {
                    // Formula entries recompute lizhongVal as they change. The extra inputs,
                    // below, only reset the count and total, since they feed those formulas and
                    // not the per-piece weight.
                    et.Value.TextChanged += OndictionaryEntryTextChanged;
                    et.Value.Focused += OndictionaryEntry_Focused;
                    et.Value.Unfocused += OndictionaryEntry_Unfocused;
                }

                foreach (var etui in dictionaryUinputsEntry)
                {
                    etui.Value.TextChanged += dictionaryUinputsEntryTextChanged;
                    etui.Value.Focused += OndictionaryEntry_Focused;
                    etui.Value.Unfocused += OndictionaryEntry_Unfocused;
                }

                // One recognizer is shared by every clear button; the tapped StackLayout's ClassId
                // picks the Entry to empty. Emptying it fires that Entry's TextChanged handler,
                // which hides the button again.
                var tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += (object s, EventArgs e) =>
                {
                    foreach (var et in dictionaryEntry)
                    {
                        if (((StackLayout)s).ClassId == et.Value.ClassId)
                        {
                            et.Value.Text = "";
                            break;
                        }
                    }
                    foreach (var etui in dictionaryUinputsEntry)
                    {
                        if (((StackLayout)s).ClassId == etui.Value.ClassId)
                        {
                            etui.Value.Text = "";
                            break;
                        }
                    }
                };
                foreach (var sl in dictionaryClearImage)
                {
                    sl.Value.GestureRecognizers.Add(tapGesture);
                }

                //2018.5.24 13点52分 修改板材量计算公式
                if (tradeData.typeid == 3 && Ltitle.Text.IndexOf("毛边板") != -1)
                {
                    LabelK = new Label { Text = "否", FontSize = 14, TextColor = Color.FromRgb(92, 92, 92) };
                    LabelK.VerticalOptions = LayoutOptions.CenterAndExpand;
                    LabelK.HorizontalTextAlignment = TextAlignment.End;
                    
                    StackLayout wegtsl = new StackLayout { Orientation = StackOrientation.Horizontal,HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10, 8, 10, 8),
                         Children = {new Label { Text = "K值" ,HorizontalOptions=LayoutOptions.StartAndExpand, VerticalOptions=LayoutOptions.CenterAndExpand, HorizontalTextAlignment=TextAlignment.Start},
                             LabelK,new Image { Source = "next.png", VerticalOptions=LayoutOptions.CenterAndExpand , WidthRequest=16} }
                    };
                    var tapKSL = new TapGestureRecognizer();
                    tapKSL.Tapped += (object s, EventArgs e) =>
                    {

                        if (PageUtility.OpenPageVerification("ellavio.Pages.tool.mulselect.ItemSelectPage"))
                        {
                            ItemSelectPage grade = new ItemSelectPage();
                            ItemSelectModel gradeModel = new ItemSelectModel();
                            
                            gradeModel.title = "K值";
                            gradeModel.list = new List<ItemSelect>();
                            
                            // Two fixed options: 否 with value 0 at index 0, and 是 with value 1 at
                            // index 1. Since VisivleIndex is shared with the spec picker, the
                            // marked option follows whichever picker was used last.
                            gradeModel.list.Add(new ItemSelect() { name = "否", value = "0", index = 0, visible =VisivleIndex==0? "true" :"false" });
                            gradeModel.list.Add(new ItemSelect() { name = "是", value = "1", index = 1, visible = VisivleIndex == 1 ? "true" : "false" });

                            grade.BindingContext = gradeModel;
                            Navigation.PushAsync(grade);
                        }

                    };
                    wegtsl.GestureRecognizers.Add(tapKSL);
                    var wegt = new StackLayout();
                    wegt.Children.Add(wegtsl);
                    wegt.Children.Add(new BoxView { Color = Color.FromRgb(243, 243, 243), HeightRequest = 1 });
                    mainlayout.Children.Add(wegt);
                    MessagingCenter.Subscribe<ItemSelectPage, ItemSelect>(this, "SendKValueSelect", Kselected);
                }

                // firstweight is set only in spec mode, so in formula mode this prefill is skipped
                // and lizhongVal keeps its text.
                if (firstweight != null && firstweight.Length >= 2)
                {
                    lizhongVal.Text = firstweight[1];
                }
            }
        }
        /// <summary>
        /// 2018.5.24 13点52分 修改板材量计算公式
        /// </summary>
        /// <param name="sendar"></param>
        /// <param name="itemSelect"></param>
        void Kselected(ItemSelectPage sendar, ItemSelect itemSelect)
        {
            // Clears the count and total because the per-piece weight is about to change. It then
            // multiplies every formula entry together; any empty or non-numeric entry zeroes the
            // product and leaves lizhongVal alone. This product does not use tradeTid.weight.
            // Example: entries 2, 1.5 and 1 give 3; with 是 and K_T = 10 the factor is 1.0203,
            // giving 3.0609, and ×7.85 gives 24.028065, shown as 24.028.
            LabelK.Text = itemSelect.name;
            InputCount.Text = "";
            TotalWeight.Text = "";
            VisivleIndex = itemSelect.index;
            double calweight = 1;
            foreach (var et in dictionaryEntry)
            {
                if (et.Value != null && et.Value.Text != null && et.Value.Text.Length > 0)
                {
                    try
                    {
                        double i = Convert.ToDouble(et.Value.Text);
                        calweight *= i;
                    }
                    catch (Exception)
                    {
                        calweight = 0;
                        break;
                    }
                }
                else
                {
                    calweight = 0;
                    break;
                }
            }
            if (calweight > 0)
            {

                if (LabelK.Text == "是")
                {
                    calweight *= K_T * 0.0003 + 1.0173;
                }
                lizhongVal.Text = Math.Round(calweight * 7.85, 3, MidpointRounding.AwayFromZero).ToString();
            }

        }
        /// <summary>
        /// firstweight holds the name and weight of the default spec. showvals and calvals are the
        /// parallel label and variable arrays from the server.
        /// </summary>
        string[] firstweight;
        string[] showvals;
        string[] calvals;
        /// <summary>
        /// Receives the spec chosen on ItemSelectPage. The label shows its name, lizhongVal takes
        /// its weight and the index is kept so the picker marks it next time. The count and total
        /// are cleared because they were computed from the old weight.
        /// </summary>
        void itemselected(ItemSelectPage sendar, ItemSelect itemSelect)
        {
            weigthL.Text = itemSelect.name;
            lizhongVal.Text = itemSelect.value;
            VisivleIndex = itemSelect.index;
            InputCount.Text = "";
            TotalWeight.Text = "";
        }

        void onBackTapped(Object sender, EventArgs args)
        {
            // The whole back action runs only when PageUtility.DelayOperate returns true for this
            // key. The unsubscribe conditions mirror those used when subscribing in
            // tradeTidLoaded.
            if (PageUtility.DelayOperate("ellavio.Pages.tool.calculate.BCCalculatePageback"))
            {
                if (tradeTid != null && tradeTid.isval == 1)
                {
                    MessagingCenter.Unsubscribe<ItemSelectPage, ItemSelect>(this, "SendItemSelect");
                }
                //2018.5.24 13点52分 修改板材量计算公式
                if (tradeTid != null && tradeTid.typeid == 3 && Ltitle.Text.IndexOf("毛边板") != -1)
                {
                    MessagingCenter.Unsubscribe<ItemSelectPage, ItemSelect>(this, "SendKValueSelect");
                }
                UmengAnalytics.PageEnd("板材型材管材计算器主页");
                Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Hardware back performs the same unsubscribes and analytics end as the on-screen back
        /// button, then leaves navigation to the base class.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (tradeTid != null && tradeTid.isval == 1)
            {
                MessagingCenter.Unsubscribe<ItemSelectPage, ItemSelect>(this, "SendItemSelect");
            }
            //2018.5.24 13点52分 修改板材量计算公式
            if (tradeTid != null && tradeTid.typeid == 3 && Ltitle.Text.IndexOf("毛边板") != -1)
            {
                MessagingCenter.Unsubscribe<ItemSelectPage, ItemSelect>(this, "SendKValueSelect");
            }
            UmengAnalytics.PageEnd("板材型材管材计算器主页");
            return base.OnBackButtonPressed();

        }

        void onAddTapped(Object sender, EventArgs args)
        {
           
            SaveDataCache();
        }

        /// <summary>
        /// Opens the list of saved records, guarded by the same OpenPageVerification check used for
        /// the pickers.
        /// </summary>
        void onViewAddTapped(Object sender, EventArgs args)
        {
            if (PageUtility.OpenPageVerification("ellavio.Pages.tool.calculate.OtherTotalListView"))
            {
                var otherList = new OtherTotalListView();
                Navigation.PushAsync(otherList);
            }
        }

        /// <summary>
        /// The totals are recomputed from the cache every time the page appears, so the summary
        /// reflects whatever is stored at that moment.
        /// </summary>
        protected override void OnAppearing()
        {
            GetDataCache();
            base.OnAppearing();
        }

        /// <summary>
        /// 该部分为输入框发生变化时调用-------------------------------
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dictionaryUinputsEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            // Shows the clear button while the Entry has text and limits it to four digits after
            // the point. For example, "1.234567" has '.' at index 1 and 7 characters from there
            // on, so it becomes "1.2345"; setting Text re-runs this handler with the shorter
            // value. A leading '.' (index 0) is not trimmed.
            Entry curEntry = (Entry)sender;
            if (curEntry.Text != null && curEntry.Text.Length > 0)
            {
                dictionaryClearImage[curEntry.ClassId].IsVisible = true;
                //2018.6.6  11点49分  增加第一个长度输入限制
                string str = curEntry.Text;
                if (str.IndexOf('.') > 0 && (str.Length - str.IndexOf('.')) > 5)
                {
                    curEntry.Text = str.Substring(0, str.IndexOf('.') + 5);
                }
            }
            else
            {
                dictionaryClearImage[curEntry.ClassId].IsVisible = false;
            }
            InputCount.Text = "";
            TotalWeight.Text = "";
        }


        /// <summary>
        /// Focus loss always hides the clear button. Focus gain below shows it again only when
        /// there is text to clear.
        /// </summary>
        private void OndictionaryEntry_Unfocused(object sender, FocusEventArgs e)
        {
            Entry curEntry = (Entry)sender;
            dictionaryClearImage[curEntry.ClassId].IsVisible = false;
        }

        private void OndictionaryEntry_Focused(object sender, FocusEventArgs e)
        {
            Entry curEntry = (Entry)sender;
            if (curEntry.Text != null && curEntry.Text.Length > 0)
            {
                dictionaryClearImage[curEntry.ClassId].IsVisible = true;
            }
        }


        private void OndictionaryEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            // Same clear-button handling and four-decimal trimming as the extra-input handler.
            // After that, an empty Entry stops here, so clearing a field leaves lizhongVal as it
            // was.
            Entry curEntry = (Entry)sender;
            if (curEntry.Text != null && curEntry.Text.Length > 0)
            {
                dictionaryClearImage[curEntry.ClassId].IsVisible = true;

                
                string str = curEntry.Text;
                if (str.IndexOf('.') > 0 && (str.Length - str.IndexOf('.')) > 5)
                {
                    curEntry.Text = str.Substring(0, str.IndexOf('.') + 5);
                }
            }
            else
            {
                dictionaryClearImage[curEntry.ClassId].IsVisible = false;
            }

            if(curEntry.Text.Length == 0)
            {
                return;
            }

            // The formula is evaluated only if every formula entry is non-empty, numeric and
            // greater than zero. The exception is the one with ClassId "TP", which may be zero or
            // negative. With no formula entries at all, flag stays false.
            bool flag = false;
            string c = tradeTid.weight;
            foreach (var et in dictionaryEntry)
            {
                if (et.Value != null && et.Value.Text != null && et.Value.Text.Length > 0)
                {
                    try
                    {
                        double i = Convert.ToDouble(et.Value.Text);
                        //2018.6.12 9:55增加K为0时，不能计算，这样就只需要对T判断为0就行
                        if ((Convert.ToDouble(et.Value.Text) <= 0) && et.Value.ClassId != "TP")
                        {
                            flag = false;
                            break;
                        }
                        else
                        {
                            flag = true;
                        }
                    }
                    catch (Exception)
                    {
                        flag = false;
                        break;
                    }
                }
                else
                {
                    flag = false;
                    break;
                }
            }
            if (flag && tradeTid.isval == 0)
            {
                // Each variable name is replaced as a plain substring of the formula. For example,
                // with formula "A*B", A = 2 and B = 3, the text becomes "2*3" and evaluates to 6.
                // A name contained in another name, such as T inside TP, is replaced inside that
                // longer name too, so the order of replacement matters.
                foreach (var et in dictionaryEntry)
                {
                    if (et.Value != null && et.Value.Text != null && et.Value.Text.Length > 0)
                    {
                        c = c.Replace(et.Value.ClassId, et.Value.Text);
                        //2018.5.25
                        if ("T" == et.Value.ClassId)
                        {
                            try
                            {
                                // K_T remembers the latest T value for the K factor here and in
                                // Kselected. A non-numeric T leaves the previous value.
                                K_T = Convert.ToDouble(et.Value.Text);
                            }
                            catch
                            { }
                        }
                    }
                }
                double result = CalculateExpressionUtility.Calculate(c);

                //2018.5.24 13点52分 修改板材量计算公式
                if (LabelK != null && LabelK.Text == "是")
                {
                    result *= K_T * 0.0003 + 1.0173;
                }
                // The result is rounded to three places with midpoints going away from zero, so
                // 24.028065 becomes 24.028.
                lizhongVal.Text = Math.Round(result, 3, MidpointRounding.AwayFromZero) + "";
            }
            // The count and total are cleared whether or not a new weight was computed, because
            // they may no longer match the inputs.
            InputCount.Text = "";
            TotalWeight.Text = "";
        }

        /// <summary>
        /// The clear button shows only while lizhongVal has focus, so values filled in by the
        /// formulas or the picker do not reveal it. Editing lizhongVal does not recompute the count
        /// or total.
        /// </summary>
        private void LizhongVal_TextChanged(object sender, TextChangedEventArgs e)
        {
            Entry curEntry = (Entry)sender;
            if (curEntry.Text.Length > 0 && curEntry.IsFocused)
            {
                lizhongValClear.IsVisible = true;
                //2018.6.6  11点49分  增加第一个长度输入限制
                string str = curEntry.Text;
                if (str.IndexOf('.') > 0 && (str.Length - str.IndexOf('.')) > 5)
                {
                    lizhongVal.Text = str.Substring(0, str.IndexOf('.') + 5);
                }
            }
            else
            {
                lizhongValClear.IsVisible = false;
            }
        }


        private void LizhongVal_Unfocused(object sender, FocusEventArgs e)
        {
            lizhongValClear.IsVisible = false;
        }

        private void LizhongVal_Focused(object sender, FocusEventArgs e)
        {
            if (lizhongVal.Text.Length > 0)
            {
                lizhongValClear.IsVisible = true;
            }
        }

        private void TotalWeight_Unfocused(object sender, FocusEventArgs e)
        {
            TotalWeightClear.IsVisible = false;
        }


        /// <summary>
        /// 理论重量获取焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TotalWeight_Focused(object sender, FocusEventArgs e)
        {
            // The direction image and the highlight colour (75, 193, 210) mark TotalWeight as the
            // field being typed into; InputCount goes back to grey.
            DirectionLabel.Source = "cup.png";
            
            InputCount.TextColor = Color.FromRgb(92, 92, 92);
            TotalWeight.TextColor = Color.FromRgb(75, 193, 210);
            if (TotalWeight.Text.Length > 0)
            {
                TotalWeightClear.IsVisible = true;
            }

        }

        private void InputCount_Unfocused(object sender, FocusEventArgs e)
        {
            InputCountClear.IsVisible = false;
        }


        /// <summary>
        /// 件数获取焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InputCount_Focused(object sender, FocusEventArgs e)
        {
            // The mirror of TotalWeight_Focused: a different direction image, with the highlight
            // moved to InputCount.
            DirectionLabel.Source = "cdown.png";
            TotalWeight.TextColor = Color.FromRgb(92, 92, 92);
            InputCount.TextColor = Color.FromRgb(75, 193, 210);
            if (InputCount.Text.Length > 0)
            {
                InputCountClear.IsVisible = true;
            }
        }



        /// <summary>
        /// Computes the total weight from the piece count. The TotalWeight handler is detached
        /// first so that writing TotalWeight.Text does not start the reverse calculation. Every
        /// exit path must reattach it, including the early returns.
        /// </summary>
        private void InputCountTextChanged(object sender, TextChangedEventArgs e)
        {
            //2018.5.18 2点11分  多类型计算，增加下面部分代码
            TotalWeight.TextChanged -= TotalWeight_TextChanged;
            string counttext = ((Entry)sender).Text;
            if (tradeTid == null)
            {
                TotalWeight.TextChanged += TotalWeight_TextChanged;
                return;
            }
           string total = tradeTid.sumweight;
            // Focus() asks for keyboard focus on InputCount and returns whether it succeeded; the
            // total is computed only when it returns true.
            if (counttext != null && counttext.Length > 0 && InputCount.Focus())
            {
                InputCountClear.IsVisible = true;
                try
                {
                    Convert.ToDouble(lizhongVal.Text);
                }
                catch (Exception)
                {
                    TotalWeight.TextChanged += TotalWeight_TextChanged;
                    return;
                }
        
                // The count must parse as an Int32 and lizhongVal as a double. In sumweight,
                // "weight" is replaced first, then "N", then each extra-input key. For example,
                // "weight*N" with weight 2.5 and count 4 becomes "2.5*4", so the total is 10. Any
                // parse or evaluation error is swallowed and TotalWeight keeps its previous text.
                try
                {
                    Convert.ToInt32(counttext);
                    //总重量公式
                    total = total.Replace("weight", lizhongVal.Text);
                    total = total.Replace("N", counttext );
                    //用户输入的重量值
                    if (dictionaryUinputsEntry.Count > 0)
                    {
                        foreach (var et in dictionaryUinputsEntry)
                        {
                            total = total.Replace(et.Value.ClassId, et.Value.Text);
                        }
                    }
                    double r = CalculateExpressionUtility.Calculate(total);
                    TotalWeight.Text = Math.Round(r, 3, MidpointRounding.AwayFromZero).ToString();
                }
                catch (Exception)
                {
                }

            }
            else
            {
                // An empty count also empties the total, since the two must always correspond.
                InputCountClear.IsVisible = false;
                InputCount.Text = "";
                TotalWeight.Text = "";
            }
            
            TotalWeight.TextChanged += TotalWeight_TextChanged;
        }



        /// <summary>
        /// The reverse of InputCountTextChanged: the count is computed from the total while the
        /// InputCount handler is detached, and every exit reattaches it.
        /// </summary>
        private void TotalWeight_TextChanged(object sender, TextChangedEventArgs e)
        {
           
            InputCount.TextChanged -= InputCountTextChanged;
            string totaltext=((Entry)sender).Text;
            if (tradeTid == null)
            {
                InputCount.TextChanged += InputCountTextChanged;
                return;
            }
            string count = tradeTid.sumnum;
            //总重量焦点时
            if (totaltext != null && totaltext.Length >0 && TotalWeight.Focus())
            {
                try
                {
                    Convert.ToDouble(lizhongVal.Text);
                }
                catch (Exception)
                {
                    InputCount.TextChanged += InputCountTextChanged;
                    return;
                }

                // The total is trimmed to four decimals in the same way as the other fields. The
                // new Text re-enters this handler, not the InputCount one.
                if (totaltext.IndexOf('.') > 0 && (totaltext.Length - totaltext.IndexOf('.')) > 5)
                {
                    TotalWeight.Text = totaltext.Substring(0, totaltext.IndexOf('.') + 5);
                }
                // In sumnum, "weight" and "total" are replaced, then the extra-input keys. For
                // example, "total/weight" with total 10 and weight 2.5 gives 4. A result of 10.9
                // would become 10, because the int cast truncates toward zero.
                try
                {
                    Convert.ToDouble(totaltext);
                    count = count.Replace("weight", lizhongVal.Text);
                    count = count.Replace("total", totaltext );
                    //用户输入的重量值
                    if (dictionaryUinputsEntry.Count > 0)
                    {
                        foreach (var et in dictionaryUinputsEntry)
                        {
                            count = count.Replace(et.Value.ClassId, et.Value.Text);
                        }
                    }
                    double r = CalculateExpressionUtility.Calculate(count);
                    InputCount.Text = (int)r + "";
                }
                catch (Exception)
                {
                }
                TotalWeightClear.IsVisible = true;
            }
            else
            {
                TotalWeightClear.IsVisible = false;
                InputCount.Text = "";
                TotalWeight.Text = "";
            }

            InputCount.TextChanged += InputCountTextChanged;
        }

        /// <summary>
        /// Holds the last T value. While it is 0, the K factor K_T × 0.0003 + 1.0173 reduces to
        /// 1.0173.
        /// </summary>
        double K_T;//2018.5.24 13点52分 修改板材量计算公式中间值

        /// <summary>
        /// Clearing lizhongVal also clears the count and total, because both are derived from it.
        /// </summary>
        void onlizhongValClearTapped(Object sender, EventArgs args)
        {
            lizhongVal.Text = "";
            InputCount.Text = "";
            TotalWeight.Text = "";
            lizhongValClear.IsVisible = false;
            InputCountClear.IsVisible = false;
            TotalWeightClear.IsVisible = false;
        }

        /// <summary>
        /// Clearing the count also clears the total. lizhongVal and the formula inputs are kept.
        /// </summary>
        void onInputCountClearTapped(Object sender, EventArgs args)
        {

            InputCount.Text = "";
            TotalWeight.Text = "";
            InputCountClear.IsVisible = false;
            TotalWeightClear.IsVisible = false;
        }

        void onTotalWeightClearTapped(Object sender, EventArgs args)
        {

            InputCount.Text = "";
            TotalWeight.Text = "";
            TotalWeightClear.IsVisible = false;
        }

        void SaveDataCache()
        {
            // In formula mode only the formula entries are checked; in spec mode only the extra
            // inputs are. The names of empty or non-numeric fields are joined after 请输入 into a
            // single toast. For example, two missing fields A and B give "请输入 A B".
            if (tradeTid.isval == 0)
            {
                string notify = "";
                foreach (var st in dictionaryEntry)
                {
                    if (st.Value.Text == null || st.Value.Text.Length == 0)
                    {
                        notify += " " + st.Key;
                    }
                    else
                    {
                        try
                        {
                            Convert.ToDouble(st.Value.Text);
                        }
                        catch (Exception)
                        {
                            notify += " " + st.Key;
                        }
                    }
                }
                if (notify.Length > 0)
                {
                    UserDialogs.Instance.Toast("请输入" + notify);
                    return;
                }
            }
            else
            {
                //2018.4.30 增加一个新类型
                string notify = "";
                foreach (var st in dictionaryUinputsEntry)
                {
                    if (st.Value.Text == null || st.Value.Text.Length == 0)
                    {
                        notify += " " + st.Key;
                    }
                    else
                    {
                        try
                        {
                            Convert.ToDouble(st.Value.Text);
                        }
                        catch (Exception)
                        {
                            notify += " " + st.Key;
                        }
                    }
                }
                if (notify.Length > 0)
                {
                    UserDialogs.Instance.Toast("请输入" + notify);
                    return;
                }
            }

            //2018.4.23 理重不能为0 和 件数不能为0
            if (lizhongVal.Text.Length == 0)
            {
                UserDialogs.Instance.Toast("请输入理重值!");
                return;
            }
            if (InputCount.Text.Length == 0)
            {
                UserDialogs.Instance.Toast("请输入件数和总重量!");
                return;
            }

            if (TotalWeight.Text.Length == 0)
            {
                UserDialogs.Instance.Toast("请输入理论重量!");
                return;
            }

            try
            {
                Convert.ToDouble(lizhongVal.Text);
            }
            catch (Exception)
            {
                UserDialogs.Instance.Toast("理重值错误!");
                return;
            }
            double tw;//2018.11.16 总重量
            try
            {
                // The total is parsed for the running sum and rounded to four places. The record
                // itself keeps the text exactly as shown in the field.
                tw = Math.Round(double.Parse(TotalWeight.Text),4);
            }
            catch (Exception)
            {
                UserDialogs.Instance.Toast("理论重量值错误!");
                return;
            }
            int num;
            try
            {
                num = Convert.ToInt32(InputCount.Text);
            }
            catch (Exception)
            {
                UserDialogs.Instance.Toast("理论件件数错误!");
                return;
            }


            // The record holds the title, count and total as strings, the selected spec under the
            // showvals[0] name, and each input under its label. JObject.Add throws on a duplicate
            // property name, so a label equal to "trade", "num" or "weight" would fail here.
            JObject saveJson = new JObject();
            saveJson.Add("trade", Ltitle.Text);
            saveJson.Add("num", InputCount.Text);
            saveJson.Add("weight", TotalWeight.Text);
            if (weigthL != null)
            {
                saveJson.Add(showvals[0], weigthL.Text);
            }
            foreach (var entry in dictionaryEntry)
            {
                saveJson.Add(entry.Key, entry.Value.Text);

            }
            foreach (var entry in dictionaryUinputsEntry)
            {
                saveJson.Add(entry.Key, entry.Value.Text);

            }
            if (JDataCache == null)
            {
                JDataCache = new JArray();
            }
            // At most 40 records are stored; the 41st is refused before anything is added or
            // saved.
            if (JDataCache.Count >=40)
            {
                UserDialogs.Instance.Toast("最多能添加40条数据!");
                return;
            }
            JDataCache.Add(saveJson);
            // The whole array is written back through ToolCache on each save, and only after that
            // are the on-screen sums updated.
            ToolCache.SaveOther(JDataCache);

            AddTotalNum += num;
            // Rounding each addition to four places keeps these sums equal to the ones
            // GetDataCache rebuilds from the same records.
            AddTotalWeight = Math.Round(AddTotalWeight + tw,4);
            currentCount.Text = AddTotalNum.ToString();
            string strtw = AddTotalWeight.ToString();

            // Small doubles print in exponent form; for example, 0.00001 prints as "1E-05". Such
            // text is passed through CalculateDecimalConverter.DoubleTodecimal before being
            // displayed.
            if (strtw.IndexOf("E-") > 0)
            {

                currentTotalweight.Text = CalculateDecimalConverter.DoubleTodecimal(strtw);
            }
            else
            {
                currentTotalweight.Text = AddTotalWeight.ToString();
            }
        }

        //加载时获取用户计算器的累计数量
        void GetDataCache()
        {

            // When nothing is stored, the labels show 0 and JDataCache becomes null; SaveDataCache
            // creates a fresh array in that case. Otherwise the sums are reset and rebuilt from
            // every record, converting the stored num and weight strings with Value<int> and
            // Value<double>.
            JDataCache = ToolCache.GetOther();
            if (JDataCache == null)
            {
                currentCount.Text = "0";
                currentTotalweight.Text = "0";
                return;
            }
            AddTotalNum = 0;
            AddTotalWeight = 0;
            for (int i = 0; i < JDataCache.Count; i++)
            {

                AddTotalNum += JDataCache[i].Value<int>("num");
                AddTotalWeight = Math.Round(AddTotalWeight + JDataCache[i].Value<double>("weight"), 4);


            }
            currentCount.Text = AddTotalNum.ToString();
            string strtw =  ""+AddTotalWeight;

            if (strtw.IndexOf("E-") > 0)
            {

                currentTotalweight.Text = CalculateDecimalConverter.DoubleTodecimal(strtw);
            }
            else
            {
                currentTotalweight.Text = AddTotalWeight.ToString();
            }



        }

        /// <summary>
        /// Nothing happens when the page animation starts or finishes; these members only satisfy
        /// IAnimationPage.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
            
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
            
        }
    }
}

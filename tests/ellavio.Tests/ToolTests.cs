using System.IO;
using System.Linq;
using System.Text;
using CarouselView.FormsPlugin.Abstractions;
using ellavio.DS.DSHelper;
using ellavio.Logic.Tool;
using ellavio.Logic.Utility;
using ellavio.Model.Tool;
using ellavio.Pages.tool;
using ellavio.Pages.tool.calculate;
using ellavio.Pages.tool.mulselect;
using ellavio.Pages.tool.quote;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace ellavio.Tests
{
    public class ToolTests : AppTest
    {
        public ToolTests(AppFixture fx) : base(fx)
        {
            foreach (var key in new[] { "DATACALCULATION_V2", "DATACALCULATION_V2_OTHER", "LastLzData", "DATAQUOTE_V2" })
                CacheUtility.Remove(key);
        }

        // Taps the row that holds the label with this text (rows whose recognizer has no x:Name).
        static void TapRow(Element page, string text)
        {
            Element e = page.Descendants().OfType<Label>().First(l => l.Text == text);
            View view = null;
            for (; view == null; e = e.Parent)
                view = e.Descendants().OfType<View>().FirstOrDefault(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
            DeviceLoop.Run(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));
        }

        // 完成 on QuoteAdd, a second after the last tap (the page ignores taps within 1 s of each other).
        static void Complete(Page add)
        {
            ((System.Collections.IDictionary)typeof(PageUtility).GetField("lastOperate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
            TapRow(add, "完成");
        }

        // A field BCCalculatePage built from the trade (its ClassId is the formula's key).
        static Entry Field(Page page, string key) => page.Descendants().OfType<Entry>().FirstOrDefault(e => e.ClassId == key);

        // The user focuses the entry, then types.
        static void Enter(InputView entry, string text) => DeviceLoop.Run(() => { entry.Focus(); entry.Text = text; });

        // Picks the row showing this text in the selection page now on top; returns to the page under it.
        void Pick(string text)
        {
            var picker = Top;
            var list = Find<ListView>(picker, "listView");
            Assert.True(Until(() => list.TemplatedItems.Any(c => c.Descendants().OfType<Label>().Any(l => l.Text == text))));
            var cell = list.TemplatedItems.First(c => c.Descendants().OfType<Label>().Any(l => l.Text == text));
            TapItem(list, cell.BindingContext);
            Assert.True(Until(() => Top != picker));
        }

        static string Text(Element page, string name) => page.FindByName(name) is Span span ? span.Text : Find<Label>(page, name).Text;

        // 删除 on the first row of the list, confirmed.
        static void DeleteFirstRow(ListView list)
        {
            DeviceHook.Answer = r => r.Kind == "alert" ? "删除" : null;
            int count = list.Items.Count;
            var del = list.TemplatedItems[0].Descendants().OfType<StackLayout>().First(s => s.ClassId == "1");
            DeviceLoop.Run(() => del.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(del));
            Assert.True(Until(() => list.Items.Count == count - 1));
        }

        // The lines the server drew into a picture it serves (its PNG text chunk).
        string PictureText(string url)
        {
            var bytes = File.ReadAllBytes(Path.Combine(Fx.Server.DataDir, "files", url.Substring(url.LastIndexOf('/') + 1)));
            var png = Encoding.UTF8.GetString(bytes);
            return png.Substring(png.IndexOf("Description") + 16);
        }

        [Fact]
        public void BuildingCalculator_PickMillTradeStandard_CountToWeight_AddsAndRestores()
        {
            var jc = OpenTool<JcMain>("jcTap");
            TapRow(jc, "钢厂");
            Assert.True(Until(() => Top is MulSelectPage && Find<ListView>(Top, "listView").Items.Count == 3));
            Type(Top, "SearchEntry", "hang");
            Assert.Equal(new[] { "汉钢" }, Find<ListView>(Top, "listView").Items.Cast<Steel>().Select(s => s.name));
            Pick("汉钢");
            TapRow(jc, "品名");
            Pick("螺纹钢");
            Assert.Equal("吨/件", Text(jc, "WeightUnit"));
            TapRow(jc, "规格");
            Pick("Φ14*9m");
            Assert.True(Until(() => Find<Entry>(jc, "lizhongVal").Text == "2.17"));
            Assert.StartsWith("最后更新 2024-05-03", Text(jc, "UpdateTime"));

            Enter(Find<Entry>(jc, "InputCount"), "10");
            Assert.Equal("21.7", Find<Entry>(jc, "TotalWeight").Text);
            Enter(Find<Entry>(jc, "TotalWeight"), "43.4");
            Assert.Equal("20", Find<Entry>(jc, "InputCount").Text);
            Click(jc, "加入累计");
            Click(jc, "加入累计");   // the same mill/trade/standard merges into its row
            Assert.Equal(("40", "86.8"), (Text(jc, "currentCount"), Text(jc, "currentTotalweight")));
            var saved = new ToolDataCache().Get();
            Assert.Equal(("汉钢", "螺纹钢", "Φ14*9m", 40, 86.8), (saved.datas.Single().steelv, saved.datas.Single().trade, saved.datas.Single().standard, saved.datas.Single().num, saved.datas.Single().weight));

            var again = Open(() => new JcMain());   // the next open restores the last choice
            Assert.Equal(("汉钢", "螺纹钢", "吨/件", "Φ14*9m", "2.17", "40"), (Text(again, "steelname"), Text(again, "tradename"), Text(again, "WeightUnit"), Text(again, "standardcontent"), Find<Entry>(again, "lizhongVal").Text, Text(again, "currentCount")));
        }

        [Fact]
        public void BuildingCalculator_Checks_NoMill_Bad理重_40Rows()
        {
            var jc = OpenTool<JcMain>("jcTap");
            TapRow(jc, "品名");
            Toasted("请选择钢厂!");
            Click(jc, "加入累计");
            Toasted("请选择钢厂!");

            TapRow(jc, "钢厂");
            Pick("龙钢");
            TapRow(jc, "品名");
            Pick("盘螺");
            TapRow(jc, "规格");
            Pick("Φ8");
            Assert.True(Until(() => Find<Entry>(jc, "lizhongVal").Text == "2.05"));
            Click(jc, "加入累计");
            Toasted("请输入正确的件数和总重量");
            Enter(Find<Entry>(jc, "InputCount"), "3");
            Type(jc, "lizhongVal", "2.0x");
            Click(jc, "加入累计");
            Toasted("请输入正确的理重值!");
            TapRow(jc, "品名");
            Pick("高线");                  // another trade: its standard is chosen again
            Click(jc, "加入累计");
            Toasted("请选择规格!");

            var full = new CalculateDataCache { totalnum = 40, totalweight = 80 };
            for (int i = 1; i <= 40; i++) full.datas.Add(new CalculateData { no = i, steelv = "龙钢", trade = "螺纹钢", standard = "Φ" + i, num = 1, weight = 2, tag = "x_" + i });
            new ToolDataCache().Save(full);
            jc = Open(() => new JcMain());
            Enter(Find<Entry>(jc, "InputCount"), "3");
            Click(jc, "加入累计");
            Toasted("最多能添加40条数据!");
            Assert.Equal(40, new ToolDataCache().Get().datas.Count);
        }

        [Fact]
        public void BuildingTotals_DeleteKeepsTotals_ViewImage_SavesTheServersPicture()
        {
            var jc = OpenTool<JcMain>("jcTap");
            TapRow(jc, "点击查看累计列表");
            Assert.True(Until(() => Top is JcTotalListView));
            TapRow(Top, "查看图片");
            Toasted("当前理重数据为空");
            DeviceLoop.Invoke(() => Nav.PopAsync());

            var cache = new CalculateDataCache { totalnum = 15, totalweight = 32.3 };
            cache.datas.Add(new CalculateData { no = 1, steelv = "龙钢", trade = "螺纹钢", standard = "Φ12*9m", num = 5, weight = 10.67, tag = "1_1_1" });
            cache.datas.Add(new CalculateData { no = 2, steelv = "汉钢", trade = "盘螺", standard = "Φ8", num = 10, weight = 21.63, tag = "2_2_7" });
            new ToolDataCache().Save(cache);
            jc = Open(() => new JcMain());
            TapRow(jc, "点击查看累计列表");
            Assert.True(Until(() => Top is JcTotalListView));
            var totals = Top;
            var list = Find<ListView>(totals, "listView");
            DeleteFirstRow(list);
            Assert.Contains(DeviceHook.History, r => r.Kind == "alert" && r.Message == "是否删除该数据");
            Assert.Equal(("10", "21.63", 1), (Text(totals, "currentCount"), Text(totals, "currentTotalweight"), ((CalculateData)list.Items[0]).no));

            TapRow(totals, "查看图片");
            Assert.True(Until(() => Top is CumulativeImgedPage), string.Join("\n", DeviceHook.History));
            var result = Top;
            Toasted("保存成功");
            var file = ((FileImageSource)Find<Image>(result, "resultimg").Source).File;
            Assert.True(File.Exists(Path.Combine(FileHelper.GetCacheDirectory(), "..", "album", Path.GetFileName(file))));
            Assert.Contains("1. 汉钢 盘螺 Φ8 10件 21.63吨\n合计：10件 21.63吨", Encoding.UTF8.GetString(File.ReadAllBytes(file)));
            Assert.True(Until(() => !Directory.EnumerateFiles(Path.Combine(Fx.Server.DataDir, "files"), "cumulative_*").Any()));   // RemoveImg

            DeviceLoop.Invoke(() => Nav.PopAsync());
            DeviceLoop.Invoke(() => Nav.PopAsync());
            Assert.True(Until(() => Top == jc && Text(jc, "currentCount") == "10"));
        }

        [Fact]
        public void PlateCalculator_FormulaKValueAndCounts_AddsToTotals()
        {
            var pick = OpenTool<OtherMulSelectPage>("bcTap");
            Assert.Equal("板材", Text(pick, "Ltitle"));
            Pick("毛边板");
            var bc = Top;
            Assert.True(Until(() => Field(bc, "L") != null));
            Click(bc, "加入累计");
            Toasted("请输入 厚度(mm) 宽度(m) 长度(m)");
            Enter(Field(bc, "T"), "10");
            Enter(Field(bc, "W"), "1.5");
            Enter(Field(bc, "L"), "6");
            Assert.Equal("706.5", Find<Entry>(bc, "lizhongVal").Text);   // T*W*L*7.85
            TapRow(bc, "K值");
            Pick("是");
            Assert.Equal("720.842", Find<Entry>(bc, "lizhongVal").Text); // x (T*0.0003+1.0173)

            Enter(Find<Entry>(bc, "InputCount"), "2");
            Assert.Equal("1.442", Find<Entry>(bc, "TotalWeight").Text);   // weight*N/1000
            Enter(Find<Entry>(bc, "TotalWeight"), "7.21");
            Assert.Equal("10", Find<Entry>(bc, "InputCount").Text);       // total*1000/weight
            Click(bc, "加入累计");
            Assert.Equal(("10", "7.21"), (Text(bc, "currentCount"), Text(bc, "currentTotalweight")));
            Assert.Equal("6", (string)new ToolDataCache().GetOther().Single()["长度(m)"]);
        }

        [Fact]
        public void SectionCalculator_SpecPicker_UserInputInTheTotal()
        {
            var pick = OpenTool<OtherMulSelectPage>("xcTap");
            Pick("工字钢");
            var bc = Top;
            Assert.True(Until(() => Field(bc, "L") != null));
            Assert.Equal(11.261, double.Parse(Find<Entry>(bc, "lizhongVal").Text));
            TapRow(bc, "规格属性值");
            Pick("16#");
            Assert.Equal("20.513", Find<Entry>(bc, "lizhongVal").Text);
            Enter(Field(bc, "L"), "6");
            Enter(Find<Entry>(bc, "InputCount"), "5");
            Assert.Equal("0.615", Find<Entry>(bc, "TotalWeight").Text);   // weight*L*N/1000
            Click(bc, "加入累计");
            var row = new ToolDataCache().GetOther().Single();
            Assert.Equal(("工字钢", "5", "16#"), ((string)row["trade"], (string)row["num"], (string)row["型号"]));
        }

        [Fact]
        public void PlateTotals_Delete_ViewImage_SaveAndPreview()
        {
            var pick = OpenTool<OtherMulSelectPage>("gcTap");
            Pick("无缝管");
            var bc = Top;
            TapRow(bc, "点击查看累计列表");
            Assert.True(Until(() => Top is OtherTotalListView));
            TapRow(Top, "查看图片");
            Toasted("当前理重数据为空!");
            DeviceLoop.Invoke(() => Nav.PopAsync());

            new ToolDataCache().SaveOther(JArray.Parse(@"[{""trade"":""无缝管"",""num"":""10"",""weight"":""0.616"",""外径(mm)"":""108"",""壁厚(mm)"":""4"",""长度(m)"":""6""},
                                                          {""trade"":""角钢"",""num"":""4"",""weight"":""0.181"",""边宽(mm)"":""50"",""边厚(mm)"":""5"",""长度(m)"":""12""}]"));
            TapRow(bc, "点击查看累计列表");
            Assert.True(Until(() => Top is OtherTotalListView));
            var totals = Top;
            var list = Find<ListView>(totals, "listView");
            DeleteFirstRow(list);
            Assert.Equal(("4", "0.181"), (Text(totals, "currentCount"), Text(totals, "currentTotalweight")));
            Assert.Single(new ToolDataCache().GetOther());

            TapRow(totals, "查看图片");
            Assert.True(Until(() => PopupNavigation.PopupStack.Count == 1), string.Join("\n", DeviceHook.History));
            var popup = PopupNavigation.PopupStack[0];
            var url = ((UriImageSource)Find<Image>(popup, "resultimg").Source).Uri.ToString();
            Assert.Contains("1. 角钢 50*5*12 4件 0.181吨\n合计：4件 0.181吨", PictureText(url));
            Click(popup, "保存图片");
            Assert.True(Until(() => Top is CreateImageResult && PopupNavigation.PopupStack.Count == 0));
            var result = Top;
            Toasted("保存成功");
            Assert.True(Until(() => !File.Exists(Path.Combine(Fx.Server.DataDir, "files", url.Substring(url.LastIndexOf('/') + 1)))));
            TapRow(result, "图片已经保存到手机相册");
            Assert.True(Until(() => Top is ToolPreviewImage));
            var shown = Find<CarouselViewControl>(Top, "imagesListCarousel").ItemsSource.Cast<Model.View.TuJi>().Single().url;
            Assert.Equal(((FileImageSource)Find<Image>(result, "resultimg").Source).File, shown);
        }

        // A logged-in user (the quote sheet starts from their company and mobile) on the quote sheet.
        QuoteMain OpenQuote(string mobile)
        {
            Register(mobile, "secret9", 1);
            LogIn(mobile, "secret9");
            Assert.True(Until(() => Nav.NavigationStack.Count == 1), string.Join("\n", DeviceHook.History));
            return OpenTool<QuoteMain>("quoteTap");
        }

        // 添加 → QuoteAdd: picks 钢厂/品名/库房, types 规格 and 单价, 完成.
        void AddQuote(QuoteMain quote, string steel, string trade, string house, string standard, string price)
        {
            TapRow(quote, "添加");
            Assert.True(Until(() => Top is QuoteAdd));
            var add = Top;
            foreach (var (row, item) in new[] { ("钢厂", steel), ("品名", trade), ("库房", house) })
            {
                TapRow(add, row);
                Assert.True(Until(() => Top is QuoteMulSelect));
                Pick(item);
            }
            Enter(Find<Entry>(add, "standardcontent"), standard);
            Enter(Find<Entry>(add, "price"), price);
            Complete(add);
            Assert.True(Until(() => Top == quote), string.Join("\n", DeviceHook.History));
        }

        [Fact]
        public void QuoteSheet_HeaderKept_AddRowsWithChecks_Delete()
        {
            var quote = OpenQuote("13800000091");
            Assert.Equal(("示例钢贸", "13800000091"), (Find<Entry>(quote, "Company").Text, Find<Entry>(quote, "Mobile").Text));
            Enter(Find<Entry>(quote, "Company"), "长安钢铁");
            Enter(Find<Editor>(quote, "Remark"), "现货 充足\n欢迎来电");

            TapRow(quote, "添加");
            Assert.True(Until(() => Top is QuoteAdd));
            var add = Top;
            Complete(add);
            Toasted("请选择钢厂");
            TapRow(add, "品名");
            Toasted("请选择钢厂!");
            TapRow(add, "钢厂");
            Assert.True(Until(() => Top is QuoteMulSelect && Find<ListView>(Top, "listView").Items.Count == 7));
            Pick("沙钢");
            TapRow(add, "品名");
            Pick("螺纹钢");
            Complete(add);
            Toasted("请选择库房");
            TapRow(add, "库房");
            Pick("西安北库");
            Complete(add);
            Toasted("请输入规格");
            Enter(Find<Entry>(add, "standardcontent"), "HRB400E Φ20*12m9");
            Assert.Equal("HRB400E Φ20*12m", Find<Entry>(add, "standardcontent").Text);   // cut to 15
            Enter(Find<Entry>(add, "price"), "3850.555");
            Assert.Equal("3850.55", Find<Entry>(add, "price").Text);
            Type(add, "standardcontent", "HRB400E Φ20*12m9");                         // not typed: pasted while unfocused
            Complete(add);
            Toasted("规格名称限定15字符");
            Type(add, "standardcontent", "HRB400E Φ20*12m");
            Complete(add);
            Assert.True(Until(() => Top == quote));
            AddQuote(quote, "龙钢", "盘螺", "西安东库", "Φ8", "");

            var list = Find<ListView>(quote, "listView");
            Assert.Equal(new[] { 1, 2, -1 }, list.Items.Cast<Quotedata>().Select(q => q.no));
            Assert.Equal("HRB400E Φ20...", Find<Label>(list.TemplatedItems[0], "standerLabel").Text);
            Assert.Equal(("3850.55", "电议"), (((Quotedata)list.Items[0]).price, ((Quotedata)list.Items[1]).price));
            DeleteFirstRow(list);

            var kept = new ToolDataCache().GetQuote();
            Assert.Equal(("长安钢铁", "13800000091", "现货充足欢迎来电"), (kept.company, kept.mobile, kept.remark));
            Assert.Equal(("龙钢", "盘螺", "Φ8", "西安东库", "电议"), (kept.datas[0].steelv, kept.datas[0].trade, kept.datas[0].standard, kept.datas[0].storehouse, kept.datas[0].price));
            var again = Open(() => new QuoteMain());
            Assert.Equal(("长安钢铁", "现货充足欢迎来电", 2), (Find<Entry>(again, "Company").Text, Find<Editor>(again, "Remark").Text, Find<ListView>(again, "listView").Items.Count));
        }

        [Fact]
        public void QuoteImage_ChecksMobile_Template_PreviewSavesShowsShares()
        {
            var quote = OpenQuote("13800000092");
            AddQuote(quote, "宝钢", "高线", "咸阳库", "Φ6.5", "4100");
            Enter(Find<Entry>(quote, "Mobile"), "");
            Click(quote, "生成报价单图片");
            Toasted("请输入手机号");
            Enter(Find<Entry>(quote, "Mobile"), "1380000009");
            Click(quote, "生成报价单图片");
            Toasted("请输入正确的手机号");
            Enter(Find<Entry>(quote, "Mobile"), "13900000092");
            Click(quote, "生成报价单图片");
            Assert.True(Until(() => Top is Img_templet));

            var tpl = Top;
            Assert.True(Find<CarouselViewControl>(tpl, "imagesListCarousel").Swipe(4));
            TapRow(tpl, "生成");
            Assert.True(Until(() => Top is PreView), string.Join("\n", DeviceHook.History));
            var preview = Top;
            Toasted("保存成功");
            var file = ((FileImageSource)Find<Image>(preview, "resultimg").Source).File;
            Assert.Contains("报价单(圣诞)\n公司：示例钢贸\n电话：13900000092\n1. 宝钢 高线 Φ6.5 咸阳库 4100", Encoding.UTF8.GetString(File.ReadAllBytes(file)));

            TapRow(preview, "点击查看大图");
            Assert.True(Until(() => Top is ToolPreviewImage));
            DeviceLoop.Invoke(() => Nav.PopAsync());
            Click(preview, "分享到动态");
            Assert.True(Until(() => Top is Pages.Dynamic.DynamicPublish && (string)Top.BindingContext == file));
            DeviceLoop.Invoke(() => Nav.PopAsync());
            Assert.True(Until(() => Top == preview));
            Click(preview, "分享给朋友");
            Assert.True(Until(() => Top is Pages.Chat.Multiselect), string.Join("\n", DeviceHook.History));
            var message = (Model.DB.ChatMessage)Top.BindingContext;
            Assert.Equal(Model.DB.ContentType.Chat_Image, message.ContentType);
            var uploaded = message.Content.Split(',')[1];
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(Fx.Server.DataDir, "files", uploaded.Substring(uploaded.LastIndexOf('/') + 1))));
            DeviceLoop.Invoke(() => Nav.PopAsync());
            Assert.True(Until(() => Top == preview));
            DeviceLoop.Run(() => App.SendBackPressed());
            Assert.True(Until(() => Top == tpl && !Directory.EnumerateFiles(Path.Combine(Fx.Server.DataDir, "files"), "offer_*").Any()));
        }
    }
}
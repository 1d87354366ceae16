using FormsControls.Base;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.DS.DSHelper;
using ellavio.Template;
using ellavio.Logic;
using ellavio.Model;
using ellavio.Logic.Tool;
using ellavio.Model.Tool;
using ellavio.Logic.Utility;
using Acr.UserDialogs;
using ellavio.Pages.tool;
using Rg.Plugins.Popup.Extensions;

namespace ellavio.Pages.tool.material
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialPage : ContentPage, IAnimationPage
    {
		public IPageAnimation PageAnimation { get; }
		///<summary>
		///此类为 MaterialPage的构造函数
		///初始化可获取材质书接口、滑动动画效果
		///友盟统计时记录进入页面路径，并记录开始生成材质书时间
		///</summary>
		public const string pageName = "ellavio.Pages.tool.material.MaterialPage";
        MaterialClient materialClient = new MaterialClient();
        SelectModel model;

        string stid;  //钢厂id
        string tid;    //品名id
        string sid = "0";  //规格id
        string type;
        Dictionary<string, JArray> MulData = new Dictionary<string, JArray>();
        Dictionary<string, JObject> OneData = new Dictionary<string, JObject>();
        JArray ArraytList = new JArray();
        ObservableCollection<Material> list;
        public MaterialPage ()
		{
            PageAnimation = new PushPageAnimation
            {
                Duration = AnimationDuration.Short,
                Subtype = AnimationSubtype.FromRight
            };
            InitializeComponent ();
			NavigationPage.SetHasNavigationBar(this, false);
            this.BindingContextChanged += MaterialPage_BindingContextChanged;
            //记录进入页面路径
            UmengAnalytics.PageStart("材质书生成页");
        }

        ///<summary>
        ///此函数为BindingContext索引绑定事件
        ///获取索引Model类的对象
        ///给材质书基础数据赋值
        ///</summary>
        private void MaterialPage_BindingContextChanged(object sender, EventArgs e)
        {
            SelectModel model = (SelectModel)BindingContext;
            if (model != null && model.steel != null&& model.trade != null)
            {
                if(model.type !=2 && model.standard != null)
                {
                    StandarLayout.IsVisible = true;
                    standardcontent.Text = model.standard.content;
                    sid = model.standard.id.ToString();
                }
                
                steelname.Text = model.steel.name;
                tradename.Text = model.trade.name;
                type = model.type.ToString();
                stid = model.steel.id.ToString();
                tid = model.trade.id.ToString();
                GetOffeed(stid, tid, sid);
            }
        }


        ///<summary>
        ///此函数为材质书报价信息获取函数
        ///向接口提交所需参数（钢厂id、品名id、规种id）
        ///按照材质书表格格式转换json为Dictionary数据类型并分类保存
        ///把key为题头的json字符串转换为文字展示
        ///其他数据转换为需展示的数据格式
        ///<para>调用接口存储需post的数据</para>
        ///</summary>
        private async Task GetOffeed(string stid, string tid ,string sid)
        {
            MaterialOfferLoad load = await materialClient.GetOffer(stid, tid, sid);
            if (load.status == 1 && load.data != null)
            {
                foreach (var item in load.data)
                {
                    string key = item.Key;
                    if (item.Value is JObject)
                    {
                        OneData.Add(key, (JObject)item.Value);
                    }
                    else
                    {
                        MulData.Add(key, (JArray)item.Value);
                    }
                }
                ToArraytList(load.arrayleng);

                list = ArraytList.ToObject<ObservableCollection<Material>>();
                if (list != null && list.Count > 0)
                {
                    Material material = new Material();
                    material.id = -1;
                    list.Add(material);

                    listView.ItemsSource = list;
                    listView.ItemTemplate = new MaterialListDataTemplateSelector();
                    listView.SeparatorColor = Color.FromRgb(243, 243, 243);
                }
            }
            else
            {
                UserDialogs.Instance.Toast(load.error);
            }
        }
        /// <summary>
        /// 返回需要请求生成材质书的数据
        /// </summary>
        /// <param name="data"></param>
        public void EntryInputTextChanged(Dictionary<string, string> data)
        {
            for (int i = 0; i < OneData.Count; i++)
            {
                if (data.First().Key == OneData.ElementAt(i).Value["name"].ToString())
                {
                    OneData.ElementAt(i).Value["value"] = data.First().Value;
                    return;
                }
            }
            for (int i = 0; i < MulData.Count; i++)
            {
                for (int j = 0; j < MulData.ElementAt(i).Value.Count; j++)
                {
                    if (data.First().Key == MulData.ElementAt(i).Value[j]["name"].ToString())
                    {
                        MulData.ElementAt(i).Value[j]["value"] = data.First().Value;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// 材质书生成接口发送请求数据，发送请求及解析表格模板
        /// </summary>
        public void CreateTextureimgClicked()
        {
            CreateTextureed();
        }

        async Task CreateTextureed()
        {
            CreateImageModel load = await materialClient.CreateTexture(Postdata());
            if (load.status == 1 && !string.IsNullOrEmpty(load.data))
            {
                await Navigation.PushAsync(new MaterialCreatePage(load));
            }
            else
            {
                UserDialogs.Instance.Toast(load.error);
            }
        }

        private Dictionary<string, string> Postdata()
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            string uid = Convert.ToString(UserInfo.GetUserId());
            data.Add("stid", stid);
            data.Add("tid", tid);
            data.Add("sid", sid);
            data.Add("type", type);
            data.Add("uid", uid);
            for (int i = 0; i < MulData.Count; i++)
            {
                data.Add(MulData.ElementAt(i).Key, JarrayGetValue(MulData.ElementAt(i).Value));
            }
            for(int i = 0; i < OneData.Count; i++)
            {
                JObject jObject = OneData.ElementAt(i).Value;
                data.Add(OneData.ElementAt(i).Key, jObject.Value<string>("value"));
            }
            return data;
        }

        ///<summary>
        ///此函数为JArray转换value值为string的函数
        ///</summary>
        private string JarrayGetValue(JArray jarray)
        {
            string value = "";
            if (jarray != null && jarray.Count > 0)
            {
                value = ((JObject)jarray[0]).Value<string>("value");
                for (int i = 1; i < jarray.Count; i++)
                {
                    value = value + "," + ((JObject)jarray[i]).Value<string>("value");
                }
                return value;
            }
            return null;
        }

        private void onSelectSteelTapped(object sender, EventArgs args)
        {
            MulSelectTrade.isTradeRemove = true;
            MulSelectStandard.isStandardRemove = type != "2";
            Navigation.PopAsync(false);
        }
        private void onSelectTradeTapped(object sender, EventArgs args)
        {
            MulSelectStandard.isStandardRemove = type != "2";
            Navigation.PopAsync(false);
        }

        private void onSelectStandarTapped(object sender, EventArgs args)
        {
            Navigation.PopAsync(false);
        }

        ///点击返回按钮
        private void onBackTapped(object sender, EventArgs args)
        {
            if (PageUtility.DelayOperate(pageName + "back", 1000))
            {
                //记录离开页面的时间
                UmengAnalytics.PageEnd("材质书生成页");
                Navigation.PopAsync(true);
            }
        }

        //手机自带的返回按钮
        protected override bool OnBackButtonPressed()
        {
            //记录离开页面的时间
            UmengAnalytics.PageEnd("材质书生成页");
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// 将需展示的数据转换为材质书展示模板
        /// </summary>
        /// <param name="arrayleng">数组长度</param>
        private void ToArraytList(int arrayleng)
        {
         List<JArray> jArray = MulData.Values.ToList();
            for (int i = 0; i < arrayleng; i++)
            {
                for(int j = 0; j < jArray.Count; j++)
                {
                    if (i < jArray[j].Count)
                    {
                        ArraytList.Add(jArray[j][i]);
                    }
                }
            }
            //非数组添加至末尾
            foreach(JObject value in OneData.Values)
            {
                ArraytList.Add(value);
            }
        }

        public void OnAnimationStarted(bool isPopAnimation)
        {

        }

        public void OnAnimationFinished(bool isPopAnimation)
        {

        }
    }
}

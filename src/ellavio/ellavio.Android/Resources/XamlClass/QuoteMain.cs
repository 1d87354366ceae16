/*
 * Shows a saved quote list with editable company, mobile and remark fields, and saves edits back
 * through ToolDataCache while the user types. The constructor fills the list and fields from the
 * cache through GetData, then wires up the text and focus handlers. Each edit goes through
 * SaveDataCache, which copies all three fields and the user id into the shared quoteDataCache and
 * saves it. Items are numbered from 1 so that DelItem and ConformDel can turn a row number back
 * into a cache index. The static isNeedUpdate flag makes the page reload the next time it appears.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ellavio.Pages.tool.quote
{
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class QuoteMain : global::Xamarin.Forms.ContentPage, global::FormsControls.Base.IAnimationPage {
	public const string pageName = "ellavio.Pages.tool.quote.QuoteMain";
	private ellavio.Model.Tool.QuoteDataCache quoteDataCache;
	private ellavio.Logic.Tool.ToolDataCache toolDataCache;
	private System.Collections.ObjectModel.ObservableCollection<ellavio.Model.Tool.Quotedata> list;
	private ellavio.Model.Server.ServerUser user;
	/// <summary>
	/// Read and reset only in OnAppearing; nothing in this class sets it to true.
	/// </summary>
	public static bool isNeedUpdate;

	public FormsControls.Base.IPageAnimation PageAnimation
	{
	    get;
	}
	
	public QuoteMain ()
	{
	    this.toolDataCache = new ellavio.Logic.Tool.ToolDataCache();
	    this.list = new System.Collections.ObjectModel.ObservableCollection<ellavio.Model.Tool.Quotedata>();
	    this.user = ellavio.Logic.UserInfo.GetUser();

	    var push = new FormsControls.Base.PushPageAnimation();
	    push.Duration = FormsControls.Base.AnimationDuration.Short;
	    push.Subtype = FormsControls.Base.AnimationSubtype.FromBottom;

	    this.PageAnimation = push;
		InitializeComponent ();
	    NavigationPage.SetHasNavigationBar(this, false);
	    this.listView.ItemsSource = this.list;
	    this.listView.ItemTemplate = new ellavio.Template.QuoteDataTemplateSelector();
	    this.listView.ItemTapped += ListView_ItemTapped;
	    // Runs before the text handlers are attached, so filling the fields from the cache here
	    // does not trigger a save.
	    GetData();
	    Company.TextChanged += Company_TextChanged;
	    Company.Focused += Company_Focused;
	    Company.Unfocused += Company_Unfocused;
	    Mobile.TextChanged += Mobile_TextChanged;
	    Mobile.Focused += Mobile_Focused;
	    Mobile.Unfocused += Mobile_Unfocused;
	    Remark.TextChanged += Remark_TextChanged;
	    this.listView.SeparatorColor = Color.FromRgb(243, 243, 243);
	    DS.DSHelper.UmengAnalytics.PageStart("报价单主页");
	}

	private void Remark_TextChanged(object sender, TextChangedEventArgs e)
	{
	    // Spaces and newlines are stripped before the 40-character cap. For example, 45 characters
	    // after stripping become the first 40. Setting Remark.Text raises this handler again with
	    // the shorter text. Text of 40 characters or fewer keeps its spaces on screen.
	    string txt = Remark.Text;
	    txt= txt.Replace(" ", "");
	    txt = txt.Replace("\n", "");
	    if (txt.Length>40)
	    {
	        Remark.Text = txt.Substring(0,40);
	    }

	    // Length is never negative, so any non-null remark is saved.
	    if (Remark.Text != null && Remark.Text.Length >= 0)
	    {
	        SaveDataCache();
	    }
	}

	private void MessErrored(Chat.ChatMain obj)
	{
	    // Shows a toast, then pushes the Login page if PageUtility.OpenPageVerification allows
	    // opening it.
	    Acr.UserDialogs.UserDialogs.Instance.Toast("您的账号已在别的设备登录，请点击确定后重新登录");
	    if (Logic.Utility.PageUtility.OpenPageVerification("ellavio.Pages.RegLogin.Login"))
	    {
	        Navigation.PushAsync(new Pages.RegLogin.Login());
	    }
	}
	private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
	{
	    // Clears the selection so a tapped row does not stay selected.
	    this.listView.SelectedItem = null;
	}

	/// <summary>
	/// Rebuilds the bound collection from the cache. For example, three cached items become rows
	/// numbered 1, 2 and 3, followed by one extra Quotedata with no = -1. Company and mobile fall
	/// back to the user's companyshort and mobile when the cache has no value. Remark is only set
	/// when the cache has one.
	/// </summary>
	public async Task GetData()
	{
	    this.quoteDataCache = toolDataCache.GetQuote();
	    this.list.Clear();
        if (quoteDataCache != null)
        {
            for (int i = 0; i < quoteDataCache.datas.Count; i++)
            {
                // The number is written into the cached object itself. DelItem later reads it back
                // as a 1-based position.
                quoteDataCache.datas[i].no = i + 1;
                this.list.Add(quoteDataCache.datas[i]);
            }

            if (quoteDataCache.datas.Count > 0)
            {
                Model.Tool.Quotedata qd = new Model.Tool.Quotedata();
                qd.no = -1;
                this.list.Add(qd);
            }

            if (quoteDataCache.company != null && quoteDataCache.company.Length > 0)
            {
                this.Company.Text = quoteDataCache.company;
            }
            else
            {
                if (this.user != null && this.user.companyshort != null)
                {
                    this.Company.Text = this.user.companyshort;
                }
            }

            if (quoteDataCache.mobile != null && quoteDataCache.mobile.Length >0)
            {
                this.Mobile.Text = quoteDataCache.mobile;
            }
            else
            {
                if (this.user != null && this.user.mobile != null)
                {
                    this.Mobile.Text = this.user.mobile;
                }
            }
            
            if (quoteDataCache.remark != null && quoteDataCache.remark.Length > 0)
            {
                this.Remark.Text = quoteDataCache.remark;
            }

        }
        else
        {
            if(this.user != null && this.user.companyshort != null)
            {
                this.Company.Text = this.user.companyshort;
            }
            if (this.user != null && this.user.mobile != null)
            {
                this.Mobile.Text = this.user.mobile;
            }
        }
	    
	}

    /// <summary>
    /// Creates a new cache object on first save. SaveQuote receives all three fields every time,
    /// whichever one changed. Backslashes are removed from the company, and spaces and newlines
    /// from the remark.
    /// </summary>
    private async Task SaveDataCache()
	{
        if (quoteDataCache == null)
        {
            quoteDataCache = new Model.Tool.QuoteDataCache();
        }

	    quoteDataCache.uid = user.id;
	    quoteDataCache.company = Company.Text.Replace("\\", "");
	    string txt = Remark.Text;
	    txt = txt.Replace(" ", "");
	    txt = txt.Replace("\n", "");
        quoteDataCache.remark = txt;
        quoteDataCache.mobile = Mobile.Text;
        toolDataCache.SaveQuote(quoteDataCache);

    }
    
    /// <summary>
    /// Takes the row's 1-based number as text. Zero, negative numbers (such as the -1 extra row)
    /// and null, which converts to 0, are ignored. For example, "2" leads to RemoveAt(1) after
    /// confirmation.
    /// </summary>
    public void DelItem(string id)
    {
        int index = Convert.ToInt32(id);
        if(index<=0)
        {
            return;
        }

        ConformDel(index);
    }

    /// <summary>
    /// After the alert is confirmed, the item is removed and the cache saved. GetData then
    /// renumbers the remaining rows so each number again matches its index.
    /// </summary>
    public async void ConformDel(int index)
    {
        if (await this.DisplayAlert("", "是否确认删除", "删除", "取消"))
        {
            this.quoteDataCache.datas.RemoveAt(index-1);
            this.toolDataCache.SaveQuote(this.quoteDataCache);
            GetData();
        }
    }
    
    private void onAddTapped(object sender, EventArgs args)
    {
        if (Logic.Utility.PageUtility.OpenPageVerification("ellavio.Pages.tool.quote.QuoteAdd"))
        {
            QuoteAdd upload = new QuoteAdd();
            Navigation.PushAsync(upload);
        }
    }

    private void Remark_Focused(object sender, FocusEventArgs e)
    {
        // Clears the remark whenever the literal "备注" appears anywhere in the text.
        if (Remark.Text.IndexOf("备注") >= 0)
        {
            Remark.Text = "";
        }
    }

    /// <summary>
    /// Saves only while the entry is focused and not empty. Clearing the field hides the clear
    /// button but does not update the cache. For example, a 12th typed digit is saved first, then
    /// the truncation to 11 raises this handler again and saves the 11-digit text.
    /// </summary>
    private void Mobile_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (Mobile.Text.Length > 0 && Mobile.IsFocused)
        {
            MobileClear.IsVisible = true;
            SaveDataCache();
            if (Mobile.Text.Length > 11)
            {
                Mobile.Text = Mobile.Text.Substring(0, 11);
            }
        }
        else
        {
            MobileClear.IsVisible = false;
        }
    }

    private void Mobile_Unfocused(object sender, FocusEventArgs e)
    {
        MobileClear.IsVisible = false;
    }
    private void Mobile_Focused(object sender, FocusEventArgs e)
    {
        if (Mobile.Text.Length > 0)
        {
            MobileClear.IsVisible = true;
        }
    }
    private void Company_Unfocused(object sender, FocusEventArgs e)
    {
        CompanyClear.IsVisible = false;
    }
    private void Company_Focused(object sender, FocusEventArgs e)
    {
        if (Company.Text.Length > 0)
        {
            CompanyClear.IsVisible = true;
        }
    }

    /// <summary>
    /// Same focus and non-empty rule as the mobile field, with no length cap.
    /// </summary>
    private void Company_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (Company.Text.Length > 0 && Company.IsFocused)
        {
            CompanyClear.IsVisible = true;
            SaveDataCache();
        }
        else
        {
            CompanyClear.IsVisible = false;
        }
    }

    private void onCompanyClearTapped(object sender, EventArgs args)
    {
        // Raises Company_TextChanged with empty text, which hides the clear button without saving.
        Company.Text = "";
    }

    private void onMobileClearTapped(object sender, EventArgs args)
    {
        Mobile.Text = "";
    }

    /// <summary>
    /// Checks in order: company not empty, mobile not empty, mobile passes MyRegex.IsMobile. The
    /// first failure shows a toast and stops before anything is saved or opened.
    /// </summary>
    public void CreateQuoteImaged()
    {
        
        if(Company.Text.Length ==0)
        {
            Acr.UserDialogs.UserDialogs.Instance.Toast("请输入公司名称");
            return;
        }
        if (Mobile.Text.Length == 0)
        {
            Acr.UserDialogs.UserDialogs.Instance.Toast("请输入手机号");
            return;
        }
        if (Mobile.Text.Length > 0 && !Logic.Utility.MyRegex.IsMobile(Mobile.Text))
        {
            Acr.UserDialogs.UserDialogs.Instance.Toast("请输入正确的手机号");
            return;
        }

        SaveDataCache();
        if (Logic.Utility.PageUtility.OpenPageVerification("ellavio.Pages.tool.quote.Img_templet"))
        {
            Navigation.PushAsync(new Img_templet());
        }
    }

    private void onBackTapped(object sender, EventArgs args)
    {
        // Pops the page only when PageUtility.DelayOperate returns true for this key and 1000. The
        // analytics page end is recorded just before the pop.
        if (Logic.Utility.PageUtility.DelayOperate("ellavio.Pages.tool.quote.QuoteMainback", 1000))
        {
            DS.DSHelper.UmengAnalytics.PageEnd("报价单主页");
            Navigation.PopAsync();
        }
    }

    protected override bool OnBackButtonPressed()
    {

        DS.DSHelper.UmengAnalytics.PageEnd("报价单主页");
        return base.OnBackButtonPressed();
    }
    protected override void OnAppearing()
    {
        // Reloads only when the static flag is set, then resets it so later appearances skip the
        // reload.
        if (isNeedUpdate)
        {
            GetData();
            isNeedUpdate = false;
        }
        base.OnAppearing();
    }

    /// <summary>
    /// Required by IAnimationPage; both callbacks do nothing.
    /// </summary>
    public void OnAnimationStarted(bool isPopAnimation)
    {

    }

    public void OnAnimationFinished(bool isPopAnimation)
    {

    }
}
}

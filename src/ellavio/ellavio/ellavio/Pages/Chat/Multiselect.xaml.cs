/*
 * A chat-forwarding picker page: it takes a ChatMessage from its BindingContext, loads the chat
 * index list minus the current user, and lets the user toggle rows on and off, optionally within a
 * name filter. Selection lives on each ChatIndex as its IsSelectImg value, with "checkbox2.png"
 * meaning selected and "userselect.png" meaning not, while SelectCount mirrors how many are
 * marked. Sending walks the full list and posts the message to every marked entry, one at a time.
 * The page then pops itself, and IsClose keeps that from happening twice.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using ellavio.Logic;
using ellavio.Model.DB;
using ellavio.Logic.Chat;
using ellavio.Logic.Utility;
using System.Linq;
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using System.Threading.Tasks;
using ellavio.DS.DSHelper;
using FormsControls.Base;

namespace ellavio.Pages.Chat
{
	public partial class Multiselect : ContentPage,IAnimationPage
	{
        public const string pageName = "ellavio.Pages.Chat.Multiselect";

        public IPageAnimation PageAnimation { get; }

        /// <summary>
        /// Full recipient list; searchlist holds references to the same ChatIndex objects, so a
        /// mark set through either list is seen by both.
        /// </summary>
        private ObservableCollection<ChatIndex> newchatlist = new ObservableCollection<ChatIndex>();
        private ObservableCollection<ChatIndex> searchlist = new ObservableCollection<ChatIndex>();

        private ChatMessage cm;

        /// <summary>
        /// Number of marked rows; it drives the confirm label and the single-recipient early exit
        /// when sending.
        /// </summary>
        private int SelectCount;

        /// <summary>
        /// Stays true until the page has been popped once, after which back taps and sends do
        /// nothing.
        /// </summary>
        private bool IsClose = true;

        /// <summary>
        /// iOS only: the most recent row reported by ItemAppearing, used to restore the scroll
        /// position after a toggle.
        /// </summary>
        private ChatIndex LastItem;

        public Multiselect()
		{
            PageAnimation = new PushPageAnimation() { Duration = AnimationDuration.Short, Subtype = AnimationSubtype.FromRight };
            InitializeComponent ();

            //隐藏Title条
            NavigationPage.SetHasNavigationBar(this, false);

            // The list starts bound to the full list; SearchEntry_TextChanged swaps it to
            // searchlist and back.
            this.chatview.ItemsSource = newchatlist;
            
            UmengAnalytics.PageStart("多分享页");

            chatview.ItemSelected += Chatview_ItemSelected;
            if (Device.RuntimePlatform == Device.iOS)
            {
                chatview.ItemAppearing += ChatView_ItemAppearing;
            }
        }

        private void ChatView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            ChatIndex model = (ChatIndex)e.Item;

            if (model != null)
            {
                LastItem = model;
            }
        }

        /// <summary>
        /// Toggles the tapped row's mark and adjusts SelectCount by one, e.g. a count of 2 becomes
        /// 3 when an unmarked row is tapped.
        /// </summary>
        private void Chatview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Detached so that rows appearing while the list refreshes do not overwrite
                // LastItem; it is reattached at the end.
                chatview.ItemAppearing -= ChatView_ItemAppearing;
            }

			ChatIndex ci = (ChatIndex)e.SelectedItem;
			if (ci == null)
            {
                return;
            }

            // A non-empty searchlist means a filter is active, so the tapped row is looked up
            // there instead of in the full list.
            if (searchlist.Count > 0)
            {
                for (int i = 0; i < searchlist.Count; i++)
                {
                    if (ci.Id == searchlist[i].Id)
                    {
                        if (searchlist[i].IsSelectImg == "userselect.png")
                        {
                            ci.IsSelectImg = "checkbox2.png";
                            SelectCount++;
                        }
                        else
                        {
                            ci.IsSelectImg = "userselect.png";
                            SelectCount--;
                        }
                        // Writing the item back raises a Replace change on the
                        // ObservableCollection, which lets the list refresh the row's image.
                        searchlist[i] = ci;
                        SendCount.Text = "确定(" + SelectCount.ToString() + ")";
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < newchatlist.Count; i++)
                {
                    if (ci.Id == newchatlist[i].Id)
                    {
                        if (newchatlist[i].IsSelectImg == "userselect.png")
                        {
                            ci.IsSelectImg = "checkbox2.png";
                            SelectCount++;
                        }
                        else
                        {
                            ci.IsSelectImg = "userselect.png";
                            SelectCount--;
                        }
                        newchatlist[i] = ci;
                        SendCount.Text = "确定(" + SelectCount.ToString() + ")";
                        break;
                    }
                }
            }

            // Clearing the selection lets the same row be tapped again; the resulting null event
            // returns at the null check above.
            chatview.SelectedItem = null;

            if (Device.RuntimePlatform == Device.iOS)
            {
                if (LastItem != null)
                {
                    // Scrolls without animation so the last row that had appeared sits at the
                    // bottom.
                    chatview.ScrollTo(LastItem, ScrollToPosition.End, false);
                }
                Task.Delay(200);
                chatview.ItemAppearing += ChatView_ItemAppearing;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The cast requires the BindingContext to be a ChatMessage; a null context leaves the
            // list untouched.
            cm = (ChatMessage)this.BindingContext;
            if (cm == null) { return; }

            // Not awaited, so the list fills in after the binding change returns.
            InitAsync();
        }

        public async Task InitAsync()
        {
            // Only loads when the cached user has at least one circleuser entry; otherwise the
            // list is emptied.
            if (ChatCache.user != null && ChatCache.user.circleuser != null && ChatCache.user.circleuser.Count() != 0)
            {
                newchatlist.Clear();

                List<ChatIndex> clist = await NewChatClient.GetIndexData();

                for (int i = 0; i < clist.Count; i++)
                {
                    ChatIndex model = clist[i];
                    // The current user's own entry is left out, and every other entry starts
                    // unmarked.
                    if (model.Id != UserInfo.GetUserId())
                    {
                        model.IsSelectImg = "userselect.png";
                        newchatlist.Add(model);
                    }
                }
            }
            else
            {
                if (newchatlist != null)
                {
                    newchatlist.Clear();
                }
            }
        }
 
        void OnBackTapped(object sender, EventArgs e)
		{
            if (IsClose)
            {
                UmengAnalytics.PageEnd("多分享页");

                // IsClose is cleared after the pop so a second tap, or the call from Send_Tapped,
                // does nothing.
                Navigation.PopAsync();
                IsClose = false;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            UmengAnalytics.PageEnd("多分享页");
            return base.OnBackButtonPressed();
        }

        private async void Send_Tapped(object sender, EventArgs e)
        {
            // With nothing marked, a toast is shown and nothing is sent.
            if (SelectCount==0)
            {
                UserDialogs.Instance.Toast("请选择要分享的群或个人!");
                return;
            }

            // Sending only proceeds when PageUtility.DelayOperate, keyed on this page's name with
            // 3000, returns true.
            if (PageUtility.DelayOperate(pageName, 3000))
            {
                if (IsClose)
                {
                    UserDialogs.Instance.ShowLoading("正在发送...");

                    int success = 0;
                    ChatIndex model = null;
                    // Iterates the full list rather than searchlist, so marks made while filtering
                    // are still found. Sends run one after another with a 100 ms pause. Each
                    // failure shows its own toast, e.g. 3 marked with 1 failure gives one failure
                    // toast and then the success toast.
                    for (int i = 0; i < newchatlist.Count; i++)
                    {

                        model = newchatlist[i];

                        if (model.IsSelectImg == "checkbox2.png")
                        {
                            SendResult result = await NewChatClient.SendMessage((ChatMessageType)model.Type, model.Id, cm.Content, cm.ContentType);
                            if (result == SendResult.SendSuccess)
                            {
                                success++;
                            }
                            else
                            {
                                UserDialogs.Instance.Toast(NewChatClient.SendResultToString(result));
                            }

                            // With a single mark there is nothing further to find, so the loop
                            // stops after that send and skips the pause.
                            if (SelectCount==1)
                            {
                                break;
                            }

                            await Task.Delay(TimeSpan.FromMilliseconds(100));
                        }
                    }
                    UserDialogs.Instance.HideLoading();
                    if (success > 0)
                    {
                        if (IsClose)
                        {
                            UserDialogs.Instance.Toast("转发成功");
                        }
                    }
                    // The page closes after a send attempt whether or not any message succeeded.
                    OnBackTapped(null, null);
                }
            }
        }

        private void SearchEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            string newString = e.NewTextValue;

            // Any text change clears every mark and resets the count to zero, so selections never
            // carry between filters.
            SelectCount = 0;
            SendCount.Text = "确定(" + SelectCount.ToString() + ")";

            if (newString.Length>0)
            {
                searchlist.Clear();
                for (int i = 0; i < newchatlist.Count; i++)
                {
                    newchatlist[i].IsSelectImg = "userselect.png";
                    // Matching is a case-sensitive substring test using the current culture, e.g.
                    // "ab" matches "Cab" but not "AB".
                    if (newchatlist[i].Name.IndexOf(newString) >= 0)
                    {
                        searchlist.Add(newchatlist[i]);
                    }
                }
                chatview.ItemsSource = searchlist;
            }
            else
            {
                searchlist.Clear();
                for (int i = 0; i < newchatlist.Count; i++)
                {
                    newchatlist[i].IsSelectImg = "userselect.png";
                }
                chatview.ItemsSource = newchatlist;
            }
        }

        public void OnAnimationStarted(bool isPopAnimation) {}

        public void OnAnimationFinished(bool isPopAnimation) {}
    }
}

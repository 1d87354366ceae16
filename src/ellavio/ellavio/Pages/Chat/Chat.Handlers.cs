/*
 * Event handlers for the chat page, sharing static playback state across instances. A finished
 * image selection is sent only by the page that started it. Losing input focus hides the emoji
 * panel and scrolls to the newest message. Text changes cap the editor's height, and playback and
 * arrival messages stop audio or reload data.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using ellavio.Logic;
using ellavio.Logic.Utility;
using ellavio.Model.DB;
using ellavio.Model.Massage;
using ellavio.Model.View;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media.Abstractions;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms.Internals;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Acr.UserDialogs;
using Plugin.Media;
using FormsControls.Base;

namespace ellavio.Pages.Chat
{
    public partial class Chat : ContentPage, IAnimationPage
    {
        static ConcurrentDictionary<int, WeakReference<ChatUser>> _UserCache = new ConcurrentDictionary<int, WeakReference<ChatUser>>();
        /// <summary>
        /// 正在播放的语音
        /// </summary>
        public static int playing = 0;
        public static MessageModel<int> PlayEvent = new MessageModel<int>("Chat_AudioPlay_1");
        public static MessageModel<int> PlayingEvent = new MessageModel<int>("Chat_AudioPlaying_1");
        public static int _KeyboardType = 0;

        private void App_SelectImageOK(Xamarin.Forms.Application sender, List<string> images)
        {
            // Other chat pages handling the same event skip it, because their page name differs
            // from the one recorded for the selection.
            if (MemoryCacheUtility.SelectImagePageName == pageName)
            {
                SendImage(images);
            }
        }

        private void chatMessage_Unfocused(object sender, FocusEventArgs e)
        {
            emojiTab.IsVisible = false;
            // This guard is needed because Last() throws on an empty list.
            if (this.cmlist.Count > 0)
            {
                // The continuation runs off the UI thread, so the scroll is marshalled back
                // through BeginInvokeOnMainThread.
                Task.Delay(200).ContinueWith((t) => {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        chatList.ScrollTo(this.cmlist.Last(), ScrollToPosition.End, false);
                    });
                });
            }
        }

        private void econtent_TextChanged(object sender, TextChangedEventArgs e)
        {
            int maxheight = 60;
            if (Device.RuntimePlatform == Device.Android) maxheight = 100;
            // For example, an Android editor grown to 120 is pinned at 100, and an iOS editor at
            // 70 is pinned at 60.
            if (this.econtent.Height > maxheight)
                this.econtent.HeightRequest = maxheight;
        }

        private void MessagingCenter_PlayEvent(MessageModel sender)
        {
            StopPlay();
        }

        private void MessagingCenter_SmsArrivalEvent(MessageModel sender)
        {
            InitNewData();
        }

    }
}

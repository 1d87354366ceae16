/*
 * Declares one dialog-typed field on the Chat page, a partial ContentPage class that also
 * implements IAnimationPage.
 */
using ellavio.Common;
using ellavio.Common.Dialogs;
using Plugin.Media;
using Plugin.MediaManager;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FormsControls.Base;
using ellavio.Model;
using Acr.UserDialogs;

namespace ellavio.Pages.Chat
{
    public partial class Chat : ContentPage, IAnimationPage
    {

        /// <summary>
        /// Per-page dialog instance, kept as a field so every Chat method can share one instance.
        /// </summary>
        CDialog cDialog;

    }
}

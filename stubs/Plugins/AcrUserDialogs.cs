// Stand-in for Acr.UserDialogs: UserDialogs.Instance (toast, loading spinner, alert, confirm, prompt,
// action sheet) and the config types the app fills in. Everything goes to Xamarin.Forms.DeviceHook:
// toasts/loading/dismiss are told, dialogs are asked and the hook's answer is the button/text chosen.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public enum InputType { Default }

    // No member is written by the app (it passes null): only the type is needed.
    public enum MaskType { }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
        public Action<bool> OnAction { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text) { Ok = ok; Text = text; }
        public bool Ok { get; }
        public string Text { get; }
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public InputType InputType { get; set; } = InputType.Default;
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
        public Action<PromptResult> OnAction { get; set; }
    }

    public sealed class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        UserDialogs() { }

        public void Toast(string message, TimeSpan? dismissTimer = null) => DeviceHook.Tell("toast", message);

        public void ShowLoading(string title = null, MaskType? maskType = null) => DeviceHook.Tell("loading", title);

        public void HideLoading() => DeviceHook.Tell("dismiss", null);

        public void Alert(string message, string title = null, string okText = null)
            => DeviceHook.Ask("alert", title, message, okText ?? "Ok");

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            Alert(message, title, okText);
            return Task.CompletedTask;
        }

        // The answer is the button pressed: OK when it equals OkText.
        bool AskConfirm(string message, string title, string okText, string cancelText)
            => DeviceHook.Ask("alert", title, message, okText, cancelText) == okText;

        public void Confirm(ConfirmConfig config)
        {
            bool ok = AskConfirm(config.Message, config.Title, config.OkText, config.CancelText);
            config.OnAction?.Invoke(ok);
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
            => Task.FromResult(AskConfirm(message, title, okText ?? "Ok", cancelText ?? "Cancel"));

        // The answer is the text typed; null means the person cancelled.
        public void Prompt(PromptConfig config)
        {
            string text = DeviceHook.Ask("prompt", config.Title, config.Message, config.OkText, config.CancelText);
            config.OnAction?.Invoke(new PromptResult(text != null, text ?? string.Empty));
        }

        // The answer is the button text chosen; null (dismissed) gives the cancel text, as the real sheet does.
        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            var options = new List<string>(buttons ?? new string[0]);
            if (destructive != null) options.Add(destructive);
            if (cancel != null) options.Add(cancel);
            string answer = DeviceHook.Ask("actionsheet", title, null, options.ToArray());
            return Task.FromResult(answer ?? cancel);
        }
    }
}

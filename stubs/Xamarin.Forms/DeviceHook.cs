// Stand-in: the ONE device hook. Everything a phone does for the user (alerts, action sheets, prompts,
// toasts, loading spinners, share sheet, dialer, browser, photo picker and camera, microphone and
// player, location, vibration, clipboard, push registration, analytics) is reported here as a
// DeviceRequest. The Device program shows it to the person and takes the answer; tests set Answer.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class DeviceRequest
    {
        // alert, actionsheet, prompt, toast, success, loading, dismiss, share, dial, openuri, pickphoto,
        // takephoto, record, play, played (asked off the main loop: answers once what plays has played out,
        // "stopped" when it was stopped first), location, vibrate, clipboard, push, analytics
        public string Kind { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string[] Options { get; set; } = new string[0];
        public override string ToString() => $"[{Kind}] {Title} {Message} {string.Join(" | ", Options)}".Trim();
    }

    public static class DeviceHook
    {
        // Answers a request (the chosen button / option text, the file to pick, "lat,lng" ...); null = cancel.
        // When unset: the first option for an alert or action sheet, null for everything else.
        public static Func<DeviceRequest, string> Answer;
        public static event Action<DeviceRequest> Shown;
        public static readonly ConcurrentQueue<DeviceRequest> History = new ConcurrentQueue<DeviceRequest>();   // asked from any thread (the player's end)

        // The device's screen figures: the only sizes the app reads.
        public static int ScreenWidthPixels = 1080;
        public static int ScreenHeightPixels = 1920;
        public static float Density = 3f;

        public static string Ask(string kind, string title, string message, params string[] options)
        {
            var request = new DeviceRequest { Kind = kind, Title = title, Message = message, Options = options ?? new string[0] };
            History.Enqueue(request);
            Shown?.Invoke(request);
            var answer = Answer;
            if (answer != null) return answer(request);
            return (kind == "alert" || kind == "actionsheet") && request.Options.Length > 0 ? request.Options[0] : null;
        }

        public static void Tell(string kind, string title, string message = null) => Ask(kind, title, message);

        // The player's end: "played" is asked off the main loop; done runs on the main loop unless it was stopped first.
        public static void WhenPlayed(Action done) =>
            Task.Run(() => { if (Ask("played", null, null) != "stopped") Device.BeginInvokeOnMainThread(done); });
    }
}

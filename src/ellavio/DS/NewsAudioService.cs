/*
 * Implements INewsAudio on top of DeviceHook. Play sends the URL and reads the answer, which is
 * either "error" or the duration in milliseconds. GetDuration returns the duration saved by the
 * most recent Play. Stop, Pause and Resume send plain play commands to the device.
 */
using System;
using Xamarin.Forms;

namespace ellavio.DS
{
    /// <summary>
    /// INewsAudio 实现: 设备播放新闻语音(回答 "error" 表示播放失败, 数字为时长毫秒; 播放完毕后发出 Completion)
    /// </summary>
    public class NewsAudioService : INewsAudio
    {
        public event EventHandler Completion;
        public event EventHandler Error;
        int duration;

        public void Play(string url)
        {
            string answer = DeviceHook.Ask("play", "news", url);
            if (answer == "error")
            {
                // Error is raised on the main thread, after Play has already returned, so handlers
                // can update the UI.
                Device.BeginInvokeOnMainThread(() => Error?.Invoke(this, EventArgs.Empty));
                return;
            }
            // TryParse sets duration to 0 when the answer isn't a number. So "183000" gives 183000
            // ms, while "abc" gives 0 and still waits for Completion.
            int.TryParse(answer, out duration);
            // 设备播放完毕后发出 Completion(先被停止则不发)
            DeviceHook.WhenPlayed(() => Completion?.Invoke(this, EventArgs.Empty));
        }

        public int GetDuration() { return duration; }

        public void Stop() { DeviceHook.Tell("play", "stop"); }

        public void Pause() { DeviceHook.Tell("play", "pause"); }

        public void Resume() { DeviceHook.Tell("play", "resume"); }
    }
}

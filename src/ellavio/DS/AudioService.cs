/*
 * Implements IAudio by passing recording and playback commands to DeviceHook. Recordings go to a
 * timestamp-named .amr file inside the caller's directory. StartRecord keeps that path in a field
 * so StopRecord can stop the same file and check whether it exists. Because of this, StartRecord
 * must come before StopRecord on the same instance.
 */
using System;
using System.IO;
using ellavio.Model.local;
using Xamarin.Forms;

namespace ellavio.DS
{
    /// <summary>
    /// IAudio 实现: 设备的麦克风与播放器
    /// </summary>
    public class AudioService : IAudio
    {
        public event EventHandler Completion;
        string recordPath;

        public FileModel StartRecord(string dir)
        {
            // The name uses the time down to milliseconds, giving 17 digits plus ".amr". Two
            // recordings started in the same millisecond in the same directory would get the same
            // name.
            recordPath = Path.Combine(dir, DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".amr");
            DeviceHook.Tell("record", "start", recordPath);
            return new FileModel { state = true, filePath = recordPath };
        }

        public FileModel StopRecord()
        {
            DeviceHook.Tell("record", "stop", recordPath);
            // Success depends only on the file existing after stop. Calling StopRecord before any
            // StartRecord leaves recordPath null, so it reports failure with the 录音失败 message.
            bool ok = recordPath != null && File.Exists(recordPath);
            return new FileModel { state = ok, filePath = recordPath, mess = ok ? "" : "录音失败" };
        }

        public FileModel Play(string filePath)
        {
            DeviceHook.Ask("play", "start", filePath);
            // 设备播放完毕后发出 Completion(先被停止则不发)
            DeviceHook.WhenPlayed(() => Completion?.Invoke(this, EventArgs.Empty));
            return new FileModel { state = true, filePath = filePath };
        }

        public FileModel Stop()
        {
            DeviceHook.Tell("play", "stop");
            return new FileModel { state = true };
        }

        public void Pause() { DeviceHook.Tell("play", "pause"); }

        public void Resume() { DeviceHook.Tell("play", "resume"); }

        public void IsAuthoritySoundRecord() { DeviceHook.Ask("permission", "Microphone", null); }

        public void playRing() { DeviceHook.Tell("play", "ring"); }
    }
}

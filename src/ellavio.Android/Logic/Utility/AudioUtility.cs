/*
 * A thin static front for recording and playback: every method forwards straight to DSHelper.Audio
 * and returns its FileModel unchanged. New recordings go to the audio directory, which is resolved
 * once when the class is first used. Playback takes any file path the caller supplies.
 */
using Xamarin.Forms;
using ellavio.Model.local;
using ellavio.DS;
using DSHelper = ellavio.DS.DSHelper;
using ellavio.Logic.Utility;

namespace ellavio.Logic.Utility
{
    public class AudioUtility
    {
        public static string path = DS.DSHelper.FileHelper.GetAudioDirectory();

        /// <summary>
        /// 录制语音
        /// </summary>
        public static FileModel StartRecord()
        {
            return DSHelper.Audio.StartRecord(path);
        }

        /// <summary>
        /// 播放声音
        /// </summary>
        public static FileModel Play(string filePath)
        {
            return DSHelper.Audio.Play(filePath);
        }

        /// <summary>
        /// 停止播放或录制
        /// </summary>
        public static FileModel Stop()
        {
            return DSHelper.Audio.Stop();
        }

        /// <summary>
        /// 停止录制
        /// </summary>
        public static FileModel StopRecord()
        {
            return DSHelper.Audio.StopRecord();
        }

        /// <summary>
        /// 语音权限
        /// </summary>
        public static void IsAuthoritySoundRecord()
        {
            DSHelper.Audio.IsAuthoritySoundRecord();
        }
    }
}

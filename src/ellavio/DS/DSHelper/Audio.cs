/*
 * A static shortcut to the IAudio service. Each call fetches the implementation registered with
 * DependencyService (AudioService, registered in App) and forwards its arguments unchanged. Pause,
 * Resume and the Completion event aren't exposed here, so callers that need them use IAudio
 * directly.
 */
using ellavio.Model.local;
using Xamarin.Forms;

namespace ellavio.DS.DSHelper
{
    /// <summary>
    /// 录音与播放
    /// </summary>
    public static class Audio
    {
        static IAudio Current { get { return DependencyService.Get<IAudio>(); } }

        public static FileModel StartRecord(string dir) { return Current.StartRecord(dir); }

        public static FileModel StopRecord() { return Current.StopRecord(); }

        public static FileModel Play(string filePath) { return Current.Play(filePath); }

        public static FileModel Stop() { return Current.Stop(); }

        public static void IsAuthoritySoundRecord() { Current.IsAuthoritySoundRecord(); }

        public static void playRing() { Current.playRing(); }
    }
}

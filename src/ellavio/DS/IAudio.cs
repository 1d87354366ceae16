/*
 * The contract for voice recording and playback, resolved through DependencyService. The record,
 * play and stop calls return a FileModel with a success flag, a path and a message. Completion
 * signals that playback has finished.
 */
using System;
using ellavio.Model.local;

namespace ellavio.DS
{
    /// <summary>
    /// 录音与播放
    /// </summary>
    public interface IAudio
    {
        event EventHandler Completion;
        FileModel StartRecord(string dir);
        FileModel StopRecord();
        FileModel Play(string filePath);
        FileModel Stop();
        void Pause();
        void Resume();
        void IsAuthoritySoundRecord();
        void playRing();
    }
}

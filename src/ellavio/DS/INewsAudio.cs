/*
 * The contract for playing news audio from a URL. It raises Completion and Error events, and
 * GetDuration returns the length reported when playback starts.
 */
using System;

namespace ellavio.DS
{
    /// <summary>
    /// 新闻语音播放
    /// </summary>
    public interface INewsAudio
    {
        event EventHandler Completion;
        event EventHandler Error;
        void Play(string url);
        int GetDuration();
        void Stop();
        void Pause();
        void Resume();
    }
}

// Stand-in for Plugin.MediaManager (+ Abstractions, EventArguments, Implementations): the audio player.
// Play(url) tells the device hook "play" (message: the url) and, once the device answers "played" (not
// "stopped"), raises MediaFinished (or MediaFailed when the device answers "failed") on the main loop.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.EventArguments;
using Plugin.MediaManager.Abstractions.Implementations;

namespace Plugin.MediaManager.Abstractions
{
    public class VolumeManager
    {
        public int CurrentVolume { get; set; } = 1;
    }
}

namespace Plugin.MediaManager.Abstractions.EventArguments
{
    public class MediaFinishedEventArgs : EventArgs { }

    public class MediaFailedEventArgs : EventArgs { }
}

namespace Plugin.MediaManager.Abstractions.Implementations
{
    // The queue of urls to play: Play starts its url at once, so there is nothing to clear.
    public class MediaQueue
    {
        public void Clear() { }
    }
}

namespace Plugin.MediaManager
{
    public static class CrossMediaManager
    {
        public static MediaManagerImplementation Current { get; } = new MediaManagerImplementation();
    }

    public class MediaManagerImplementation
    {
        public VolumeManager VolumeManager { get; } = new VolumeManager();
        public MediaQueue MediaQueue { get; } = new MediaQueue();

        public event EventHandler<MediaFinishedEventArgs> MediaFinished;
        public event EventHandler<MediaFailedEventArgs> MediaFailed;

        public Task Play(string url)
        {
            bool failed = DeviceHook.Ask("play", null, url) == "failed";
            if (failed) Device.BeginInvokeOnMainThread(() => MediaFailed?.Invoke(this, new MediaFailedEventArgs()));
            else DeviceHook.WhenPlayed(() => MediaFinished?.Invoke(this, new MediaFinishedEventArgs()));
            return Task.CompletedTask;
        }

        public Task Stop()
        {
            DeviceHook.Tell("stop", null);
            return Task.CompletedTask;
        }
    }
}

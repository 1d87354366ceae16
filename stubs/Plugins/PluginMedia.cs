// Stand-in for Plugin.Media (+ Abstractions): the photo picker and the camera. PickPhotoAsync asks the
// device hook "pickphoto", TakePhotoAsync asks "takephoto"; the answer is the path of the image file
// (null: the person cancelled, and the app gets a null MediaFile).
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class MediaFile
    {
        public MediaFile(string path) { Path = path; }

        public string Path { get; }
    }

    public class StoreCameraMediaOptions
    {
        public bool AllowCropping { get; set; }
        public string Directory { get; set; }
        public string Name { get; set; }
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation
    {
        public Task<bool> Initialize() => Task.FromResult(true);

        public bool IsPickPhotoSupported => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickVideoSupported => true;

        public Task<MediaFile> PickPhotoAsync() => Task.FromResult(Wrap(DeviceHook.Ask("pickphoto", null, null)));

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            string name = options == null ? null : System.IO.Path.Combine(options.Directory ?? string.Empty, options.Name ?? string.Empty);
            return Task.FromResult(Wrap(DeviceHook.Ask("takephoto", null, name)));
        }

        static MediaFile Wrap(string path) => string.IsNullOrEmpty(path) ? null : new MediaFile(path);
    }
}

// Stand-in for the image crop plugin behind CrossXMethod (its package is not served here; the app
// reaches it with only `using Plugin.Media;` in scope, so it stands in that namespace).
// CropImageFromOriginalToBytes(path): the picked image's pixels re-encoded as JPEG (SkiaSharp).
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace Plugin.Media
{
    public static class CrossXMethod
    {
        public static XMethodImplementation Current { get; } = new XMethodImplementation();
    }

    public class XMethodImplementation
    {
        public Task<byte[]> CropImageFromOriginalToBytes(string path) => Task.Run(() =>
        {
            using (var bitmap = SKBitmap.Decode(path))
            {
                if (bitmap == null) throw new IOException("not an image: " + path);
                using (var image = SKImage.FromBitmap(bitmap))
                using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 90))
                    return data.ToArray();
            }
        });
    }
}

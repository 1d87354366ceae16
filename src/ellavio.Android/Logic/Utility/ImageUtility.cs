/*
 * Scales image bytes to fit a bounding box while keeping the aspect ratio, then re-encodes them as
 * JPEG at quality 100. The box is swapped for landscape images, so with 480 and 800 the shorter
 * side is bounded by 480 and the longer side by 800.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics;


namespace ellavio.Logic.Utility
{
    /// <summary>
    /// 图像处理
    /// </summary>
    class ImageUtility
    {
        /// <summary>
        /// 调整图像尺寸
        /// </summary>
        public static async Task<byte[]> ResizeImage(byte[] imageData, float width, float height)
        {
            // Runs synchronously; the returned Task is already complete when resizing finishes.
            return ResizeImageAndroid(imageData, width, height);
        }
        /// <summary>
        /// 安卓
        /// </summary>
        private static byte[] ResizeImageAndroid(byte[] imageData, float width, float height)
        {
            float newWidth = 480;
            float newHeight = 800;

            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
            if (originalImage.Width > originalImage.Height)
            {
                newWidth = height;
                newHeight = width;
            }
            else
            {
                newWidth = width;
                newHeight = height;
            }

            // The smaller ratio makes both sides fit: 3000×4000 against 480×800 gives min(0.16,
            // 0.2) = 0.16, so 480×640. Images smaller than the box get a ratio above 1 and are
            // enlarged.
            float ratio = System.Math.Min(newWidth / originalImage.Width, newHeight / originalImage.Height);
            newWidth = originalImage.Width * ratio;
            newHeight = originalImage.Height * ratio;

            Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, (int)newWidth, (int)newHeight, false);
            using (MemoryStream ms = new MemoryStream())
            {
                resizedImage.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);

                return ms.ToArray();
            }
        }
    }
}

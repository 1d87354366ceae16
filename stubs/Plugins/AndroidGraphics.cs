// Stand-in for Android.Graphics: BitmapFactory (DecodeByteArray, DecodeFile with Options bounds and
// sample size) and Bitmap (Width, Height, CreateScaledBitmap, Compress to JPEG). The pixels are decoded,
// scaled and encoded for real with SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap
    {
        public enum CompressFormat { Jpeg }

        internal readonly SKBitmap Pixels;

        internal Bitmap(SKBitmap pixels) { Pixels = pixels; }

        public int Width => Pixels.Width;
        public int Height => Pixels.Height;

        // filter: smooth (bilinear) scaling; without it, nearest pixel, as on Android.
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            if (src == null) throw new ArgumentNullException(nameof(src));
            if (dstWidth <= 0 || dstHeight <= 0) throw new ArgumentException("width and height must be > 0");
            var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None) : new SKSamplingOptions(SKFilterMode.Nearest, SKMipmapMode.None);
            var scaled = src.Pixels.Resize(new SKImageInfo(dstWidth, dstHeight, src.Pixels.ColorType, src.Pixels.AlphaType), sampling);
            return new Bitmap(scaled);
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            // Out-of-range quality is clamped to 0–100 here, whereas Android's compress throws for
            // it.
            quality = Math.Max(0, Math.Min(100, quality));
            using (var image = SKImage.FromBitmap(Pixels))
            using (var data = image.Encode(SKEncodedImageFormat.Jpeg, quality))
            {
                if (data == null) return false;
                data.SaveTo(stream);
                return true;
            }
        }
    }

    public static class BitmapFactory
    {
        public class Options
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        // null when the bytes are no image, as on Android.
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            using (var sk = SKData.CreateCopy(new ReadOnlySpan<byte>(data, offset, length)))
                return Decode(sk, null);
        }

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (!File.Exists(pathName)) return null;
            using (var sk = SKData.Create(pathName))
                return Decode(sk, opts);
        }

        // With InJustDecodeBounds only OutWidth/OutHeight are filled (and null returned); InSampleSize > 1
        // divides both sides.
        static Bitmap Decode(SKData data, Options opts)
        {
            if (data == null) return null;
            using (var codec = SKCodec.Create(data))
            {
                // Bytes that are not an image leave OutWidth/OutHeight unchanged in this stub;
                // Android sets them to -1 on a decoding error.
                if (codec == null) return null;
                if (opts != null)
                {
                    opts.OutWidth = codec.Info.Width;
                    opts.OutHeight = codec.Info.Height;
                    if (opts.InJustDecodeBounds) return null;
                }
                var pixels = SKBitmap.Decode(codec);
                if (pixels == null) return null;
                int sample = opts == null ? 1 : opts.InSampleSize;
                if (sample > 1)
                {
                    // The sample divides exactly here, so 3 on 900x600 gives 300x200; Android
                    // rounds the sample down to a power of two, uses 2, and gives 450x300.
                    int w = Math.Max(1, pixels.Width / sample), h = Math.Max(1, pixels.Height / sample);
                    var smaller = pixels.Resize(new SKImageInfo(w, h, pixels.ColorType, pixels.AlphaType), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None));
                    pixels.Dispose();
                    pixels = smaller;
                    if (opts != null) { opts.OutWidth = w; opts.OutHeight = h; }
                }
                return new Bitmap(pixels);
            }
        }
    }
}

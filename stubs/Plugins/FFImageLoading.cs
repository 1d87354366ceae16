// Stand-in for FFImageLoading (Forms, Transformations, Work, Cache): CachedImage is an Image with the
// placeholders, retry and downsampling settings the app sets; transformations are kept as data;
// ImageService.Instance.InvalidateCacheAsync has no cache to clear (nothing is downloaded ahead).
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using FFImageLoading.Cache;
using FFImageLoading.Work;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public static readonly BindableProperty LoadingPlaceholderProperty =
            BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage), null);
        public static readonly BindableProperty ErrorPlaceholderProperty =
            BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage), null);
        public static readonly BindableProperty RetryCountProperty =
            BindableProperty.Create(nameof(RetryCount), typeof(int), typeof(CachedImage), 3);
        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);
        public static readonly BindableProperty DownsampleWidthProperty =
            BindableProperty.Create(nameof(DownsampleWidth), typeof(double), typeof(CachedImage), 0d);
        public static readonly BindableProperty TransformationsProperty =
            BindableProperty.Create(nameof(Transformations), typeof(List<ITransformation>), typeof(CachedImage), null,
                defaultValueCreator: b => new List<ITransformation>());

        public ImageSource LoadingPlaceholder
        {
            get => (ImageSource)GetValue(LoadingPlaceholderProperty);
            set => SetValue(LoadingPlaceholderProperty, value);
        }

        public ImageSource ErrorPlaceholder
        {
            get => (ImageSource)GetValue(ErrorPlaceholderProperty);
            set => SetValue(ErrorPlaceholderProperty, value);
        }

        public int RetryCount
        {
            get => (int)GetValue(RetryCountProperty);
            set => SetValue(RetryCountProperty, value);
        }

        public bool DownsampleToViewSize
        {
            get => (bool)GetValue(DownsampleToViewSizeProperty);
            set => SetValue(DownsampleToViewSizeProperty, value);
        }

        public double DownsampleWidth
        {
            get => (double)GetValue(DownsampleWidthProperty);
            set => SetValue(DownsampleWidthProperty, value);
        }

        public List<ITransformation> Transformations
        {
            get => (List<ITransformation>)GetValue(TransformationsProperty);
            set => SetValue(TransformationsProperty, value);
        }
    }
}

namespace FFImageLoading.Work
{
    /// <summary>
    /// This interface is empty here; the library's interface has a Key and a Transform method that
    /// changes the bitmap.
    /// </summary>
    public interface ITransformation { }
}

namespace FFImageLoading.Transformations
{
    public class CircleTransformation : ITransformation
    {
        public double BorderSize { get; set; }
        public string BorderHexColor { get; set; }
    }
}

namespace FFImageLoading.Cache
{
    /// <summary>
    /// Only Disk exists here; the library's enum also has Memory and All.
    /// </summary>
    public enum CacheType { Disk }
}

namespace FFImageLoading
{
    public sealed class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        ImageService() { }

        /// <summary>
        /// The cacheType argument is ignored here; in the library it picks which store (memory,
        /// disk or both) is emptied.
        /// </summary>
        public Task InvalidateCacheAsync(CacheType cacheType) => Task.CompletedTask;
    }
}

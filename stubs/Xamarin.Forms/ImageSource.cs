// Stand-in for Xamarin.Forms: image sources (file, uri, stream) and the string -> ImageSource conversion.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    [TypeConverter(typeof(ImageSourceConverter))]
    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static ImageSource FromUri(Uri uri)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            if (!uri.IsAbsoluteUri) throw new ArgumentException("uri is relative");
            return new UriImageSource { Uri = uri };
        }
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = token => Task.Run(stream, token) };

        public static implicit operator ImageSource(string source)
            => Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);
        public static implicit operator ImageSource(Uri uri) => uri == null ? null : FromUri(uri);
    }

    [TypeConverter(typeof(FileImageSourceConverter))]
    public sealed class FileImageSource : ImageSource
    {
        public static readonly BindableProperty FileProperty = BindableProperty.Create(nameof(File), typeof(string), typeof(FileImageSource), null);
        public string File { get => (string)GetValue(FileProperty); set => SetValue(FileProperty, value); }
        public static implicit operator FileImageSource(string file) => new FileImageSource { File = file };
        public static implicit operator string(FileImageSource file) => file?.File;
        public override string ToString() => "File: " + File;
    }

    public sealed class UriImageSource : ImageSource
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(Uri), typeof(UriImageSource), null);
        public Uri Uri { get => (Uri)GetValue(UriProperty); set => SetValue(UriProperty, value); }
        /// <summary>
        /// CachingEnabled and CacheValidity are plain properties here, while Xamarin.Forms backs
        /// them with bindable properties, so no binding can target them in this stub.
        /// </summary>
        public bool CachingEnabled { get; set; } = true;
        public TimeSpan CacheValidity { get; set; } = TimeSpan.FromDays(1);
        public override string ToString() => "Uri: " + Uri;
    }

    public sealed class StreamImageSource : ImageSource
    {
        public static readonly BindableProperty StreamProperty = BindableProperty.Create(nameof(Stream), typeof(Func<CancellationToken, Task<Stream>>), typeof(StreamImageSource), null);
        public Func<CancellationToken, Task<Stream>> Stream { get => (Func<CancellationToken, Task<Stream>>)GetValue(StreamProperty); set => SetValue(StreamProperty, value); }
        public override string ToString() => "Stream";
    }

    public sealed class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => value == null ? null : (ImageSource)value;
    }

    public sealed class FileImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => value == null ? null : (FileImageSource)value;
    }
}

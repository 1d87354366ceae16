// Stand-in for Xamarin.Forms' XAML types the app's code names: IMarkupExtension, [XamlCompilation], [XamlFilePath].
using System;

namespace Xamarin.Forms.Xaml
{
    // A markup extension ({local:Foo ...} or <local:Foo/>): the loader uses what ProvideValue returns.
    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    [Flags]
    public enum XamlCompilationOptions { Skip = 1 << 0, Compile = 1 << 1 }

    // Recorded only: this stand-in always loads XAML at run time.
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute(string filePath = "") { FilePath = filePath; }
        public string FilePath { get; }
    }
}

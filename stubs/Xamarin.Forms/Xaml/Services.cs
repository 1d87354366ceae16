// Stand-in for Xamarin.Forms' XAML loader: the service provider a markup extension gets in ProvideValue
// (the app's extensions return themselves and ask it for nothing).
using System;

namespace Xamarin.Forms.Xaml
{
    sealed class XamlServiceProvider : IServiceProvider
    {
        public object GetService(Type serviceType) => null;
    }
}

// Stand-in for Xamarin.Forms' XAML loader: the services a markup extension can ask for in ProvideValue.
using System;
using System.Xml;

namespace Xamarin.Forms.Xaml
{
    public interface IProvideValueTarget
    {
        object TargetObject { get; }
        object TargetProperty { get; }
    }

    public interface IRootObjectProvider
    {
        object RootObject { get; }
    }

    public interface IXmlLineInfoProvider
    {
        IXmlLineInfo XmlLineInfo { get; }
    }

    sealed class XamlServiceProvider : IServiceProvider, IProvideValueTarget, IRootObjectProvider, IXmlLineInfoProvider
    {
        public XamlServiceProvider(object root, object target, object property, IXmlLineInfo info)
        {
            RootObject = root; TargetObject = target; TargetProperty = property; XmlLineInfo = info;
        }

        public object RootObject { get; }
        public object TargetObject { get; }
        public object TargetProperty { get; }
        public IXmlLineInfo XmlLineInfo { get; }

        public object GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;
    }
}

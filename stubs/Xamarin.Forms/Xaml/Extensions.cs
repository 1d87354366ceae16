// Stand-in for Xamarin.Forms' XAML loader: the entry point the generated InitializeComponent() calls.
using System;
using System.IO;

namespace Xamarin.Forms.Xaml
{
    public static class Extensions
    {
        // Reads the embedded resource "<callingType.FullName>.xaml" (the build step embeds each XAML under
        // that name) and applies it to view: the root element is view itself.
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            if (callingType == null) throw new ArgumentNullException(nameof(callingType));
            // Only this name is tried; Xamarin.Forms finds the resource through
            // XamlResourceIdAttribute.
            var name = callingType.FullName + ".xaml";
            using (var stream = callingType.Assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                    throw new XamlParseException($"No XAML resource {name} in assembly {callingType.Assembly.GetName().Name}");
                using (var reader = new StreamReader(stream))
                    XamlLoader.Load(view, reader.ReadToEnd(), name);
            }
            return view;
        }
    }
}

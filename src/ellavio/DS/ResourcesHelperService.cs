/*
 * Returns the app's Resources folder next to the application base directory as a file URI.
 */
using System;
using System.IO;

namespace ellavio.DS
{
    /// <summary>
    /// IResourcesHelper 实现: 应用自带资源目录
    /// </summary>
    public class ResourcesHelperService : IResourcesHelper
    {
        public string Get()
        {
            // The trailing separator makes the URI act as a folder base, so relative names such as
            // style files resolve inside Resources instead of replacing it.
            return new Uri(Path.Combine(AppContext.BaseDirectory, "Resources") + Path.DirectorySeparatorChar).AbsoluteUri;
        }
    }
}

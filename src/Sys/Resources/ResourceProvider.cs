// Serves the library's messages (Sys/Resources/*.resx, embedded in this assembly as
// BrateRex.Qx.Sys.Resources.<classKey>.resources) to GetGlobalResourceObject. Register the
// factory in the config: <globalization resourceProviderFactoryType="..." />.
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Web.Compilation;

namespace BrateRex.Qx.Sys.Resources
{
    /// <summary>
    /// Resource provider factory for the messages embedded in this assembly.
    /// </summary>
    public class EmbeddedResourceProviderFactory : ResourceProviderFactory
    {
        public override IResourceProvider CreateGlobalResourceProvider(string classKey)
        {
            return new EmbeddedResourceProvider(classKey);
        }

        // No page-local resources are embedded here: this provider finds nothing.
        public override IResourceProvider CreateLocalResourceProvider(string virtualPath)
        {
            return new EmbeddedResourceProvider(null);
        }
    }

    /// <summary>
    /// Reads one embedded .resources file. The messages are neutral, so any culture gets them.
    /// </summary>
    public class EmbeddedResourceProvider : IResourceProvider
    {
        private const string NamePrefix = "BrateRex.Qx.Sys.Resources.";
        private const string MonoPrefix = "Resources.";
        private static readonly Assembly ResourceAssembly = typeof(EmbeddedResourceProvider).Assembly;

        private readonly string manifestName;
        private readonly ResourceManager manager;

        public EmbeddedResourceProvider(string classKey)
        {
            // Mono passes "Resources." + classKey, ASP.NET passes the class key alone.
            if (classKey != null && classKey.StartsWith(MonoPrefix, StringComparison.Ordinal))
            {
                classKey = classKey.Substring(MonoPrefix.Length);
            }
            if (string.IsNullOrEmpty(classKey))
            {
                return;
            }
            string baseName = NamePrefix + classKey;
            if (ResourceAssembly.GetManifestResourceInfo(baseName + ".resources") != null)
            {
                manifestName = baseName + ".resources";
                manager = new ResourceManager(baseName, ResourceAssembly);
            }
        }

        // Returns null for an unknown class key or resource key.
        public object GetObject(string resourceKey, CultureInfo culture)
        {
            return manager == null ? null : manager.GetObject(resourceKey, culture);
        }

        public IResourceReader ResourceReader
        {
            get { return manager == null ? null : new ResourceReader(ResourceAssembly.GetManifestResourceStream(manifestName)); }
        }
    }
}

// Stand-in for System.Web.Optimization (Microsoft.AspNet.Web.Optimization), which no registry here
// serves. It keeps only what BundleConfig calls: the bundle table, and for each bundle the virtual
// paths of its files. It does not minify, combine or serve bundles; a folder that is missing
// adds no files.
using System.Collections.Generic;
using System.IO;
using System.Web.Hosting;

namespace System.Web.Optimization
{
    public static class BundleTable
    {
        public static BundleCollection Bundles { get; } = new BundleCollection();
    }

    public class BundleCollection : List<Bundle>
    {
    }

    public class Bundle
    {
        public Bundle(string virtualPath)
        {
            Path = virtualPath;
            Files = new List<string>();
        }

        public string Path { get; private set; }
        public List<string> Files { get; private set; }

        public Bundle Include(params string[] virtualPaths)
        {
            Files.AddRange(virtualPaths);
            return this;
        }

        public Bundle IncludeDirectory(string directoryVirtualPath, string searchPattern, bool searchSubdirectories)
        {
            string folder = HostingEnvironment.MapPath(directoryVirtualPath);
            if (folder == null || !Directory.Exists(folder))
                return this;
            var option = searchSubdirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            foreach (string file in Directory.GetFiles(folder, searchPattern, option))
                Files.Add(directoryVirtualPath.TrimEnd('/') + "/" + file.Substring(folder.Length).TrimStart('/', '\\').Replace('\\', '/'));
            return this;
        }
    }

    public class ScriptBundle : Bundle
    {
        public ScriptBundle(string virtualPath) : base(virtualPath) { }
    }

    public class StyleBundle : Bundle
    {
        public StyleBundle(string virtualPath) : base(virtualPath) { }
    }
}

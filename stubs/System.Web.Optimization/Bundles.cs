// Stand-in for System.Web.Optimization, which no package registry serves here: bundles are
// lists of files, rendered as one tag per existing file, with no minifying or joining.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;

namespace System.Web.Optimization
{
    public class Bundle
    {
        private readonly List<string> _files = new List<string>();
        private readonly string _tag;

        public Bundle(string virtualPath, string tag)
        {
            Path = virtualPath;
            _tag = tag;
        }

        public string Path { get; private set; }

        public Bundle Include(params string[] virtualPaths)
        {
            _files.AddRange(virtualPaths);
            return this;
        }

        public Bundle IncludeDirectory(string directoryVirtualPath, string searchPattern)
        {
            string folder = HostingEnvironment.MapPath(directoryVirtualPath);
            if (folder != null && Directory.Exists(folder))
            {
                _files.AddRange(Directory.GetFiles(folder, searchPattern).OrderBy(f => f)
                    .Select(f => directoryVirtualPath.TrimEnd('/') + "/" + IO.Path.GetFileName(f)));
            }
            return this;
        }

        internal string Render()
        {
            return string.Concat(_files.Where(f => File.Exists(HostingEnvironment.MapPath(f)))
                .Select(f => string.Format(_tag, VirtualPathUtility.ToAbsolute(f)) + "\n"));
        }
    }

    public class ScriptBundle : Bundle
    {
        public ScriptBundle(string virtualPath) : base(virtualPath, "<script src=\"{0}\"></script>") { }
    }

    public class StyleBundle : Bundle
    {
        public StyleBundle(string virtualPath) : base(virtualPath, "<link href=\"{0}\" rel=\"stylesheet\"/>") { }
    }

    public class BundleCollection : List<Bundle> { }

    public static class BundleTable
    {
        public static readonly BundleCollection Bundles = new BundleCollection();
    }

    public static class Scripts
    {
        public static IHtmlString Render(params string[] paths)
        {
            // Unlike the library, which with optimizations on renders one URL per bundle and
            // renders a path that names no bundle as a tag of its own, this stub writes one tag
            // per file that exists on disk and nothing for unknown paths.
            return new HtmlString(string.Concat(BundleTable.Bundles.Where(b => paths.Contains(b.Path)).Select(b => b.Render())));
        }
    }

    public static class Styles
    {
        public static IHtmlString Render(params string[] paths)
        {
            return Scripts.Render(paths);
        }
    }
}

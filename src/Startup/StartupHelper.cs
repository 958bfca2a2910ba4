using System;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.Optimization;
using System.Web.Routing;
using System.Web.Security;
using LiteBlog.Common.Components;
using LiteBlog.Common.Entities;
using LiteBlog.Components.Contracts;
using MvcLiteBlog.Helpers;
using MvcLiteBlog.Models;

namespace MvcLiteBlog.Startup
{
    /// <summary>
    /// Runs one-time application setup: MVC registration, IoC, membership and logging.
    /// </summary>
    internal class StartupHelper
    {
        private static readonly string LogFolder = "Logs";
        private static readonly string LogFile = "log.txt";

        /// <summary>
        /// IocHelper.Configure must precede every Resolve call. Logging is initialized last, so
        /// failures in earlier steps happen before Logger is set up.
        /// </summary>
        internal static void Startup()
        {
            RegisterControllerFactory();
            RegisterModelBinders();
            
            AreaRegistration.RegisterAllAreas();
            RegisterRoutes(RouteTable.Routes);
            RegisterBundles();

            // initialize ioc
            IocHelper.Configure();

            // intialize other static classes
            IConfigComp configComp = IocHelper.Resolve<IConfigComp>();
            string dataPath = configComp.DataPath;

            ISettingsComp settingsComp = IocHelper.Resolve<ISettingsComp>();
            Settings settings = settingsComp.Load();

            InitMembership(dataPath, settings.Timezone);
            InitLog(settings.LogFile, settings.LogLevel);
        }

        /// <summary>
        /// Registers the controller factory.
        /// </summary>
        private static void RegisterControllerFactory()
        {
            // We will not manully create the controller instances
            // instead it will be done by unity
            ControllerBuilder.Current.SetControllerFactory(typeof(CustomControllerFactory));
        }

        private static void RegisterModelBinders()
        {
            // Actions taking DraftPost or PostInfo, such as Publish and Save, are bound by these
            // custom binders instead of the default one.
            ModelBinders.Binders.Add(typeof(DraftPost), new DraftPostModelBinder());
            ModelBinders.Binders.Add(typeof(PostInfo), new PostInfoModelBinder());
        }

        /// <summary>
        /// Registers the routes.
        /// </summary>
        /// <param name="routes">The routes.</param>
        private static void RegisterRoutes(RouteCollection routes)
        {
            // Routes match in registration order and the first match wins. Rss, Atom and Scheduler
            // must come before the single-segment Category route. Each constrained route must
            // precede Default, and the catch-all Missing must stay last.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            // ignore favicon
            routes.IgnoreRoute("favicon.ico");

            // we want url to be simpler so we will not include controller in the route

            // action to serve rss feed data
            routes.MapRoute("Rss", "Rss", new { controller = "Home", action = "Rss" });
            
            // action to serve atom feed data
            routes.MapRoute("Atom", "Atom", new { controller = "Home", action = "Atom" });

            // scheduler controller route
            routes.MapRoute(
                "Scheduler",
                "Scheduler/{action}",
                new { controller = "Scheduler", action = "Publish" }
            );

            // Category controller route
            // category needs a constraint so that if url such as default.aspx 
            // is inter preted as action name
            routes.MapRoute(
                "Category",
                "{id}",
                new { controller = "Category", action = "Index" },
                new { id = new CategoryConstraint() }
            );
            
            // Post controller route
            // let the post have "post" as prefix
            routes.MapRoute(
                "Post",
                "Post/{id}",
                new { controller = "Post", action = "Index" },
                new { id = new PostConstraint() }
            );

            // we are planning to use Posts/{id}
            routes.MapRoute(
                "Posts",
                "Posts/{id}",
                new { controller = "Post", action = "Index" },
                new { id = new PostConstraint() }
            );

            // Page controller route
            // also let the page have "page" as prefix
            routes.MapRoute(
                "Page",
                "Page/{id}",
                new { controller = "Page", action = "Index" },
                new { id = new PostConstraint() }
            );

            // Registered before Default, which would otherwise take a two-segment year/month URL
            // as controller/action.
            routes.MapRoute(
                "Archive",
                "{year}/{month}",
                new { controller = "Archive", action = "Index" },
                new { year = new ArchiveConstraint(), month = new ArchiveConstraint() }
            );
            
            // default route must be last
            routes.MapRoute(
                "Default",
                "{controller}/{action}/{id}",
                new { controller = "Home", action = "Index", id = UrlParameter.Optional }  
            );

            // if the url does not match with any of the above route then
            // this will cause the page not found to be displayd
            routes.MapRoute(
                "Missing",
                "{*any}",
                new { controller = "Home", action = "PageNotFound" }
            );
        }

        /// <summary>
        /// Registers the bundles.
        /// </summary>
        private static void RegisterBundles()
        {
            // javascript libraries
            var frameworkBundle = new ScriptBundle("~/bundles/framework");
            // IncludeDirectory takes every .js file directly in the folder. A file added there
            // joins the bundle without further registration.
            frameworkBundle.IncludeDirectory("~/Scripts/Framework", "*.js");
            BundleTable.Bundles.Add(frameworkBundle);

            // knockout viewmodel
            var publicKnockoutBundle = new ScriptBundle("~/bundles/knockout/public");
            publicKnockoutBundle.IncludeDirectory("~/Scripts/ViewModels/Public", "*.js");
            BundleTable.Bundles.Add(publicKnockoutBundle);

            // knockout viewmodel
            var adminKnockoutBundle = new ScriptBundle("~/bundles/knockout/admin");
            adminKnockoutBundle.IncludeDirectory("~/Scripts/ViewModels/Admin", "*.js");
            BundleTable.Bundles.Add(adminKnockoutBundle);
            
            // utilities
            var publicUtilBundle = new ScriptBundle("~/bundles/utilities/public");
            publicUtilBundle.IncludeDirectory("~/Scripts/Utilities/Public", "*.js");
            BundleTable.Bundles.Add(publicUtilBundle);

            // utilities
            var adminUtilBundle = new ScriptBundle("~/bundles/utilities/admin");
            adminUtilBundle.IncludeDirectory("~/Scripts/Utilities/Admin", "*.js");
            BundleTable.Bundles.Add(adminUtilBundle);
            
            // jqueryui
            var jqueryUiBundle = new StyleBundle("~/bundles/jqueryui")
                .Include("~/Content/start/jquery-ui-1.10.3.custom.css");
            BundleTable.Bundles.Add(jqueryUiBundle);

            // common style sheet
            var commonStyle = new StyleBundle("~/bundles/common")
                .Include("~/Content/common.css")
                .Include("~/Content/simpletree.css");
            BundleTable.Bundles.Add(commonStyle);

            // green theme style sheet
            var blogGreen = new StyleBundle("~/bundles/blog.green")
                .Include("~/Content/common.green.css")
                .Include("~/Content/blog.green.css");

            // Each theme has a blog and an admin bundle sharing the common.<colour>.css file. The
            // virtual path is the key used to render a bundle, so renaming one changes what must
            // be referenced.
            var adminGreen = new StyleBundle("~/bundles/admin.green")
                .Include("~/Content/common.green.css")
                .Include("~/Content/admin.green.css");

            BundleTable.Bundles.Add(blogGreen);
            BundleTable.Bundles.Add(adminGreen);

            // red theme style sheet
            var blogRed = new StyleBundle("~/bundles/blog.red")
                .Include("~/Content/common.red.css")
                .Include("~/Content/blog.red.css");

            var adminRed = new StyleBundle("~/bundles/admin.red")
                .Include("~/Content/common.red.css")
                .Include("~/Content/admin.red.css");

            BundleTable.Bundles.Add(blogRed);
            BundleTable.Bundles.Add(adminRed);

            // blue theme style sheet
            var blogBlue = new StyleBundle("~/bundles/blog.blue")
                .Include("~/Content/common.blue.css")
                .Include("~/Content/blog.blue.css");

            var adminBlue = new StyleBundle("~/bundles/admin.blue")
                .Include("~/Content/common.blue.css")
                .Include("~/Content/admin.blue.css");

            BundleTable.Bundles.Add(blogBlue);
            BundleTable.Bundles.Add(adminBlue);

            // gray theme style sheet
            var blogGray = new StyleBundle("~/bundles/blog.gray")
                .Include("~/Content/common.gray.css")
                .Include("~/Content/blog.gray.css");

            var adminGray = new StyleBundle("~/bundles/admin.gray")
                .Include("~/Content/common.gray.css")
                .Include("~/Content/admin.gray.css");

            BundleTable.Bundles.Add(blogGray);
            BundleTable.Bundles.Add(adminGray);
        }

        /// <summary>
        /// Intializes the membership.
        /// </summary>
        /// <param name="dataPath">The data path.</param>
        /// <param name="timezone">The timezone.</param>
        private static void InitMembership(string dataPath, string timezone)
        {
            // The provider is initialized by hand under the name "XmlMemProv" with these three
            // configuration keys. It gets the data path and timezone loaded from settings.
            var nameValue = new NameValueCollection();
            nameValue["DataPath"] = dataPath;
            nameValue["Timezone"] = timezone;
            nameValue["AppName"] = string.Empty;
            Membership.Provider.Initialize("XmlMemProv", nameValue);
        }

        /// <summary>
        /// Inits the log.
        /// </summary>
        /// <param name="logFile">The log file.</param>
        /// <param name="logLevel">The log level.</param>
        private static void InitLog(string logFile, string logLevel)
        {
            // A configured path whose file does not yet exist is also replaced by the fallback
            // under the site root.
            if (string.IsNullOrEmpty(logFile) ||
                    !File.Exists(logFile))
            {
                // log file is not present then use the log file inside the
                // web site root
                string logFolder = string.Empty;

                // Http context may be null during unit testing
                if (HttpContext.Current != null)
                {
                    // MapPath("~") is the site's physical root, giving <root>\Logs\log.txt.
                    logFolder = Path.Combine(HttpContext.Current.Server.MapPath("~"), LogFolder);
                }

                // if log folder does not exist then create it
                if (!string.IsNullOrEmpty(logFolder) && !Directory.Exists(logFolder))
                {
                    // CreateDirectory also creates any missing parent folders.
                    Directory.CreateDirectory(logFolder);
                }

                // With no HttpContext the folder stays empty and Path.Combine yields just
                // "log.txt", relative to the current directory.
                logFile = Path.Combine(logFolder, LogFile);
            }

            Logger.Init(logFile, logLevel);
        }
    }
}

using System.Configuration;
using System.Web;
using LiteBlog.Components.Contracts;
using MvcLiteBlog.Helpers;
using MvcLiteBlog.Startup;

namespace MvcLiteBlog
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            StartupHelper.Startup();

            // the blog may be part of a site whose address is the appSetting "Site"
            string site = ConfigurationManager.AppSettings["Site"];
            Application["IsSite"] = !string.IsNullOrEmpty(site);
            Application["Site"] = site;
            Application["Stat"] = IocHelper.Resolve<IStatComp>().Load();
        }
    }
}

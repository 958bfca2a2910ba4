/*
 * Base of the controller tests. Requests run through the blog's real routes, controller factory,
 * action invoker and filters on mocked HttpContextBase objects. A live System.Web HttpContext is
 * also set up for code that reads HttpContext.Current. Send builds both contexts, creates the
 * controller from the route and swaps a capturing invoker into the controller's
 * CustomActionInvoker, so it returns the ActionResult the action chose. Post adds a matching
 * anti-forgery cookie and form token, and the static helpers read a result's view name, model,
 * JSON data or knockout posts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Web;
using System.Web.Helpers;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Script.Serialization;
using LiteBlog.Common.Entities;
using System.Web.Security;
using LiteBlog.Components;
using LiteBlog.Components.Contracts;
using Moq;
using MvcLiteBlog.Controllers;
using MvcLiteBlog.Helpers;
using MvcLiteBlog.Startup;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MvcLiteBlog.Tests
{
    /// <summary>
    /// Gives each test the shipped data afresh, starts the blog once as Global.asax does, and
    /// sends requests through its routes, controller factory, action invoker and filters. The
    /// result an action answers is caught instead of being written out.
    /// </summary>
    public abstract class BlogTest
    {
        /// <summary>
        /// Holds the web application state. The first test constructed fills it once under its own
        /// lock, and all tests then share it. The assembly-wide CollectionBehavior runs the tests
        /// one at a time, since they also share the data folder and HttpContext.Current.
        /// </summary>
        private static readonly Dictionary<string, object> Application = new Dictionary<string, object>();
        /// <summary>
        /// The context of the latest Send, kept so a test can read what the response set, such as
        /// its cookies.
        /// </summary>
        protected HttpContextBase Context;

        protected BlogTest()
        {
            // The data folder is wiped and refilled from the Shipped folder beside the test
            // binaries before every test, so no test sees another test's posts.
            string data = ConfigComp.Load().DataPath;
            if (Directory.Exists(data))
                Directory.Delete(data, true);
            Directory.CreateDirectory(data);
            foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Shipped")))
                File.Copy(file, Path.Combine(data, Path.GetFileName(file)));

            lock (Application)
            {
                // Count is zero only before the first start, so Startup runs once per test process
                // even though every test constructs a new BlogTest.
                if (Application.Count == 0)
                {
                    // Web.config declares the membership provider; outside a web host Mono reads
                    // only the machine's, so the test plugs in what Web.config names
                    typeof(Membership).GetField("provider", BindingFlags.NonPublic | BindingFlags.Static)
                        .SetValue(null, new XmlMemProv());
                    // the application's virtual path, which forms authentication maps its URLs by
                    AppDomain.CurrentDomain.SetData(".appVPath", "/");
                    StartupHelper.Startup();
                    // Mirrors Application_Start for a blog that is not part of a site.
                    Application["IsSite"] = false;
                    Application["Site"] = string.Empty;
                    Application["Stat"] = IocHelper.Resolve<IStatComp>().Load();
                }
            }
        }

        /// <summary>
        /// MVC finds controller types through the web host's BuildManager, which Mono fills only
        /// when hosted: here they are looked up by name, and CustomControllerFactory builds them.
        /// </summary>
        private class Factory : CustomControllerFactory
        {
            /// <summary>
            /// The last argument makes the lookup ignore case, so the route value 'post' finds
            /// PostController. An unknown name gives null instead of throwing.
            /// </summary>
            protected override Type GetControllerType(RequestContext requestContext, string controllerName)
            {
                return typeof(HomeController).Assembly.GetType("MvcLiteBlog.Controllers." + controllerName + "Controller", false, true);
            }

            public IController Create(RequestContext requestContext)
            {
                // Fails the test unless startup registered CustomControllerFactory as MVC's
                // factory, the class this one derives from.
                Assert.IsType<CustomControllerFactory>(ControllerBuilder.Current.GetControllerFactory());
                return CreateController(requestContext, (string)requestContext.RouteData.Values["controller"]);
            }
        }

        /// <summary>
        /// Runs the filters and the action as MVC's invoker does, but keeps the chosen result
        /// instead of executing it, so no view engine or output is needed. Result filters and the
        /// result an exception filter chooses still pass through here, because only the final
        /// execution is overridden.
        /// </summary>
        private class CapturingInvoker : ControllerActionInvoker
        {
            public ActionResult Result;

            protected override void InvokeActionResult(ControllerContext controllerContext, ActionResult actionResult)
            {
                Result = actionResult;
            }
        }

        protected ActionResult Get(string url, string user = null, string agent = null)
        {
            return Send("GET", url, new NameValueCollection(), user, agent);
        }

        /// <summary>
        /// Posts a form as the author's pages do, with the anti-forgery token that the layout renders
        /// </summary>
        protected ActionResult Post(string url, NameValueCollection form, string user = "admin")
        {
            // Live must be set first: AntiForgery.GetTokens reads the user of HttpContext.Current.
            // A null old cookie token asks for a new pair. The cookie token then goes into the
            // request cookies and the form token into the form, so the two validate together for
            // the same user.
            string cookieToken, formToken;
            Live(user, new HttpCookieCollection(), new NameValueCollection());
            AntiForgery.GetTokens(null, out cookieToken, out formToken);
            form.Add("__RequestVerificationToken", formToken);
            return Send("POST", url, form, user, null, cookies: new HttpCookieCollection { new HttpCookie(AntiForgeryConfig.CookieName, cookieToken) });
        }

        /// <summary>
        /// AntiForgery reads the web host's own HttpContext: one with the request's user, cookies and form
        /// </summary>
        private static void Live(string user, HttpCookieCollection cookies, NameValueCollection form)
        {
            // A real HttpContext for localhost whose user matches the mocked one, because
            // AntiForgery and other System.Web code read HttpContext.Current instead of the mocked
            // context.
            HttpContext.Current = new HttpContext(new HttpRequest(string.Empty, "http://localhost/", string.Empty), new HttpResponse(TextWriter.Null))
                { User = new GenericPrincipal(new GenericIdentity(user ?? string.Empty), new string[0]) };
            foreach (string name in cookies)
                HttpContext.Current.Request.Cookies.Add(cookies[name]);
            // HttpRequest's form cannot be set from outside. The internal WebROCollection type and
            // the non-public SetForm method put the form in place, so the anti-forgery check finds
            // the posted token there.
            var liveForm = (NameValueCollection)Activator.CreateInstance(typeof(HttpRequest).Assembly.GetType("System.Web.WebROCollection"), true);
            liveForm.Add(form);
            typeof(HttpRequest).GetMethod("SetForm", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(HttpContext.Current.Request, new object[] { liveForm });
        }

        protected ActionResult Send(string method, string url, NameValueCollection form, string user, string agent, HttpFileCollectionBase files = null, HttpCookieCollection cookies = null)
        {
            // Live gets the same cookies and form as the mock, so code reading either context sees
            // one request. The assignment turns a null cookies argument into an empty collection
            // for both contexts.
            Live(user, cookies = cookies ?? new HttpCookieCollection(), form);
            // Routing matches only the path, so '/Post/Compose/x?y=1' routes as ~/Post/Compose/x,
            // while y reaches model binding through QueryString.
            string[] parts = url.Split('?');
            NameValueCollection query = HttpUtility.ParseQueryString(parts.Length > 1 ? parts[1] : string.Empty);

            // DefaultValue.Mock makes a member that is not set up return a further mock rather
            // than null, so MVC can read members the test never names.
            var request = new Mock<HttpRequestBase> { DefaultValue = DefaultValue.Mock };
            request.Setup(r => r.HttpMethod).Returns(method);
            request.Setup(r => r.AppRelativeCurrentExecutionFilePath).Returns("~" + parts[0]);
            request.Setup(r => r.PathInfo).Returns(string.Empty);
            request.Setup(r => r.ApplicationPath).Returns("/");
            request.Setup(r => r.Url).Returns(new Uri("http://localhost" + url));
            request.Setup(r => r.ContentType).Returns("application/x-www-form-urlencoded");
            request.Setup(r => r.Form).Returns(form);
            request.Setup(r => r.QueryString).Returns(query);
            // The Unvalidated collections return the same form and query string, so value
            // providers that read around request validation see the same data.
            request.Setup(r => r.Unvalidated.Form).Returns(form);
            request.Setup(r => r.Unvalidated.QueryString).Returns(query);
            request.Setup(r => r.Headers).Returns(new NameValueCollection());
            request.Setup(r => r.Cookies).Returns(cookies);
            request.Setup(r => r.UserAgent).Returns(agent);
            request.Setup(r => r.UserHostAddress).Returns("10.1.2.3");
            if (files != null)
                request.Setup(r => r.Files).Returns(files);

            var response = new Mock<HttpResponseBase> { DefaultValue = DefaultValue.Mock };
            // SetupProperty keeps whatever an action or result sets, starting from 200, so tests
            // can read the values back.
            response.SetupProperty(r => r.StatusCode, 200);
            response.SetupProperty(r => r.ContentType);
            // One cookie collection per request; tests reach it through Context after the call.
            response.Setup(r => r.Cookies).Returns(new HttpCookieCollection());
            response.Setup(r => r.Output).Returns(new StringWriter());
            // Returning the path unchanged lets URL generation work with no cookieless-session
            // rewriting.
            response.Setup(r => r.ApplyAppPathModifier(It.IsAny<string>())).Returns((string path) => path);

            var application = new Mock<HttpApplicationStateBase>();
            // Reads go to the static Application dictionary, so the values set at startup are
            // visible. A key never stored throws KeyNotFoundException here, where
            // HttpApplicationState would give null.
            application.Setup(a => a[It.IsAny<string>()]).Returns((string key) => Application[key]);

            var context = new Mock<HttpContextBase> { DefaultValue = DefaultValue.Mock };
            context.Setup(c => c.Request).Returns(request.Object);
            context.Setup(c => c.Response).Returns(response.Object);
            context.Setup(c => c.Application).Returns(application.Object);
            context.Setup(c => c.Items).Returns(new Hashtable());
            // Set to null explicitly, overriding DefaultValue.Mock, so session-state code finds no
            // session instead of a mock.
            context.Setup(c => c.Session).Returns((HttpSessionStateBase)null);
            // A GenericIdentity with an empty name is not authenticated, so a null user makes
            // Authorize refuse, while any named user passes.
            context.Setup(c => c.User).Returns(new GenericPrincipal(new GenericIdentity(user ?? string.Empty), new string[0]));
            request.Setup(r => r.IsAuthenticated).Returns(user != null);
            Context = context.Object;

            // MvcHandler drops the optional route values that the URL leaves out
            RouteData routeData = RouteTable.Routes.GetRouteData(context.Object);
            // The keys are copied with ToList before removal, since changing the dictionary while
            // enumerating it throws. Otherwise an optional value such as a missing id would reach
            // model binding as UrlParameter.Optional.
            foreach (string key in routeData.Values.Where(v => v.Value == UrlParameter.Optional).Select(v => v.Key).ToList())
                routeData.Values.Remove(key);
            var requestContext = new RequestContext(context.Object, routeData);
            var controller = (Controller)new Factory().Create(requestContext);

            // the controller's own CustomActionInvoker runs, with a capturing invoker inside
            var invoker = new CapturingInvoker();
            // The name 'invoker' must match CustomActionInvoker's private field: if that field is
            // renamed, GetField returns null and this line throws.
            typeof(CustomActionInvoker).GetField("invoker", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(controller.ActionInvoker, invoker);
            ((IController)controller).Execute(requestContext);
            return invoker.Result;
        }

        /// <summary>
        /// The JSON a form sends for a post's categories: the single category whose id is news.
        /// </summary>
        protected const string News = "[{\"CatID\":\"news\",\"Name\":\"News\"}]";

        /// <summary>
        /// Publishes a new post as the author does from the compose screen
        /// </summary>
        protected ActionResult Publish(string title, string time = "2026-12-01 10:00", string categories = "[]", string url = "/Post/Publish", string draftId = "", string fileId = "")
        {
            // Contents wraps the title in a paragraph, and OldCategories and Documents start
            // empty. Type New with an empty FileID makes a new post, while a given FileID edits
            // that post.
            return Post(url, new NameValueCollection { { "Title", title }, { "Contents", "<p>" + title + "</p>" }, { "Time", time }, { "Type", "New" },
                { "FileID", fileId }, { "DraftID", draftId }, { "Categories", categories }, { "OldCategories", "[]" }, { "Documents", "[]" } });
        }

        protected ActionResult CreateCategory(string name)
        {
            // Posts only a name, through CompController.Create, whose answer is a JSON
            // ResultModel.
            return Post("/Category/Create", new NameValueCollection { { "Name", name } });
        }

        /// <summary>
        /// The posts a knockout page binds
        /// </summary>
        protected static List<Post> Posts(ActionResult result)
        {
            // Reads the posts from ViewBag.Json, the same JSON the page hands to knockout. A
            // result that is not a view fails the cast.
            return new JavaScriptSerializer().Deserialize<List<Post>>((string)((ViewResult)result).ViewBag.Json);
        }

        /// <summary>
        /// These casts throw InvalidCastException when the result is of another kind, and that
        /// fails the test.
        /// </summary>
        protected static string ViewName(ActionResult result)
        {
            return ((ViewResultBase)result).ViewName;
        }

        protected static T Model<T>(ActionResult result)
        {
            return (T)((ViewResultBase)result).Model;
        }

        protected static T Data<T>(ActionResult result)
        {
            return (T)((JsonResult)result).Data;
        }
    }
}

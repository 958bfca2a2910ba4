using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using System.Web.Routing;
using LiteBlog.Common.Components;
using LiteBlog.Common.Entities;
using MvcLiteBlog.Models;

namespace MvcLiteBlog.Filters
{
    /// <summary>
    /// Logs the exception of an Ajax action and answers a failed ResultModel
    /// </summary>
    public class AjaxExceptionFilter : FilterAttribute, IExceptionFilter
    {
        public void OnException(ExceptionContext filterContext)
        {
            Logger.Error(filterContext.Exception);
            var model = new ResultModel { Result = false, Message = filterContext.Exception.Message };
            filterContext.Result = new JsonResult { Data = model, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            filterContext.ExceptionHandled = true;
        }
    }

    /// <summary>
    /// Logs the exception of a page action and shows the error view
    /// </summary>
    public class PageExceptionFilter : FilterAttribute, IExceptionFilter
    {
        public void OnException(ExceptionContext filterContext)
        {
            Logger.Error(filterContext.Exception);
            filterContext.Result = filterContext.IsChildAction
                ? (ActionResult)new PartialViewResult { ViewName = "Error" }
                : new ViewResult { ViewName = "Error" };
            filterContext.ExceptionHandled = true;
        }
    }

    /// <summary>
    /// Answers a failed ResultModel with the errors when the model is not valid
    /// </summary>
    public class ValidateFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            ModelStateDictionary modelState = filterContext.Controller.ViewData.ModelState;
            if (!modelState.IsValid)
            {
                string errors = string.Join(" ", modelState.Values.SelectMany(v => v.Errors).Select(e => e.ErrorMessage));
                filterContext.Result = new JsonResult { Data = new ResultModel { Result = false, Message = errors } };
            }
        }
    }

    /// <summary>
    /// The pages render their posts with knockout; a crawler gets the posts of
    /// RouteData "posts" written out by the Posts view instead
    /// </summary>
    public class CrawlerFilterForPosts : ActionFilterAttribute
    {
        protected virtual IEnumerable<Post> GetPosts(RouteValueDictionary values)
        {
            return (IEnumerable<Post>)values["posts"];
        }

        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            var view = filterContext.Result as ViewResult;
            string agent = filterContext.HttpContext.Request.UserAgent ?? string.Empty;
            if (view != null && Regex.IsMatch(agent, "bot|crawl|spider|slurp", RegexOptions.IgnoreCase))
            {
                view.ViewName = "Posts";
                view.ViewData.Model = GetPosts(filterContext.RouteData.Values);
            }
        }
    }

    /// <summary>
    /// Same for the single post of RouteData "post"
    /// </summary>
    public class CrawlerFilterForPost : CrawlerFilterForPosts
    {
        protected override IEnumerable<Post> GetPosts(RouteValueDictionary values)
        {
            return new[] { (Post)values["post"] };
        }
    }
}

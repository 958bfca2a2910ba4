/*
 * Checks before an action runs that the post, category or archive month named by the route exists,
 * and otherwise replaces the action with the controller's not-found result. FilterType selects
 * which lookup runs, and each lookup resolves its component from the IoC container on every call.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using LiteBlog.Common.Entities;
using LiteBlog.Components.Contracts;

namespace MvcLiteBlog.Filters
{
    public enum NotFoundFilterType
    {
        Archive,
        Category,
        Post
    }

    /// <summary>
    /// Shows the not-found page when the post, category or month of the route does not exist.
    /// A found post leaves its id in RouteData "id2", a found category its name in "categoryName".
    /// </summary>
    public class NotFoundFilter : ActionFilterAttribute
    {
        public NotFoundFilterType FilterType { get; set; }

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            RouteValueDictionary values = filterContext.RouteData.Values;
            string id = System.Convert.ToString(values["id"]);
            bool found;

            switch (FilterType)
            {
                case NotFoundFilterType.Post:
                    PostInfo post = Helpers.IocHelper.Resolve<IBlogComp>().Get(id);
                    // A post whose file id is a draft counts as missing, so a draft gets the
                    // not-found page here.
                    found = post != null && !DraftPost.IsDraft(post.FileID);
                    if (found)
                        values["id2"] = post.FileID;
                    break;
                case NotFoundFilterType.Category:
                    Category category = Helpers.IocHelper.Resolve<ICategoryComp>().Get(id);
                    found = category != null;
                    if (found)
                        values["categoryName"] = category.Name;
                    break;
                // Archive falls here; the month is found when any published post has both that
                // year and that month.
                default:
                    int year = System.Convert.ToInt32(values["year"]), month = System.Convert.ToInt32(values["month"]);
                    found = Helpers.IocHelper.Resolve<IBlogComp>().GetPublished().Exists(p => p.Time.Year == year && p.Time.Month == month);
                    break;
            }

            // Setting Result keeps the action from running; the cast requires the controller to be
            // a BaseController.
            if (!found)
                filterContext.Result = ((Controllers.BaseController)filterContext.Controller).PageNotFound();
        }
    }
}

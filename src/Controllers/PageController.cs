/*
 * Shows one page to any visitor by its id: a page the component cannot find, or one that is not
 * published, answers the 404 not-found view, and otherwise the page's title becomes the view
 * title.
 */
using System.Web.Mvc;
using LiteBlog.Common.Entities;
using LiteBlog.Components.Contracts;

namespace MvcLiteBlog.Controllers
{
    /// <summary>
    /// Shows a published page
    /// </summary>
    public class PageController : BaseController
    {
        private readonly IPageComp _pageComp;

        public PageController(IPageComp pageComp)
        {
            _pageComp = pageComp;
        }

        public ActionResult Index(string id)
        {
            Page page = _pageComp.Get(id);
            if (page == null || !page.IsPublished)
                return PageNotFound();
            ViewBag.Title = page.Title;
            return View(page);
        }
    }
}

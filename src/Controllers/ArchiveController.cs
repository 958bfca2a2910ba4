/*
 * Lists the published posts of one month, each loaded in full with its approved comments.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using LiteBlog.Components.Contracts;
using MvcLiteBlog.Filters;

namespace MvcLiteBlog.Controllers
{
    /// <summary>
    /// The published posts of one month
    /// </summary>
    public class ArchiveController : BaseController
    {
        private readonly IBlogComp _blogComp;
        private readonly IPostComp _postComp;

        public ArchiveController(IBlogComp blogComp, IPostComp postComp)
        {
            _blogComp = blogComp;
            _postComp = postComp;
        }

        /// <summary>
        /// Not-found handling for archive pages and the page exception filter wrap this action.
        /// </summary>
        [NotFoundFilter(FilterType = NotFoundFilterType.Archive), PageExceptionFilter]
        public ActionResult Index(int year, int month)
        {
            // Throws for a month outside 1 to 12; the title is the full month name and the
            // four-digit year.
            ViewBag.Title = new DateTime(year, month, 1).ToString("MMMM yyyy");
            // Keeps the newest-first order of GetPublished and reads each matching post's file and
            // the comments again.
            var posts = _blogComp.GetPublished().Where(p => p.Time.Year == year && p.Time.Month == month)
                .Select(p => _postComp.Load(p.FileID)).ToList();
            return View("Posts", posts);
        }
    }
}

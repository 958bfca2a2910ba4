/*
 * Serves category pages and category admin calls. Reorder takes a comma-separated list of category
 * ids and sets each category's Order from its position in that list. Index renders the first page
 * of a category's posts, using the configured PostCount as the page size. GetMore returns later
 * pages of the same list over Ajax. Widget and Get return the full category list, as a partial
 * view and as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using LiteBlog.Common.Entities;
using LiteBlog.Components;
using LiteBlog.Components.Contracts;
using MvcLiteBlog.Filters;
using MvcLiteBlog.Models;
// ReSharper disable AssignNullToNotNullAttribute
// ReSharper disable InvokeAsExtensionMethod

namespace MvcLiteBlog.Controllers {
    /// <summary>
    /// Handles categories
    /// </summary>
    public class CategoryController : CompController<Category, string> {
        /// <summary>
        /// Default constructor
        /// </summary>
        public CategoryController(ICategoryComp categoryComp, IBlogComp blogComp, IPostComp postComp)
            : base(categoryComp) {
            _categoryComp = categoryComp;
            _blogComp = blogComp;
            _postComp = postComp;
        }

        /// <summary>
        /// Reorders
        /// </summary>
        [HttpPost, Authorize, AjaxExceptionFilter]
        public ActionResult Reorder(string order) {
            // RemoveEmptyEntries drops blanks, so "b,,a" yields two ids and positions count only
            // non-empty entries. A null order throws here.
            string[] categories = order.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            // Update each item in turn
            for (int i = 0; i < categories.Length; i++) {
                string catId = categories[i];
                // An unknown id is skipped but still uses up its position: for "x,a" with x
                // unknown, a gets Order 2.
                Category cat = _component.Get(catId);

                if (cat != null) { 
                    // Orders are 1-based, so "b,a" gives b Order 1 and a Order 2.
                    cat.Order = i + 1;
                    _component.Update(catId, cat);
                }
            }

            // Result is true even when none of the ids matched a category.
            return Json(new ResultModel { Result = true });
        }

        // Private fields
        private ICategoryComp _categoryComp;
        private IBlogComp _blogComp;
        private IPostComp _postComp;

        /// <summary>
        /// Displays the index for this category
        /// </summary>
        /// <param name="id">Category ID</param>
        [NotFoundFilter(Order = 1, FilterType = NotFoundFilterType.Category), CrawlerFilterForPosts(Order = 2), PageExceptionFilter]
        public ActionResult Index(string id) {
            ViewBag.CategoryId = id;
            // The route must supply categoryName, or ToString on a missing value throws.
            ViewBag.CategoryName = RouteData.Values["categoryName"].ToString();

            IBlogComp comp = new BlogComp();
            List<PostInfo> posts = comp.GetPostsByCategory(id);
            // Only the first PostCount posts are loaded here; GetMore serves the rest.
            int take = ConfigComp.Load().PostCount;

            var p = new List<Post>();
            // Each PostInfo is turned into a full Post by FileID, keeping the order
            // GetPostsByCategory returns.
            foreach (PostInfo post in posts.Take(take)) {
                p.Add(_postComp.Load(post.FileID));
            }

            // The same loaded posts are exposed both through route data and as serialized JSON in
            // ViewBag.Json.
            RouteData.Values["posts"] = p;

            var jss = new System.Web.Script.Serialization.JavaScriptSerializer();
            ViewBag.Json = jss.Serialize(p);

            return View();
        }

        /// <summary>
        /// Gets more posts via Ajax
        /// </summary>
        /// <param name="id"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        [HttpGet, AjaxExceptionFilter]
        public ActionResult GetMore(string id, int page) {
            List<PostInfo> all = _blogComp.GetPostsByCategory(id);
            int take = ConfigComp.Load().PostCount;

            // Page is zero-based in units of PostCount: with take 10, page 1 skips 10 and returns
            // posts 11 to 20, and page 0 repeats what Index showed.
            int startIndex = page * take;

            var posts = new List<Post>();
            foreach (PostInfo post in all.Skip(startIndex).Take(take)) {
                posts.Add(_postComp.Load(post.FileID));
            }

            // Result is false once the page runs past the end, which tells the caller there is
            // nothing more to load.
            var result = new ResultModel { Result = posts.Count > 0 };

            var model = new ResultModelWithData<List<Post>>(result, posts);
            return Json(model, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns a view containing a list of categories
        /// </summary>
        /// <returns></returns>
        [PageExceptionFilter]
        public ActionResult Widget() {
            List<Category> categories = _component.Get();
            return PartialView(categories);
        }

        /// <summary>
        /// Gets all categories
        /// </summary>
        [PageExceptionFilter, Authorize, HttpGet]
        public new ActionResult Get() {
            // Hides the base Get with a parameterless version that returns every category as JSON.
            List<Category> categories = _component.Get();
            return Json(categories, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Supplies the category id and then its name as the parameters for the base controller's
        /// messages.
        /// </summary>
        protected override string[] GetMessageParams(Category model) {
            return new[] { model.CatID, model.Name };
        }
    }
}

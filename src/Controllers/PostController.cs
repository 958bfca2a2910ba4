using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using LiteBlog.Common.Components;
using LiteBlog.Common.Entities;
using LiteBlog.Components.Contracts;
using LiteBlog.Components.Enums;
using MvcLiteBlog.Filters;
using MvcLiteBlog.Helpers;
using MvcLiteBlog.Models;

namespace MvcLiteBlog.Controllers
{
    /// <summary>
    /// Manages posts through the shared CRUD actions of CompController, keyed by the post's string
    /// id, plus composing, publishing, attachments and public rendering.
    /// </summary>
    public class PostController : CompController<PostInfo, string>
    {
        /// <summary>
        /// Used for display. MMM gives the month's abbreviated name in the current culture, so the
        /// text depends on the server culture.
        /// </summary>
        private static readonly string LongDateFormat = "dd-MMM-yyyy";
        /// <summary>
        /// Used by the compose editor. The "/" is replaced by the current culture's date separator
        /// when formatting.
        /// </summary>
        private static readonly string ShortDateFormat = "MM/dd/yyyy";

        private IBlogComp _blogComp;
        private ICategoryComp _categoryComp;
        private IPostComp _postComp;
        private IStatComp _statComp;

        /// <summary>
        /// Initializes a new instance of the <see cref="PostController"/> class.
        /// </summary>
        /// <param name="blogComp">The blog comp.</param>
        /// <param name="postComp">The post comp.</param>
        /// <param name="categoryComp">The category comp.</param>
        /// <param name="statComp">The stat comp.</param>
        public PostController(IBlogComp blogComp, IPostComp postComp, ICategoryComp categoryComp, IStatComp statComp)
            : base(blogComp)
        {
            _blogComp = blogComp;
            _postComp = postComp;
            _categoryComp = categoryComp;
            _statComp = statComp;
        }

        /// <summary>
        /// Manages this instance.
        /// </summary>
        /// <returns></returns>
        public override ActionResult Manage()
        {
            // Every post gets FormattedTime before serializing, because JavaScriptSerializer
            // writes a DateTime in its own \/Date(...)\/ form rather than readable text.
            List<PostInfo> posts = _component.Get();
            
            foreach (var post in posts)
            {
                post.FormattedTime = post.Time.ToString(LongDateFormat);
            }

            JavaScriptSerializer js = new JavaScriptSerializer();
            ViewBag.Json = js.Serialize(posts);
            return View();
        }

        /// <summary>
        /// Posts/Delete/5
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override ActionResult Delete(string id)
        {
            // Remove all attachments before deleting
            var attachments = _postComp.GetAttachments(id);

            // The attachment list is read while the post still exists; after base.Delete it could
            // no longer be looked up. Their files are removed first.
            foreach (var attachment in attachments)
            {
                UploadHelper.RemoveDocument(attachment.Id);
            }

            return base.Delete(id);
        }

        /// <summary>
        /// Composes the specified post.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        [Authorize]
        [HttpGet]
        public ActionResult Compose(string id)
        {
            // An empty or null id starts a new draft. Its Type of New later makes Save return the
            // generated DraftID to the client.
            DraftPost post = null;
            
            // if post is null then creating new post
            if (string.IsNullOrEmpty(id))
            {
                post = new DraftPost();
                post.Time = DateTimeHelper.Now;
                post.Type = DraftType.New;
            }
            else
            {
                // if content is in draft folder then load it
                if (DraftPost.IsDraft(id))
                {
                    // The cast throws if Load returns something other than a DraftPost.
                    post = (DraftPost)_postComp.Load(id);
                }
                else
                {
                    // if it is published post then edit
                    post = _postComp.EditPublished(id);
                }
            }
            
            post.FormattedTime = post.Time.ToString(ShortDateFormat);

            // pass the category names in drop down list
            var categoryNames = _categoryComp.Get().Select(c => new Tuple<string, string>(c.CatID, c.Name));
            JavaScriptSerializer js = new JavaScriptSerializer();
            // JavaScriptSerializer writes a Tuple as Item1/Item2. The client reads the draft from
            // Item1 and (CatID, Name) pairs from Item2.
            var selectItem = new Tuple<DraftPost, IEnumerable<Tuple<string, string>>>(post, categoryNames);
            ViewBag.Json = js.Serialize(selectItem);
            
            return View();
        }

        /// <summary>
        /// Index action renders a post.
        /// </summary>
        /// <param name="id">Id of the post to be rendered.</param>
        /// <returns></returns>
        [NotFoundFilter(Order = 1, FilterType = NotFoundFilterType.Post)]
        [CrawlerFilterForPost(Order = 2)]
        public ActionResult Index(string id)
        {
            // NotFoundFilter (Order 1) runs first and sets "id2" to the found post's FileID. When
            // the post is missing, the filter sets the result and this action never runs.
            string routeId2 = RouteData.Values["id2"].ToString();

            // The comparison is ordinal and case-sensitive. Any id that differs from the FileID,
            // even only in case, is redirected to the FileID URL.
            if (id != routeId2)
            {
                return RedirectToAction("Index", new { id = routeId2 });
            }

            var post = _postComp.Load(id);
            ViewBag.Title = post.Title;

            // create json to bind the ko viewmodel
            JavaScriptSerializer js = new JavaScriptSerializer();
            ViewBag.Json = js.Serialize(post);

            // pass the post to the layout so the title, desc., keyword can be put
            // into the header section
            RouteData.Values["post"] = post;

            // update stat
            _statComp.IncrementPosts(id);

            // A redirected request returns before the stat update, so each view is counted once,
            // under the FileID.
            return View();
        }

        /// <summary>
        /// Previews the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        [Authorize]
        [AjaxExceptionFilter]
        [HttpGet]
        public ActionResult Preview(string id)
        {
            var post = _postComp.Load(id);
            post.FormattedTime = post.Time.ToString(LongDateFormat);
            return View(post);
        }

        /// <summary>
        /// Publishes the specified post.
        /// </summary>
        /// <param name="post">The post.</param>
        /// <returns></returns>
        [Authorize]
        [ValidateFilter]
        [ValidateInput(false)]
        [HttpPost]
        public ActionResult Publish(DraftPost post)
        {
            // update some properties of the post before publishing
            UpdatePost(post);

            // UpdatePost has already assigned a DraftID, so the draft is saved before it is
            // published. Only the publish result is reported back.
            _postComp.Save(post);
            MethodResult result = _blogComp.Publish(post);
            var resultModel = GetResultModel(result, post.Title);
            return Json(resultModel);
        }

        /// <summary>
        /// Unpublishes the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        [Authorize]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Unpublish(string id, string title)
        {
            string draftId;
            // The draft created by unpublishing is returned as data so the client can open it.
            MethodResult result = _blogComp.Unpublish(id, out draftId);
            var resultModel = GetResultModel(result, title);
            var resultModelWithData = new ResultModelWithData<string>(resultModel, draftId);
            return Json(resultModelWithData, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Saves the specified post.
        /// </summary>
        /// <param name="post">The post.</param>
        /// <returns></returns>
        [Authorize]
        [AjaxExceptionFilter]
        [ValidateFilter]
        [ValidateInput(false)]
        [HttpPost]
        public ActionResult Save(DraftPost post)
        {
            // For a post without a DraftID this creates it first, so Save writes to an existing
            // draft.
            UpdatePost(post);
            MethodResult result = _postComp.Save(post);

            // The message parameter is the save time on a 12-hour clock with AM/PM.
            var resultModel = GetResultModel(result, DateTimeHelper.Now.ToString("hh:mm:ss tt"));
            // Only a new draft returns its DraftID, which the client needs for later saves.
            // Existing drafts return an empty string.
            var resultModelWithData = new ResultModelWithData<string>(resultModel,
                post.Type == DraftType.New ? post.DraftID : string.Empty);

            return Json(resultModelWithData);
        }

        /// <summary>
        /// Uploads the specified file id.
        /// </summary>
        /// <param name="fileId">The file id.</param>
        /// <returns></returns>
        [Authorize]
        [AjaxExceptionFilter]
        [HttpPost]
        public ActionResult Upload(string fileId)
        {
            // Files with zero length are skipped. The result lists one absolute path per stored
            // file and is empty when nothing was posted.
            List<string> uploadedFileNames = new List<string>();

            if (Request.Files != null && Request.Files.Count > 0)
            {
                // here we are going to store the document and returning
                // that actual saved file name
                for (int i = 0; i < Request.Files.Count; i++)
                {
                    var file = Request.Files[i];

                    if (file.ContentLength > 0)
                    {
                        string storedFileName = UploadHelper.StoreDocument(file);
                        // Turns an app-relative "~/..." path into a rooted one. With the app at
                        // /blog, "~/Docs/a.pdf" becomes "/blog/Docs/a.pdf".
                        storedFileName = VirtualPathUtility.ToAbsolute(storedFileName);
                        uploadedFileNames.Add(storedFileName);
                    }
                }
            }

            return Json(uploadedFileNames);
        }

        /// <summary>
        /// Deletes the attachment.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="fileId">The file id.</param>
        /// <returns></returns>
        [Authorize]
        [AjaxExceptionFilter]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteAttachment(string id, string fileId)
        {
            // The file is removed only when the attachment record was deleted. The response
            // reports Result = true either way.
            bool successful = _postComp.DeleteAttachment(fileId, id);

            if (successful)
            {
                UploadHelper.RemoveDocument(id);
            }

            return Json(new ResultModel() { Result = true }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Updates the post.
        /// </summary>
        /// <param name="post">The post.</param>
        private void UpdatePost(DraftPost post)
        {
            // if this is a new post then save it and put the id in the hidden
            if (string.IsNullOrEmpty(post.DraftID))
            {
                // Creating the post assigns its FileID, which becomes the DraftID, so later calls
                // treat it as existing.
                PostInfo p = post.AsPostInfo();
                _blogComp.Create(p);
                post.DraftID = p.FileID;
            }

            // The author is always overwritten with the signed-in user, so any author sent by the
            // client is ignored.
            post.Author = User.Identity.Name;
        }

        /// <summary>
        /// Needs a Stat in application state, or stat is null and the call throws. Take keeps the
        /// first ten entries in the list's order, or fewer if the list is shorter.
        /// </summary>
        public ActionResult Widget()
        {
            // get the stat from the app
            var stat = ControllerContext.HttpContext.Application["Stat"] as Stat;

            // send the top 10 pages
            return PartialView(stat.PageVisits.Take(10));
        }

        /// <summary>
        /// The post title fills the messages produced by the base CRUD actions.
        /// </summary>
        protected override string[] GetMessageParams(PostInfo model)
        {
            return new[] { model.Title };
        }
    }
}

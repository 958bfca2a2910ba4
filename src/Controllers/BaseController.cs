using System.Resources;
using System.Web.Mvc;
using LiteBlog.Components.Contracts;
using LiteBlog.Components.Enums;
using MvcLiteBlog.Filters;
using MvcLiteBlog.Models;
using MvcLiteBlog.Startup;

namespace MvcLiteBlog.Controllers
{
    /// <summary>
    /// Base of all controllers: a missing action shows the not-found page
    /// </summary>
    public abstract class BaseController : Controller
    {
        protected BaseController()
        {
            ActionInvoker = new CustomActionInvoker();
        }

        public ActionResult PageNotFound()
        {
            Response.StatusCode = 404;
            return View("PageNotFound");
        }
    }

    /// <summary>
    /// Author's actions over one component: manage, get, create, update and delete, with
    /// messages from Resources/{controller name}Messages
    /// </summary>
    public abstract class CompController<T, K> : BaseController
    {
        protected IComp<T, K> _component;

        protected CompController(IComp<T, K> component)
        {
            _component = component;
        }

        [HttpGet, Authorize]
        public virtual ActionResult Manage()
        {
            return View();
        }

        /// <summary>
        /// Not an action of its own: Mono lists a method hidden with "new" beside the hiding
        /// one, so an action here would be ambiguous with CategoryController.Get
        /// </summary>
        [NonAction]
        public virtual ActionResult Get()
        {
            return Json(_component.Get(), JsonRequestBehavior.AllowGet);
        }

        [HttpPost, Authorize, AjaxExceptionFilter, ValidateFilter]
        public virtual ActionResult Create(T model)
        {
            MethodResult result = _component.Create(model);
            return Json(GetResultModel(result, GetMessageParams(model)));
        }

        [HttpPost, Authorize, AjaxExceptionFilter, ValidateFilter]
        public virtual ActionResult Update(K olid, T model)
        {
            MethodResult result = _component.Update(olid, model);
            return Json(GetResultModel(result, GetMessageParams(model)));
        }

        [HttpPost, Authorize, AjaxExceptionFilter, ValidateAntiForgeryToken]
        public virtual ActionResult Delete(K id)
        {
            T model = _component.Get(id);
            MethodResult result = _component.Delete(id);
            string[] messageParams = model == null ? new[] { id.ToString() } : GetMessageParams(model);
            return Json(GetResultModel(result, messageParams), JsonRequestBehavior.AllowGet);
        }

        protected virtual string[] GetMessageParams(T model)
        {
            return new string[0];
        }

        /// <summary>
        /// The result with its message; see MethodResult for the resource key
        /// </summary>
        protected ResultModel GetResultModel(MethodResult result, params string[] messageParams)
        {
            string name = result.ToString();
            string key = name.EndsWith("SucceededMulti") ? "Multiple" + name.Replace("SucceededMulti", "Success") : name.Replace("Succeeded", "Success");
            string resource = "MvcLiteBlog.Resources." + GetType().Name.Replace("Controller", "Messages");
            string message = new ResourceManager(resource, GetType().Assembly).GetString(key) ?? name;
            return new ResultModel { Result = result < MethodResult.Failure, Message = string.Format(message, messageParams) };
        }
    }
}

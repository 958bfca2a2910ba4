/*
 * Binds a PostInfo with the default binder, then replaces its Categories list with the JSON array
 * posted in the Categories form field. DraftPostModelBinder follows the same steps for three
 * fields.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using LiteBlog.Common.Entities;

namespace MvcLiteBlog.Models
{
    public class PostInfoModelBinder : IModelBinder
    {
        private readonly DefaultModelBinder _binder = new DefaultModelBinder();
        public object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            var postInfo = (PostInfo)_binder.BindModel(controllerContext, bindingContext);
            // Clearing the Categories errors stops the default binder's attempt on that key from
            // making ModelState invalid.
            var modelState = bindingContext.ModelState;
            if (modelState.ContainsKey("Categories"))
            {
                modelState["Categories"].Errors.Clear();
            }

            var request = controllerContext.HttpContext.Request;
            var strJsonCategories = request.Form.Get("Categories");
            var serializer = new JavaScriptSerializer();
            postInfo.Categories = (List<Category>)serializer.Deserialize(strJsonCategories, typeof(List<Category>));

            return postInfo;
        }
    }
}

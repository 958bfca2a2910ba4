/*
 * Binds a DraftPost from a form post in which Categories, OldCategories and Documents arrive as
 * JSON strings. The default binder fills the other properties first. These three lists are then
 * replaced by deserialising the raw form fields with JavaScriptSerializer.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using LiteBlog.Common.Entities;

namespace MvcLiteBlog.Models
{
    public class DraftPostModelBinder : IModelBinder
    {
        private readonly DefaultModelBinder _binder = new DefaultModelBinder();
        public object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            // The cast assumes the binding context's model type is DraftPost.
            var draftPost = (DraftPost)_binder.BindModel(controllerContext, bindingContext);
            // Errors the default binder recorded for the three JSON-backed keys are cleared. Those
            // properties are overwritten below, so the errors would otherwise leave ModelState
            // invalid for values that are no longer used.
            var modelState = bindingContext.ModelState;
            if (modelState.ContainsKey("Categories"))
            {
                modelState["Categories"].Errors.Clear();
            }
            if (modelState.ContainsKey("Documents"))
            {
                modelState["Documents"].Errors.Clear();
            }
            if (modelState.ContainsKey("OldCategories"))
            {
                modelState["OldCategories"].Errors.Clear();
            }

            var request = controllerContext.HttpContext.Request;
            var strJsonCategories = request.Form.Get("Categories");
            var serializer = new JavaScriptSerializer();
            draftPost.Categories = (List<Category>)serializer.Deserialize(strJsonCategories, typeof(List<Category>));
            var strJsonOldCategories = request.Form.Get("OldCategories");
            draftPost.OldCategories = (List<Category>)serializer.Deserialize(strJsonOldCategories, typeof(List<Category>));

            var strJsonDocuments = request.Form.Get("Documents");
            draftPost.Documents = (List<Document>)serializer.Deserialize(strJsonDocuments, typeof(List<Document>));

            return draftPost;
        }
    }
}

/*
 * Runs the requested action, and runs the controller's PageNotFound action when no action has that
 * name. It returns false only if both are missing.
 */
using System.Web;
using System.Web.Mvc;

namespace MvcLiteBlog.Startup
{
    public class CustomActionInvoker : IActionInvoker
    {
        private readonly ControllerActionInvoker invoker = new ControllerActionInvoker();

        public bool InvokeAction(ControllerContext controllerContext, string actionName)
        {
            return invoker.InvokeAction(controllerContext, actionName) ||
                invoker.InvokeAction(controllerContext, "PageNotFound");
        }
    }
}

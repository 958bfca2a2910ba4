/*
 * Creates controllers by constructor injection. A request with no matching controller type gets a
 * HomeController, and each parameter of the chosen constructor is resolved by its type through
 * IocHelper.Resolve.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using System.Web.Routing;
using MvcLiteBlog.Controllers;
using MvcLiteBlog.Helpers;

namespace MvcLiteBlog.Startup
{
    public class CustomControllerFactory : DefaultControllerFactory
    {
        protected override IController GetControllerInstance(RequestContext requestContext, Type controllerType)
        {
            if (controllerType == null) 
                return GetControllerInstance(requestContext, typeof(HomeController));

            // Takes the constructor with the most parameters; a controller with no public
            // constructor makes First throw.
            var constructor = controllerType.GetConstructors()
                .OrderByDescending(x => x.GetParameters().Count()).First();

            var parameters = constructor.GetParameters()
                .Select(parameterInfo => IocHelper.Resolve(parameterInfo.ParameterType)).ToArray();

            return (IController)Activator.CreateInstance(controllerType, parameters);
        }
    }
}

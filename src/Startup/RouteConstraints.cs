/*
 * Holds three route constraints. When a constraint returns false, its route does not match and
 * routing moves on to the next route. PostConstraint refuses ids that equal reserved action names,
 * ignoring case. ArchiveConstraint accepts only plausible years and months. CategoryConstraint
 * accepts only ids of existing categories.
 */
using System;
using System.Web;
using System.Web.Routing;

namespace MvcLiteBlog.Startup {
    /// <summary>
    /// Router constraint for posts
    /// </summary>
    // ReSharper disable ClassNeverInstantiated.Global
    public class PostConstraint : IRouteConstraint {
    // ReSharper restore ClassNeverInstantiated.Global
        public bool Match(HttpContextBase httpContext, Route route, string parameterName, RouteValueDictionary values, RouteDirection routeDirection) {
            // Only the id parameter is checked; every other parameter passes.
            if (parameterName == "id") {
                // A missing id value throws here, because ToString is called on null.
                string id = values["id"].ToString();
                switch (id.ToLower()) {
                    case "compose":
                    case "manage":
                    case "getmore":
                    case "delete":
                    case "update":
                    case "approve":
                    case "reject":
                    case "save":
                    case "getpost":
                    case "publish":
                    case "upload":
                    case "deleteattachment":
                        // For example, "Manage" lowers to "manage" and is refused, so a URL using
                        // it cannot match this post route.
                        return false;  // Not okay
                    default:
                        return true;  // Okay
                }
            }

            return true;
        }
    }

    // ReSharper disable ClassNeverInstantiated.Global
    /// <summary>
    /// Archive route constraint
    /// </summary>
    public class ArchiveConstraint : IRouteConstraint {
    // ReSharper restore ClassNeverInstantiated.Global
        public bool Match(HttpContextBase httpContext, Route route, string parameterName, RouteValueDictionary values, RouteDirection routeDirection) {
            try {
                if (parameterName == "year") {
                    // A non-numeric, missing or overflowing value throws, and the catch turns that
                    // into a refusal.
                    int year = int.Parse(values["year"].ToString());
                    // Both bounds are exclusive, so 1901 through 2099 pass and 1900 fails.
                    return year > 1900 && year < 2100;
                }

                if (parameterName == "month") {
                    int month = int.Parse(values["month"].ToString());
                    // Accepts 1 through 12.
                    return month > 0 && month <= 12;
                }
            }
            catch { return false; }

            return true;
        }
    }

    /// <summary>
    /// Category route constraint: the id must be an existing category
    /// </summary>
    public class CategoryConstraint : IRouteConstraint {
        public bool Match(HttpContextBase httpContext, Route route, string parameterName, RouteValueDictionary values, RouteDirection routeDirection) {
            // Convert.ToString turns a missing value into an empty string instead of throwing.
            string id = Convert.ToString(values[parameterName]);
            // The category component is resolved and queried each time this route is tested, so
            // every check costs a category lookup.
            return Helpers.IocHelper.Resolve<LiteBlog.Components.Contracts.ICategoryComp>().Get(id) != null;
        }
    }
}

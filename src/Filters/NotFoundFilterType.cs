using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using LiteBlog.Common.Entities;
using LiteBlog.Components.Contracts;

namespace MvcLiteBlog.Filters
{
    public enum NotFoundFilterType
    {
        Archive,
        Category,
        Post
    }
}

/*
 * Holds an id/name pair for an option list; the parameterless constructor sets both to
 * String.Empty rather than null.
 */
using System;
using System.Web;

namespace MvcLiteBlog.Models
{
    public class ListOptionModel
    {
        public ListOptionModel() : this(String.Empty, String.Empty)
        {
        }

        public ListOptionModel(String id, String name)
        {
            Id = id;
            Name = name;
        }

        public String Id { get; set; }
        public String Name { get; set; }
    }
}

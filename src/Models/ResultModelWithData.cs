/*
 * Extends a ResultModel, passed to the base constructor, with a Data payload of any type T.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Xml.Serialization;

namespace MvcLiteBlog.Models
{
    public class ResultModelWithData<T> : ResultModel
    {
        public ResultModelWithData(ResultModel model, T data) : base(model)
        {
            Data = data;
        }

        public T Data { get; set; }
    }
}

namespace MvcLiteBlog.Models
{
    /// <summary>
    /// The answer of an Ajax call: whether it succeeded, and a message for the user
    /// </summary>
    public class ResultModel
    {
        public ResultModel()
        {
        }

        public ResultModel(ResultModel model)
        {
            Result = model.Result;
            Message = model.Message;
        }

        public bool Result { get; set; }

        public string Message { get; set; }
    }
}

namespace LiteBlog.Components.Enums
{
    /// <summary>
    /// Outcome of a component call. The messages resource key is derived from the name:
    /// "XSucceeded" reads "XSuccess", "XSucceededMulti" reads "MultipleXSuccess", any other
    /// value its own name. Values before Failure count as success.
    /// </summary>
    public enum MethodResult
    {
        CreateSucceeded,
        UpdateSucceeded,
        DeleteSucceeded,
        DeleteSucceededMulti,
        ApproveSucceeded,
        ApproveSucceededMulti,
        RejectSucceeded,
        RejectSucceededMulti,
        SaveSucceeded,
        PublishSucceeded,
        UnpublishSucceeded,
        Pending,
        Failure,
        NotFound,
        DuplicateId
    }
}

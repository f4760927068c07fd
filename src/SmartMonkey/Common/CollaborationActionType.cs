namespace SmartMonkey.Common
{
    /// <summary>
    /// What a user did on a model; the name goes into the activity request.
    /// </summary>
    public enum CollaborationActionType
    {
        Open,
        Comment,
        Synchronize
    }
}

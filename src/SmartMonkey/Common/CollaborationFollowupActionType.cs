namespace SmartMonkey.Common
{
    /// <summary>
    /// What other users of the model are asked to do next; the name goes into the activity request.
    /// </summary>
    public enum CollaborationFollowupActionType
    {
        None,
        Reload,
        Synchronize
    }
}

namespace BELLERO.Notify
{
    /// <summary>
    /// Role of one history event returned by /multi/notification. Other event kinds (close, read)
    /// concern only the other members of the audience and are ignored by Util.searchNewView.
    /// </summary>
    public enum HistoryRoleType
    {
        NEW_VIEW,
        UPDATE,
        CHANGE_RECIPIENT
    }
}

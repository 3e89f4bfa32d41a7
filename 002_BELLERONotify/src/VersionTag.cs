namespace BELLERO.Notify
{
    /// <summary>
    /// Tag the history server gives a stored version; read by name or number from takeHistory.
    /// </summary>
    public enum VersionTag
    {
        UNTAGGED,
        TAGGED
    }
}

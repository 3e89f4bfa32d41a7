namespace BELLERO.Client
{
    /// <summary>
    /// Messages logged and thrown by Addin.ReadRessourceFile when the ribbon markup cannot be
    /// read from the assembly.
    /// </summary>
    public static class BaseUI
    {
        public const string COULD_NOT_READ_REOURCE = "Could not read the embedded resource from assembly ";
        public const string COULD_NOT_READ_STREAM = "Could not read the embedded resource stream.";
    }
}

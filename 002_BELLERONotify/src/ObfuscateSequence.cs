namespace BELLERO.Notify
{
    /// <summary>
    /// File names under which pushed blobs travel instead of the user's own file names.
    /// </summary>
    public static class ObfuscateSequence
    {
        /// <summary>
        /// Name of the optional xls blob of a push.
        /// </summary>
        public static string xlsFile = "file.xls";
    }
}

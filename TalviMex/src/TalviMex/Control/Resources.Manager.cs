namespace TalviMex.Resources.Manager
{
    /// <summary>Fixed strings of the file handling.</summary>
    internal static class Strings
    {
        /// <summary>
        /// Where the extension of a worksheet file starts: at its last dot, so that both ".cws" and
        /// ".scz" (read and written by the file-type plugin) are found.
        /// </summary>
        public const string SheetFileMainExt = ".";
    }
}

namespace TalviMex.Math.Symbolic
{
    /// <summary>
    /// STAND-IN: the real class returns strings the code hides. This one
    /// decodes nothing and returns an empty string, so the rules that rest on those strings do not
    /// fire.
    /// </summary>
    internal static class TextResources
    {
        public static string ai(int value) => string.Empty;
    }
}

namespace TalviMex.Math.Symbolic
{
    /// <summary>
    /// Brackets a symbolic term is written with: none, visible "()" or invisible "{}".
    /// </summary>
    public enum MItemBrackets
    {
        None,
        Visible,
        Invisible
    }
}

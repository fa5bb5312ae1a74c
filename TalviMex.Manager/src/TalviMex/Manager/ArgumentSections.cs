namespace TalviMex.Manager
{
    /// <summary>
    /// Defines the kinds of function arguments
    /// </summary>
    public enum ArgumentSections
    {
        Default,
        RealNumber,
        ComplexNumber,
        Matrix,
        ColumnVector,
        Expression
    }
}

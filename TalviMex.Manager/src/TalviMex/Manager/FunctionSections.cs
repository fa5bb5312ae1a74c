namespace TalviMex.Manager
{
    /// <summary>
    /// Defines the sections functions are listed in
    /// </summary>
    public enum FunctionSections
    {
        Unknown,
        TrigonometricFunctions,
        SpecialFunctions,
        StatisticalFunctions,
        MatricesAndVectors
    }
}

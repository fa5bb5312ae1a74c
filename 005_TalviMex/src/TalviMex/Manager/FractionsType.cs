namespace TalviMex.Manager
{
    /// <summary>
    /// Defines fractions type enum
    /// </summary>
    public enum FractionsType
    {
        /// <summary> Set as decimal fraction </summary>
        Decimal,
        /// <summary> Set as fraction </summary>
        Fraction,
        /// <summary> Set as auto fraction </summary>
        Auto,
        /// <summary> Set as undefined </summary>
        Undefined
    }
}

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
        Undefined,
        // Names the math region's context menu (002 MathImpl) uses for the auto and fraction choices.
        Concat = Auto,
        Fractional = Fraction,
        // Names the numeric part (006) uses: the fraction form, and fractions switched off (decimal).
        TypeFraction = Fraction,
        Disable = Decimal,
        // Names the worksheet file plugin (008) uses: stacked fractions, and fractions in line.
        Vertical = Fraction,
        Inline = Auto
    }
}

namespace TalviMex.Control
{
    /// <summary>Represents current status of a region.</summary>
    public enum RegionSelectionStatus : byte
    {
        /// <summary>An empty region: no text is present.</summary>
        None,
        /// <summary>The region contains some text.</summary>
        Text,
        /// <summary>The region contains a variable.</summary>
        Variable,
        /// <summary>The region contains a constant.</summary>
        Constant,
        /// <summary>The region contains a function.</summary>
        MathExpression = 4
    }
}

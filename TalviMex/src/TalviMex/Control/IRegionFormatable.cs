namespace TalviMex.Control
{
    /// <summary>Represents certain formatting attributes to text in regions.</summary>
    public interface IRegionFormatable
    {
        /// <summary>
        /// Formatting flags and font for region text.
        /// </summary>
        bool Bold { get; set; }
        bool Italic { get; set; }
        bool Underline { get; set; }
        string FontName { get; set; }
    }
}

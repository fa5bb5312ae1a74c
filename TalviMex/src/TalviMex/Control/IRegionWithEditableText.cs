namespace TalviMex.Control
{
    /// <summary>Represents an expression that has an editable text.</summary>
    public interface IRegionWithEditableText
    {
        /// <summary>Saves to text.</summary>
        string SerializedValue { get; set; }
        /// <summary>
        /// Returns false when there is no character before the caret.
        /// </summary>
        bool TryGetPreviousChar(out char letter);
        bool SetPreviousChar(char letter);
    }
}

namespace TalviMex.Control
{
    /// <summary>Represents an expression that allows to hide or show output or input data.</summary>
    public interface IRegionWithInputData
    {
        /// <summary>Gets or sets a value indicating whether is visible input data.</summary>
        bool InputDataVisibility { get; set; }
    }
}

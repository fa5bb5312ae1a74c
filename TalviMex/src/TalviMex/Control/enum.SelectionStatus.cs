namespace TalviMex.Control
{
    /// <summary>Represents current status of a worksheet.</summary>
    public enum WorksheetSelectionStatus : byte
    {
        /// <summary>Worksheet is not in selection status, some expression is in edit state.</summary>
        InEdit,
        /// <summary>Worksheet has selection and no expression is in edit state.</summary>
        Selected,
        /// <summary>Worksheet doesn't have any selection of edited regions.</summary>
        None
    }
}

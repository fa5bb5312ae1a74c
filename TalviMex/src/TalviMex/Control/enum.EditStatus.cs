namespace TalviMex.Control
{
    /// <summary>Current edit mode of a worksheet.</summary>
    public enum WorksheetEditStatus : byte
    {
        /// <summary>Expressions can be edited; you can add, remove, modify any expressions.</summary>
        Editable = 0,
        /// <summary>Expressions can't be edited; no modification can be painted.</summary>
        ReadOnly = 1,
        /// <summary>Worksheet in calculating state, e.g. evaluating some expression.</summary>
        Calculation = 2
    }
}

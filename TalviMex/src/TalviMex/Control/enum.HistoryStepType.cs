using System.Windows.Forms;

namespace TalviMex.Control
{
    /// <summary>Kind of a history step.</summary>
    public enum HistoryStepType : byte
    {
        /// <summary>Edit region's content.</summary>
        RegionEdit,
        /// <summary>Add new region.</summary>
        RegionAdd,
        /// <summary>Remove a region.</summary>
        RegionRemove
    }
}

using System.Windows.Forms;

namespace TalviMex.Control
{
    /// <summary>Represents current status of a worksheet's history.</summary>
    public enum WorksheetHistoryStatus : byte
    {
        /// <summary>No history.</summary>
        NoHistory = 0,
        /// <summary>Undo step available.</summary>
        FullHistory = 1,
        /// <summary>No undo step available, only redo step available.</summary>
        NoBack = 2,
        /// <summary>No redo step available, only undo step available.</summary>
        NoForward = 3
    }
}

using System.Windows.Forms;

namespace TalviMex.Control
{
    /// <summary>Indicates the behavior.</summary>
    public enum FileBehavior : int
    {
        /// <summary>The open file dialog.</summary>
        Open = (1 << 0),
        /// <summary>The save file dialog.</summary>
        Save = (1 << 1)
    }
}

/*
 * Two-valued byte enum for clipboard state; Empty is zero, so it is the default value.
 */
using System.Windows.Forms;
using TalviMex.Manager;

namespace TalviMex.Control
{
    public enum ClipboardStatus : byte
    {
        Empty, HasData
    }
}

/*
 * Declares callback signatures for edit-status, calculation-status and error notifications, plus a
 * three-value PageState enum.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using NuLib;
using TalviMex.Control;

namespace BelreRex
{
    /// <summary>
    /// Passes the CanvasControl that raised the notification and its edited flag.
    /// </summary>
    public delegate void PageEditStatusChanged(CanvasControl sender, bool edited);

    public delegate void CalculationStatus(string action);
    public delegate void ErrorProviderNu(string Message, int position, EquImage value, CommonControl CurrentControl);
    
    public enum PageState
    {
        Editable,
        ReadOnly,
        Calculation
    }
}

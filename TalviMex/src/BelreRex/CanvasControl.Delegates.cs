/*
 * Declares the shared enums for calculation kind, canvas selection, edit and clipboard state, and
 * the kind of item in a selection. It also declares the delegate signatures that canvas and common
 * controls use to report status, history and collapse changes, repaint requests, evaluation state,
 * and calculation results or errors.
 */
namespace BelreRex
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;
	using System.ComponentModel;
	using NuLib;
	using torronex;
	using SyLib;

    /// <summary>
    /// Ending is a third member beside Numeric and Symbolic; both evaluation delegates below take
    /// this kind as their last argument.
    /// </summary>
    public enum CalculateType
    {
        Numeric,
        Symbolic,
        Ending
    }

    public enum CanvasSelectionStatus
    {
        InEdit,
        Selected,
        None
    }

    public enum CanvasEditStatus
    {
        Editable,
        ReadOnly,
        Calculation
    }

    public enum ClipboardStatus
    {
        Empty,
        HasData
    }

    public enum CtrlInSelection
    {
        None,
        Text,
        Variable,
        Constant,
        MathExpression
    }


    public delegate void OnPageStatusChanged(CanvasControl sender, CanvasStatus status);

    public delegate void HistoryChanged(CommonControl sender);

    /// <summary>
    /// A handler receives the paint arguments and pen together with two end points given as integer
    /// coordinates.
    /// </summary>
    public delegate void NeedToDrawCustomLine(PaintEventArgs e, Pen pen, int x1, int y1, int x2, int y2);

    public delegate void EvalAction(string action);

    public delegate void CommonAction(CommonControl sender);

    public delegate void CalculateAction(CalculateType e, CommonControl sender);

    public delegate void CollapseStatusChanged(CommonControl sender, bool collapsed);

    public delegate void RePaintMe(CommonControl sender, Rectangle e);

    public delegate void SetControlEvaluationState(CommonControl sender, bool state);

    public delegate void ShowCalculationError(string text, Point Location, bool IsNew);

    public delegate void ShowCalculationErrorEval(Exception e, CommonControl sender, EquImage[] ei, ParamWizard param, CalculateType value);

    /// <summary>
    /// Unlike ShowCalculationErrorEval, this passes a single EquImage and an integer position with
    /// the exception.
    /// </summary>
    public delegate void ErrorProvider(Exception e, int position, EquImage value, CommonControl sender);

    public delegate void ShowCalculationResultEval(CommonControl sender, EquImage[] ei, EquImage[] tstr2, CalculateType value);
}

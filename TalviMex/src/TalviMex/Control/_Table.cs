/*
 * Holds the state records that controls pass around: undo/redo snapshots for text, math and area
 * controls, per-term drawing layout records, and the delegate signatures for control, page and
 * calculation events. The snapshot constructors copy the caller's selection and watch arrays
 * element by element, so later changes to those arrays do not alter a stored snapshot.
 */
using System;
using TalviMex.Manager;

namespace TalviMex.Control
{
public class UnReDO_TextMemory: UnReDO_Common
{
	public string value;
	public int watch;
	/// <summary>
	/// Serves only as the loop counter in the constructor.
	/// </summary>
	private int inc;
	public int[] sel = new int[2];

	/// <summary>
	/// Copies index 1, then index 0, of sel into this object's own two-element array, so sel must
	/// have at least two elements.
	/// </summary>
	public UnReDO_TextMemory(string text, int[] sel, int watch)
	{
		this.value = text;
		for (inc = 1; inc >= 0; inc--) this.sel[inc] = sel[inc];
		this.watch = watch;
	}
}

/// <summary>
/// Pairs a size with a center and a priority value, each freely settable through its property.
/// </summary>
public class DrawInfo
{
	private System.Drawing.Size size = new System.Drawing.Size();
	public System.Drawing.Size Size { get { return size; } set { size = value; } }

	private int center = 0;
	public int Center { get { return center; } set { center = value; } }

	private int priority = 0;
	public int Priority { get { return priority; } set { priority = value; } }

	public DrawInfo(System.Drawing.Size size, int center, int priority)
	{
		this.size = size;
		this.center = center;
		this.priority = priority;
	}
}

public class DrawMemory
{
	public string Text;
	public TermType Type;
	public System.Drawing.Point Location;
	public System.Drawing.Size Size;
	public int Center;
	public int[] pm;
	public System.Drawing.Point AltLoc;
	public bool Duplicate;
    public bool IsUnit;

	/// <summary>
	/// When MathControl.IsUnitName accepts text, the first character is dropped. If nothing is
	/// left, as with a one-character unit name, Text becomes "#" so it is never empty.
	/// </summary>
	public DrawMemory(string text, TermType type, System.Drawing.Point location, System.Drawing.Size size, int[] pm, int center)
	{
        this.IsUnit = MathControl.IsUnitName(text);

        this.Text = this.IsUnit ? text.Substring(1) : text;
		if (this.Text.Length == 0)
			this.Text = "#";

		this.Type = type;
		this.Location = location;
		this.Size = size;
        this.pm = pm;
		this.Center = center;
		// Every new record starts with Duplicate false and AltLoc set to Point.Empty.
		this.Duplicate = false;
		this.AltLoc = System.Drawing.Point.Empty;
	}
}

public class UnReDO_MathMemory: UnReDO_Common
{
    public TalviMex.Manager.Term[] value;
	public bool evaluate;
	public OptimizationType optimize;
    private int inc;
    public int[] sel = new int[2];
    public int[] watch = new int[2];

    /// <summary>
    /// Builds a new array of the same length, with each element made by the Term constructor from
    /// the matching image entry. Both sel and watch must have at least two elements, because only
    /// indices 0 and 1 are copied.
    /// </summary>
    public UnReDO_MathMemory(TalviMex.Manager.Term[] image, int[] sel, int[] watch, bool evaluate, OptimizationType optimize)
	{
        this.value = new TalviMex.Manager.Term[image.Length];
        for (inc = image.Length - 1; inc >= 0; inc--) this.value[inc] = new TalviMex.Manager.Term(image[inc]);
        for (inc = 1; inc >= 0; inc--) this.sel[inc] = sel[inc];
        for (inc = 1; inc >= 0; inc--) this.watch[inc] = watch[inc];
		this.evaluate = evaluate;
		this.optimize = optimize;
	}
}

public class UnReDO_AreaMemory : UnReDO_Common
{
    public bool collapsed;
    public bool evaluate;

    public UnReDO_AreaMemory(bool collapsed, bool evaluate)
    {
        this.collapsed = collapsed;
        this.evaluate = evaluate;
    }
}

/// <summary>
/// Delegate signatures for events raised by controls and pages; most of them pass the sending
/// control.
/// </summary>
public delegate void SetControlEvaluationState(CommonControl sender, bool state);
public delegate void CollapseStatusChanged(CommonControl sender, bool collapsed);
public delegate void CommonAction(CommonControl sender);
public delegate void EvalAction(string action);
public delegate void OnPageControlMajorChange(CommonControl sender, UnReDoType type, string value);
public delegate void OnControlFocusChanged(CommonControl sender);
public delegate void NeedToDrawCustomLine(System.Windows.Forms.PaintEventArgs e, System.Drawing.Pen pen, int x1, int y1, int x2, int y2);
public delegate void HistoryChanged(CommonControl sender);
public delegate void CalculateAction(CalculateType e, CommonControl sender);
public delegate void OnPageStatusChanged(CanvasControl sender, CanvasStatus status);
public delegate void ErrorProvider(System.Exception e, int position, Term value, CommonControl sender);
public delegate void ShowCalculationError(string text, System.Drawing.Point Location, bool IsNew);
public delegate void ShowCalculationResultEval(CommonControl sender, Term[] ei,  Term[] tstr2, CalculateType value);
public delegate void ShowCalculationErrorEval(Exception e, CommonControl sender, Term[] ei, Definition[] param, CalculateType value);
public delegate void OnSmoothLocationChanged();
public delegate void OnShowAvailableTermsList(CommonControl sender);
}

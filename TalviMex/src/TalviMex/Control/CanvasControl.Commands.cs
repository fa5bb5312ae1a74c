/*
 * Canvas commands act either on the multi-selection in selected_controls or on the single control
 * at index current in controls, where current == -1 means there is none. Commands that change
 * controls are wrapped between StartCacheHistory and ContinueHistory(UnReDoType.Control), so each
 * call is recorded as one undo step; evaluation and optimization changes also call ReCalc from the
 * first affected index. Other helpers put the input into the control under a point by faking mouse
 * clicks, scroll so a control stays in view, and swap Latin and Greek letters. CreateControl and
 * MoveControl add or reposition controls and then find the same current control again by
 * reference, because its index can change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.Win32;

using TalviMex.Manager;
using TalviMex.Math;
using TalviMex.Math.Numeric;

namespace TalviMex.Control {
    public sealed partial class CanvasControl : global::System.Windows.Forms.Control
    {
        /// <summary>
        /// Flips Border on every selected control when there is no current control, otherwise on
        /// the current one only, which leaves the selection unchanged. With neither, nothing
        /// changes but the history bracket still runs.
        /// </summary>
        public void SetBorder()
        {
            this.StartCacheHistory();
            if (this.current == -1)
            {
                for (int i = this.selected_controls.Count - 1; i >= 0; i--)
                {
                    // Each value is inverted, not set, so a selection with mixed borders stays
                    // mixed.
                    this.selected_controls[i].Border = !this.selected_controls[i].Border;
                    this.selected_controls[i].RePainter();
                }
            }
            else
            {
                this.controls[this.current].Border = !this.controls[this.current].Border;
                this.controls[this.current].RePainter();
            }
            this.ContinueHistory(UnReDoType.Control);
        }

        /// <summary>
        /// Applies a language to every selected TextControl and repaints it; non-text selected
        /// controls are skipped. No undo history is recorded here.
        /// </summary>
        public void SetLang(string lang)
        {
            for (int i = this.selected_controls.Count - 1; i >= 0; i--)
            {
                if (this.selected_controls[i] is TextControl)
                {
                    ((TextControl)this.selected_controls[i]).ShowText(lang);
                    this.selected_controls[i].PrePainter();
                    this.selected_controls[i].RePainter();
                }
            }
            // Falls back to the current control only when nothing is selected, and checks that
            // current is a valid index before using it.
            if (this.selected_controls.Count == 0 && this.current != -1 && this.current < this.controls.Count && this.controls[this.current] is TextControl)
            {
                ((TextControl)this.controls[this.current]).ShowText(lang);
            }
        }

        /// <summary>
        /// Reaches every TextControl on the canvas, whether it is selected or not.
        /// </summary>
        public void SetCurrentTextLang()
        {
            for (int i = this.controls.Count - 1; i >= 0; i--)
            {
                if (this.controls[i] is TextControl)
                {
                    ((TextControl)this.controls[i]).SetCurrentText();
                }
            }
        }

        /// <summary>
        /// Reports the state of only one control. The selection is scanned from its last entry to
        /// its first, and the first evaluable control found decides the result; MathControl,
        /// PlotControl and AreaControl with top set count as evaluable. For example, with a
        /// selection of [Math(Evaluate=true), Plot(Evaluate=false)] the scan starts at index 1 and
        /// returns Disabled. The current control is checked only when the selection is empty, and
        /// NotSupported comes back when no evaluable control is found.
        /// </summary>
        public CtrlsEvalutionState GetEvalutionState()
        {
            if (this.selected_controls.Count > 0)
            {
                for (int i = this.selected_controls.Count - 1; i >= 0; i--)
                {
                    if (this.selected_controls[i] is MathControl)
                    {
                        return (!((MathControl)this.selected_controls[i]).Evaluate) ? CtrlsEvalutionState.Disabled : CtrlsEvalutionState.Evaluate;
                    }
                    if (this.selected_controls[i] is PlotControl)
                    {
                        return (!((PlotControl)this.selected_controls[i]).Evaluate) ? CtrlsEvalutionState.Disabled : CtrlsEvalutionState.Evaluate;
                    }
                    if (this.selected_controls[i] is AreaControl && ((AreaControl)this.selected_controls[i]).top)
                    {
                        return ((AreaControl)this.selected_controls[i]).Evaluate ? CtrlsEvalutionState.Evaluate : CtrlsEvalutionState.Disabled;
                    }
                }
            }
            else if (this.current != -1)
            {
                if (this.controls[this.current] is MathControl)
                {
                    return (!((MathControl)this.controls[this.current]).Evaluate) ? CtrlsEvalutionState.Disabled : CtrlsEvalutionState.Evaluate;
                }
                if (this.controls[this.current] is PlotControl)
                {
                    return (!((PlotControl)this.controls[this.current]).Evaluate) ? CtrlsEvalutionState.Disabled : CtrlsEvalutionState.Evaluate;
                }
                if (this.controls[this.current] is AreaControl && ((AreaControl)this.controls[this.current]).top)
                {
                    return ((AreaControl)this.controls[this.current]).Evaluate ? CtrlsEvalutionState.Evaluate : CtrlsEvalutionState.Disabled;
                }
            }
            return CtrlsEvalutionState.NotSupported;
        }

        /// <summary>
        /// Only MathControl counts here. Its OptimizationType is cast to CtrlsOptimizationState, so
        /// the two enums are matched by underlying numeric value, not by name.
        /// </summary>
        public CtrlsOptimizationState GetOptimizationState()
        {
            if (this.selected_controls.Count > 0)
            {
                for (int i = this.selected_controls.Count - 1; i >= 0; i--)
                {
                    if (this.selected_controls[i] is MathControl)
                    {
                        return (CtrlsOptimizationState)((MathControl)this.selected_controls[i]).Optimize;
                    }
                }
            }
            else if (this.current != -1 && this.controls[this.current] is MathControl)
            {
                return (CtrlsOptimizationState)((MathControl)this.controls[this.current]).Optimize;
            }
            return CtrlsOptimizationState.NotSupported;
        }

        /// <summary>
        /// Unlike GetEvalutionState, this writes to every evaluable selected control, not just one.
        /// When the selection is empty, only the current control is affected.
        /// </summary>
        public void SetEvalution(bool evalute)
        {
            this.StartCacheHistory();
            // Records whether any control actually changed, so that ReCalc runs only when needed.
            bool flag = false;
            if (this.selected_controls.Count > 0)
            {
                for (int i = this.selected_controls.Count - 1; i >= 0; i--)
                {
                    if (this.selected_controls[i] is MathControl)
                    {
                        MathControl mathControl = (MathControl)this.selected_controls[i];
                        // Controls that already hold the requested value are neither repainted nor
                        // counted as changed.
                        if (mathControl.Evaluate != evalute)
                        {
                            mathControl.Evaluate = evalute;
                            mathControl.RePainter();
                            flag = true;
                        }
                    }
                    else if (this.selected_controls[i] is PlotControl)
                    {
                        PlotControl plotControl = (PlotControl)this.selected_controls[i];
                        if (plotControl.Evaluate != evalute)
                        {
                            plotControl.Evaluate = evalute;
                            plotControl.RePainter();
                            flag = true;
                        }
                    }
                    else if (this.selected_controls[i] is AreaControl && ((AreaControl)this.selected_controls[i]).top)
                    {
                        AreaControl areaControl = (AreaControl)this.selected_controls[i];
                        if (areaControl.Evaluate != evalute)
                        {
                            areaControl.Evaluate = evalute;
                            areaControl.RePainter();
                            flag = true;
                        }
                    }
                }
            }
            else if (this.current != -1)
            {
                if (this.controls[this.current] is MathControl)
                {
                    MathControl mathControl2 = (MathControl)this.controls[this.current];
                    if (mathControl2.Evaluate != evalute)
                    {
                        mathControl2.Evaluate = evalute;
                        mathControl2.RePainter();
                        flag = true;
                    }
                }
                else if (this.controls[this.current] is PlotControl)
                {
                    PlotControl plotControl2 = (PlotControl)this.controls[this.current];
                    if (plotControl2.Evaluate != evalute)
                    {
                        plotControl2.Evaluate = evalute;
                        plotControl2.RePainter();
                        flag = true;
                    }
                }
                else if (this.controls[this.current] is AreaControl && ((AreaControl)this.controls[this.current]).top)
                {
                    AreaControl areaControl2 = (AreaControl)this.controls[this.current];
                    if (areaControl2.Evaluate != evalute)
                    {
                        areaControl2.Evaluate = evalute;
                        areaControl2.RePainter();
                        flag = true;
                    }
                }
            }
            if (flag)
            {
                // Recalculation starts from the index in controls of the first selected control,
                // or from current when nothing is selected.
                this.ReCalc((this.selected_controls.Count > 0) ? this.controls.IndexOf(this.selected_controls[0]) : this.current);
            }
            this.ContinueHistory(UnReDoType.Control);
        }

        /// <summary>
        /// Works like SetEvalution but touches only MathControl, and it calls no RePainter after a
        /// change.
        /// </summary>
        public void SetOptimization(OptimizationType optimize)
        {
            this.StartCacheHistory();
            bool flag = false;
            if (this.selected_controls.Count > 0)
            {
                for (int i = this.selected_controls.Count - 1; i >= 0; i--)
                {
                    if (this.selected_controls[i] is MathControl)
                    {
                        MathControl mathControl = (MathControl)this.selected_controls[i];
                        if (mathControl.Optimize != optimize)
                        {
                            mathControl.Optimize = optimize;
                            flag = true;
                        }
                    }
                }
            }
            else if (this.current != -1 && this.controls[this.current] is MathControl)
            {
                MathControl mathControl2 = (MathControl)this.controls[this.current];
                if (mathControl2.Optimize != optimize)
                {
                    mathControl2.Optimize = optimize;
                    flag = true;
                }
            }
            if (flag)
            {
                this.ReCalc((this.selected_controls.Count > 0) ? this.controls.IndexOf(this.selected_controls[0]) : this.current);
            }
            this.ContinueHistory(UnReDoType.Control);
        }

        /// <summary>
        /// Snaps the shift to the grid through GlobalParams.Grider, then moves controls from the
        /// end of the list backwards.
        /// </summary>
        private void ShiftY(int Vertical, int TopStart)
        {
            this.StartCacheHistory();
            Vertical = GlobalParams.Grider(Vertical);
            for (int i = this.controls.Count - 1; i >= 0; i--)
            {
                Point location = this.controls[i].Location;
                // The scan stops at the first control above TopStart, so only the trailing run of
                // controls with Y >= TopStart moves. This relies on the list order putting lower
                // controls later.
                if (location.Y < TopStart)
                {
                    break;
                }
                this.controls[i].Location = new Point(this.controls[i].Location.X, this.controls[i].Location.Y + Vertical);
            }
            this.ContinueHistory(UnReDoType.Control);
        }

        /// <summary>
        /// Finds the first control, in list order, whose inset box contains the point, and places
        /// the input there by simulating a click. The box is shrunk by half a grid on the right,
        /// top and bottom, but not on the left. With gridSize 10, a control at (100,200) whose
        /// Right is 300 and Bottom is 260 matches X from 100 to 295 and Y from 205 to 255. Returns
        /// the control's index, or -1 when no match keeps a current control.
        /// </summary>
        private int SetInputInControl(Point point, bool start)
        {
            int num = 0;
            int num2 = this.gridSize / 2;
            while (num < this.controls.Count)
            {
                Point location = this.controls[num].Location;
                if (location.X <= point.X && this.controls[num].Right - num2 >= point.X)
                {
                    location = this.controls[num].Location;
                    if (location.Y + num2 <= point.Y && this.controls[num].Bottom - num2 >= point.Y)
                    {
                        this.current = num;
                        Point location2 = this.controls[this.current].Location;
                        // Converts the control's start corner to client coordinates by subtracting
                        // the scroll offsets, then moves half a grid plus one pixel inside.
                        int num3 = location2.X - this.Xbar.Value + num2 + 1;
                        int num4 = this.controls[this.current].Location.Y - this.Ybar.Value + num2 + 1;
                        int x;
                        int y;
                        if (!start)
                        {
                            // When start is false, the click goes to the end corner instead, half
                            // a grid plus one pixel inside the bottom-right.
                            x = this.controls[this.current].Right - this.Xbar.Value - num2 - 1;
                            y = this.controls[this.current].Bottom - this.Ybar.Value - num2 - 1;
                        }
                        else
                        {
                            x = num3;
                            y = num4;
                        }
                        // A down/up pair goes through the normal mouse handling, which may set
                        // current or clear it back to -1.
                        this.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
                        this.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
                        // If the click left no current control, the search moves on to later
                        // controls.
                        if (this.current != -1)
                        {
                            if (num3 < 0 || num3 + this.controls[this.current].Size.Width > this.CanvasSize.Width)
                            {
                                // Shifts the scroll by num3. Afterwards the control's left edge
                                // sits num2 + 1 pixels left of the view, which puts the start
                                // click point at client x 0; a negative num3 scrolls back.
                                this.Xbar.Value += num3;
                            }
                            if (num4 < 0 || num4 + this.controls[this.current].Size.Height > this.CanvasSize.Height)
                            {
                                this.Ybar.Value += num4;
                            }
                            return num;
                        }
                    }
                }
                num++;
            }
            return -1;
        }

        /// <summary>
        /// Scrolls only forward (right or down), and only when the control's far edge plus one grid
        /// cell would reach the canvas edge. A control above or left of the view is left alone.
        /// </summary>
        private void ScrollControlToScreenBoundsSmooth(CommonControl value)
        {
            int num = value.Location.X - this.Xbar.Value + this.gridSize;
            int num2 = value.Location.Y - this.Ybar.Value + this.gridSize;
            if (num + value.Size.Width >= this.CanvasSize.Width)
            {
                // A control at least as wide as the view is aligned so that its left edge sits at
                // the view's left edge.
                if (value.Size.Width >= this.CanvasSize.Width)
                {
                    this.Xbar.Value = value.Location.X;
                }
                else
                {
                    // Otherwise the scroll moves by the overflow. For example, with Location.X
                    // 900, Xbar 300, gridSize 10, width 200 and canvas width 700, num is 610 and
                    // the overflow is 110. Xbar becomes 410, so num becomes 500 and the right edge
                    // lands at 700.
                    this.Xbar.Value += num + value.Size.Width - this.CanvasSize.Width;
                }
            }
            if (num2 + value.Size.Height >= this.CanvasSize.Height)
            {
                if (value.Size.Height >= this.CanvasSize.Height)
                {
                    this.Ybar.Value = value.Location.Y;
                    return;
                }
                this.Ybar.Value += num2 + value.Size.Height - this.CanvasSize.Height;
            }
        }

        /// <summary>
        /// Undoes inside the current control. When that control's UnDo returns null, UnReInit is
        /// called on it; with no current control, nothing happens.
        /// </summary>
        private void SmartInputUnDo()
        {
            if (this.current != -1 && this.controls[this.current].UnDo() == null)
            {
                this.controls[this.current].UnReInit();
            }
        }

        /// <summary>
        /// Swaps a letter between Latin and its Greek counterpart in both directions and keeps its
        /// case. Letters outside the table come back lowercased.
        /// </summary>
        private string ToGreek(char value)
        {
            // Case is captured before lowercasing, so the result can be restored to upper case at
            // the end.
            bool flag = char.IsLower(value);
            // Uppercase J and ϑ are paired with each other before lowercasing, so 'J' maps to ϑ
            // while 'j' maps to ϕ.
            if (value == 'J')
            {
                return "ϑ";
            }
            if (value == 'ϑ')
            {
                return "J";
            }
            // Lowercasing lets a single table serve both cases; an uppercase Greek letter such as
            // Σ becomes σ here and then returns "S".
            value = value.ToString().ToLower()[0];
            char c;
            switch (value)
            {
                case 'a':
                    c = 'α';
                    break;
                case 'α':
                    c = 'a';
                    break;
                case 'b':
                    c = 'β';
                    break; 
                case 'β':
                    c = 'b';
                    break;
                case 'c':
                    c = 'χ';
                    break; 
                case 'χ':
                    c = 'c';
                    break;
                case 'd':
                    c = 'δ';
                    break; 
                case 'δ':
                    c = 'd';
                    break;
                case 'e':
                    c = 'ε';
                    break; 
                case 'ε':
                    c = 'e';
                    break;
                case 'f':
                    c = 'φ';
                    break; 
                case 'φ':
                    c = 'f';
                    break;
                case 'g':
                    c = 'γ';
                    break;
                case 'γ':
                    c = 'g';
                    break;
                case 'h':
                    c = 'η';
                    break; 
                case 'η':
                    c = 'h';
                    break;
                case 'i':
                    c = 'ι';
                    break; 
                case 'ι':
                    c = 'i';
                    break;
                case 'j':
                    c = 'ϕ';
                    break; 
                case 'ϕ':
                    c = 'j';
                    break;
                case 'k':
                    c = 'κ';
                    break; 
                case 'κ':
                    c = 'k';
                    break;
                case 'l':
                    c = 'λ';
                    break; 
                case 'λ':
                    c = 'l';
                    break;
                case 'm':
                    c = 'μ';
                    break; 
                case 'μ':
                    c = 'm';
                    break;
                case 'n':
                    c = 'ν';
                    break; 
                case 'ν':
                    c = 'n';
                    break;
                case 'o':
                    c = 'ο';
                    break; 
                case 'ο':
                    c = 'o';
                    break;
                case 'p':
                    c = 'π';
                    break; 
                case 'π':
                    c = 'p';
                    break;
                case 'q':
                    c = 'θ';
                    break; 
                case 'θ':
                    c = 'q';
                    break;
                case 'r':
                    c = 'ρ';
                    break; 
                case 'ρ':
                    c = 'r';
                    break;
                case 's':
                    c = 'σ';
                    break; 
                case 'σ':
                    c = 's';
                    break;
                case 't':
                    c = 'τ';
                    break; 
                case 'τ':
                    c = 't';
                    break;
                case 'u':
                    c = 'υ';
                    break; 
                case 'υ':
                    c = 'u';
                    break;
                case 'v':
                    c = 'ϖ';
                    break; 
                case 'ϖ':
                    c = 'v';
                    break;
                case 'w':
                    c = 'ω';
                    break; 
                case 'ω':
                    c = 'w';
                    break;
                case 'x':
                    c = 'ξ';
                    break;
                case 'ξ':
                    c = 'x';
                    break;
                case 'y':
                    c = 'ψ';
                    break; 
                case 'ψ':
                    c = 'y';
                    break;
                case 'z':
                    c = 'ζ';
                    break;
                case 'ζ':
                    c = 'z';
                    break;
                default:
                    // The value is already lowercased at this point, so an unmapped uppercase
                    // letter is returned in lower case.
                    return value.ToString();
                }
            // For example, 'B' is lowercased to 'b', mapped to 'β', and because the flag is false
            // it is returned as "Β". Non-letters never reach this line because the default case
            // has already returned.
            if (!flag)
            {
                return c.ToString().ToUpper();
            }
            return c.ToString();
        }

        /// <summary>
        /// Adds v at location without changing which control is current. ElementCreater may move
        /// other controls, so the previous current control is found again by reference afterwards.
        /// </summary>
        public void CreateControl(CommonControl v, Point location, string uid)
        {
            CommonControl commonControl = null;
            if (this.current != -1)
            {
                commonControl = this.controls[this.current];
            }
            this.ElementCreater(v, new Point(location.X, location.Y), true, true, false, true);
            // The uid is assigned after creation, so ElementCreater runs before v carries it.
            v.uid = uid;
            if (commonControl != null)
            {
                this.current = this.controls.IndexOf(commonControl);
            }
        }

        /// <summary>
        /// Moves v and then re-sorts controls, which can change indices, so current is found again
        /// by reference. Nothing is recorded in the undo history and nothing is repainted here.
        /// </summary>
        public void MoveControl(CommonControl v, Point location)
        {
            CommonControl commonControl = null;
            if (this.current != -1)
            {
                commonControl = this.controls[this.current];
            }
            v.Location = location;
            this.controls.Sort();
            if (commonControl != null)
            {
                this.current = this.controls.IndexOf(commonControl);
            }
        }

        /// <summary>
        /// Parses and inserts the text. The finally block makes PageStatusManager(false) run even
        /// when parsing throws; the exception still propagates to the caller.
        /// </summary>
        public void Insert(string value)
        {
            try
            {
                this.ParseInsertString(value);
            }
            finally
            {
                this.PageStatusManager(false);
            }
        }
    }
}

/*
 * Routes editor commands for the worksheet control, a surface of positioned regions with a grid
 * cursor, to the action each one triggers. ExecuteCommand compares the command text against fixed
 * constants, some by prefix. Depending on the command it replays mouse clicks, moves the scroll
 * bars, edits the selected regions, moves the cursor when no region is current, or forwards the
 * command to the current region's OnCommandSend. The branches share state kept on the control:
 * currentRegionIndex (-1 when no region is current), currentRegionsRC, selectedRegions,
 * MousePlace, the two scroll bars and gridStep. Layout edits are bracketed by OnChange() and a
 * closing OnChange(...) call, and any path that falls through to the end repaints from the current
 * region, if one exists.
 */
namespace TalviMex.Control
{
    using TalviMex.Drawing.Interface;
    using TalviMex.Graphics;
    using TalviMex.Manager;
    using TalviMex.Math;
    using TalviMex.Math.Numeric;
    using TalviMex.Resources;
    using TalviMex.Resources.String;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    /// <summary>
    /// Represents a Worksheet control.
    /// </summary>
    public sealed partial class Worksheet : System.Windows.Forms.Control
    {
        /// <summary>
        /// Handles one command string. The order of the checks sets precedence, since the first
        /// matching branch usually returns. Navigation, scrolling, link, close/new, formatting and
        /// cancel commands come before the page-state gate, so they work in any page state.
        /// Everything after the gate needs OpenedForEditing unless the command is in the gate's
        /// short list. After the gate, handling splits on whether regions are selected, no region
        /// is current, or a region is current, checked in that order.
        /// </summary>
        private void ExecuteCommand(string command)
        {
            // Prefix form with two '|'-separated fields after it. Fields 1 and 2 are parsed as
            // client coordinates, and a left press and release are replayed there, so the click
            // goes through the normal mouse handlers. A non-numeric field makes Convert.ToInt32
            // throw, and fewer than three fields throws IndexOutOfRangeException; neither is
            // caught here.
            if (command.StartsWith(s.fq(815956824)))
            {
                string[] str = command.Split(new char[] { '|' });
                int x = Convert.ToInt32(str[1]);
                int y = Convert.ToInt32(str[2]);
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
                return;
            }
            // Prefix form carrying expression text after the first '|'. The text is converted to
            // terms and a new MathRegion is added at the cursor. The region is then filled and its
            // caret set, and OnCommandSend is called with an empty string.
            if (command.StartsWith(s.fq(815956845)))
            {
                // regionAdded records whether AddPluginRegion completed, so the catch only removes
                // a region this branch created.
                bool regionAdded = false;
                try
                {
                    string text = command.Split(new char[] { '|' })[1];
                    TalviMex.Manager.Term[] terms = Converter.ToTerms(text);
                    MathRegion region = new MathRegion();
                    this.AddPluginRegion(region, new Point(MousePlace.X, MousePlace.Y), false, true);
                    regionAdded = true;
                    region.Terms = terms;
                    // The caret goes to the last term. Inside a string term it sits on the last
                    // character, otherwise at 0. Example: three terms whose last is the string
                    // "abc" give indexes [2, 2]. An empty term array makes terms[-1] throw, and
                    // the catch then removes the new region.
                    region.CurrentTermIndexes[0] = terms.Length - 1;
                    region.CurrentTermIndexes[1] = (terms[terms.Length - 1].Type == TermType.String) ? (terms[terms.Length - 1].Text.Length - 1) : 0;
                    region.OnCommandSend(string.Empty);
                }
                catch
                {
                    // Any failure is swallowed. The code treats the region at currentRegionIndex
                    // as the one just added and removes it from currentRegionsRC.
                    if (regionAdded && (this.currentRegionIndex != -1))
                    {
                        this.currentRegionsRC.RemoveAt(this.currentRegionIndex);
                    }
                }
                return;
            }
            // Forward tab. Either of the first two commands reaches it; the third does so only
            // when the page is read-only or a region is current.
            if ((command == s.fq(815957609)) || (command == s.fq(815956863)) || (((this.pageState == WorksheetEditStatus.ReadOnly) || (this.currentRegionIndex != -1)) && (command == s.fq(815958500))))
            {
                if (this.currentRegionsRC.Count > 0)
                {
                    // The search starts just after the current region (index 0 when none is
                    // current, since currentRegionIndex is -1) and takes the first TabStop region.
                    // If none is found, it wraps to index 0 whether or not that region is a tab
                    // stop.
                    int targetIndex = 0;
                    for (int i = this.currentRegionIndex + 1; i < this.currentRegionsRC.Count; i++)
                    {
                        if (this.currentRegionsRC[i].TabStop)
                        {
                            targetIndex = i;
                            break;
                        }
                    }
                    Point point = this.currentRegionsRC[targetIndex].Location;
                    // Converts the region's sheet location to client coordinates and moves half a
                    // grid step plus one pixel inward, so the replayed click lands inside the
                    // region. Example: location X 200, horizontal scroll 50 and gridStep 10 give
                    // 200 - 50 + 5 + 1 = 156.
                    int x = ((point.X - this.horizontalScrollBar.Value) + (this.gridStep / 2)) + 1;
                    int y = ((point.Y - this.verticalScrollBar.Value) + (this.gridStep / 2)) + 1;
                    // Index 0 is exempt from the regionOffset correction here, while the backward
                    // search below always applies it.
                    if (targetIndex != 0)
                    {
                        y -= this.regionOffset;
                    }
                    // The replayed click selects the target through the mouse handlers. If that
                    // did not make a region current, no scrolling is attempted.
                    this.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
                    this.OnMouseUp(new MouseEventArgs(MouseButtons.Middle, 1, x, y, 0));
                    if (this.currentRegionIndex == -1)
                    {
                        return;
                    }
                    // If the target's left edge is off-screen or its right edge passes the visible
                    // width, the bar moves by x, the target's offset from the view's left edge.
                    // This brings its left edge back near the view edge. The vertical check below
                    // does the same with y and the height.
                    if ((x < 0) || ((x + this.CurrentRegion.Size.Width) > this.GetRealWorksheetSize().Width))
                    {
                        this.horizontalScrollBar.Value += x;
                    }
                    if ((y < 0) || ((y + this.CurrentRegion.Size.Height) > this.GetRealWorksheetSize().Height))
                    {
                        this.verticalScrollBar.Value += y;
                    }
                }
                return;
            }
            // Backward tab, mirroring the forward branch above.
            if ((command == s.fq(815956821)) || (command == s.fq(815956863)) || (((this.pageState == WorksheetEditStatus.ReadOnly) || (this.currentRegionIndex != -1)) && (command == s.fq(815958325))))
            {
                if (this.currentRegionsRC.Count > 0)
                {
                    // The search runs downward from just before the current region and falls back
                    // to the last region. With no current region the loop starts at -2 and never
                    // runs, so the last region is the target.
                    int targetIndex = this.currentRegionsRC.Count - 1;
                    for (int j = this.currentRegionIndex - 1; j >= 0; j--)
                    {
                        if (this.currentRegionsRC[j].TabStop)
                        {
                            targetIndex = j;
                            break;
                        }
                    }
                    Point point = this.currentRegionsRC[targetIndex].Location;
                    int x = ((point.X - this.horizontalScrollBar.Value) + (this.gridStep / 2)) + 1;
                    int y = ((point.Y - this.verticalScrollBar.Value) + (this.gridStep / 2)) + 1;
                    // regionOffset is subtracted for every target here, index 0 included.
                    y -= this.regionOffset;
                    this.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
                    this.OnMouseUp(new MouseEventArgs(MouseButtons.Middle, 1, x, y, 0));
                    if (this.currentRegionIndex == -1)
                    {
                        return;
                    }
                    if ((x < 0) || ((x + this.CurrentRegion.Size.Width) > this.GetRealWorksheetSize().Width))
                    {
                        this.horizontalScrollBar.Value += x;
                    }
                    if ((y < 0) || ((y + this.CurrentRegion.Size.Height) > this.GetRealWorksheetSize().Height))
                    {
                        this.verticalScrollBar.Value += y;
                    }
                }
                return;
            }
            if (command == s.fq(815957636))
            {
                // Scrolls up one page. If a full LargeChange fits above the current position, the
                // value drops by LargeChange passed through GlobalParams.Grider; otherwise it
                // clamps to 0. Example: Value 30 with LargeChange 100 gives 0.
                if ((this.verticalScrollBar.Value - this.verticalScrollBar.LargeChange) >= 0)
                {
                    this.verticalScrollBar.Value -= GlobalParams.Grider(this.verticalScrollBar.LargeChange);
                }
                else
                {
                    this.verticalScrollBar.Value = 0;
                }
                return;
            }
            if (command == s.fq(815957641))
            {
                // Scrolls down one page, capped at Maximum - LargeChange. Example: Maximum 1000,
                // LargeChange 200 and Value 700 give 900 > 800, so Value becomes Grider(800).
                if ((this.verticalScrollBar.Value + this.verticalScrollBar.LargeChange) <= (this.verticalScrollBar.Maximum - this.verticalScrollBar.LargeChange))
                {
                    this.verticalScrollBar.Value += GlobalParams.Grider(this.verticalScrollBar.LargeChange);
                }
                else
                {
                    this.verticalScrollBar.Value = GlobalParams.Grider(this.verticalScrollBar.Maximum - this.verticalScrollBar.LargeChange);
                }
                return;
            }
            if (command == s.fq(815958507))
            {
                // With no current region this scrolls to the top; when a region is current, the
                // same command is left to its OnCommandSend.
                if (this.currentRegionIndex == -1)
                {
                    this.verticalScrollBar.Value = 0;
                }
                else
                {
                    this.CurrentRegion.OnCommandSend(command);
                }
                return;
            }
            if (command == s.fq(815958526))
            {
                // The same split for the end: the sheet scrolls to Maximum - LargeChange, or the
                // current region receives the command.
                if (this.currentRegionIndex == -1)
                {
                    this.verticalScrollBar.Value = this.verticalScrollBar.Maximum - this.verticalScrollBar.LargeChange;
                }
                else
                {
                    this.CurrentRegion.OnCommandSend(command);
                }
                return;
            }
            // In a read-only page these two commands follow the current region's link when it has
            // one. There is no return here, so control continues to the checks after the else
            // block.
            if ((this.pageState == WorksheetEditStatus.ReadOnly) && ((command == s.fq(815960013)) || (command == s.fq(815960005))))
            {
                if ((this.currentRegionIndex != -1) && !string.IsNullOrEmpty(this.CurrentRegion.link))
                {
                    this.CurrentRegion.LinkClick();
                }
            }
            else
            {
                // Read-only only: these two commands reopen __lastLink when it differs from
                // string.Empty.
                if (((this.pageState == WorksheetEditStatus.ReadOnly) && ((command == s.fq(815958433)) || (command == s.fq(815958425)))) && (this.__lastLink != string.Empty))
                {
                    this.StartLink(this.__lastLink);
                    return;
                }
                if (command == s.fq(815957523))
                {
                    this.Close();
                    return;
                }
                if (command == s.fq(815957542))
                {
                    this.New();
                    return;
                }
                // Formatting toggle. A current formattable region is toggled alone. Otherwise each
                // formattable selected region flips its own flag, so a mixed selection stays mixed
                // instead of being set to one value.
                if (command == s.fq(815957706))//命令:加粗
                {
                    if ((this.currentRegionIndex != -1) && (this.CurrentRegion is IRegionFormatable))
                    {
                        ((IRegionFormatable)this.CurrentRegion).Bold = !((IRegionFormatable)this.CurrentRegion).Bold;
                        this.CurrentRegion.PrePainter();
                        this.CurrentRegion.Invalidate();
                    }
                    else if (this.selectedRegions.Count > 0)
                    {
                        // OnChange() before and OnChange(HistoryStepType.Null) after bracket the
                        // loop over the selection. The single-region path above makes no OnChange
                        // call.
                        this.OnChange();
                        foreach (RegionBase region in this.selectedRegions)
                        {
                            if (region is IRegionFormatable)
                            {
                                ((IRegionFormatable)region).Bold = !((IRegionFormatable)region).Bold;
                                region.PrePainter();
                                region.Invalidate();
                            }
                        }
                        this.OnChange(HistoryStepType.Null);
                    }
                    return;
                }
                // Same pattern as the bold toggle, applied to Italic.
                if (command == s.fq(815957713))//命令:斜体
                {
                    if ((this.currentRegionIndex != -1) && (this.CurrentRegion is IRegionFormatable))
                    {
                        ((IRegionFormatable)this.CurrentRegion).Italic = !((IRegionFormatable)this.CurrentRegion).Italic;
                        this.CurrentRegion.PrePainter();
                        this.CurrentRegion.Invalidate();
                    }
                    else if (this.selectedRegions.Count > 0)
                    {
                        this.OnChange();
                        foreach (RegionBase region in this.selectedRegions)
                        {
                            if (region is IRegionFormatable)
                            {
                                ((IRegionFormatable)region).Italic = !((IRegionFormatable)region).Italic;
                                region.PrePainter();
                                region.Invalidate();
                            }
                        }
                        this.OnChange(HistoryStepType.Null);
                    }
                    return;
                }
                // Same pattern as the bold toggle, applied to Underline.
                if (command == s.fq(815957730))//命令:下划线
                {
                    if ((this.currentRegionIndex != -1) && (this.CurrentRegion is IRegionFormatable))
                    {
                        ((IRegionFormatable)this.CurrentRegion).Underline = !((IRegionFormatable)this.CurrentRegion).Underline;
                        this.CurrentRegion.PrePainter();
                        this.CurrentRegion.Invalidate();
                    }
                    else if (this.selectedRegions.Count > 0)
                    {
                        this.OnChange();
                        foreach (RegionBase region in this.selectedRegions)
                        {
                            if (region is IRegionFormatable)
                            {
                                ((IRegionFormatable)region).Underline = !((IRegionFormatable)region).Underline;
                                region.PrePainter();
                                region.Invalidate();
                            }
                        }
                        this.OnChange(HistoryStepType.Null);
                    }
                    return;
                }
                // Opens the link held in __startPage.
                if (command == s.fq(815956743))
                {
                    this.StartLink(this.__startPage);
                    return;
                }
            }
            // Cancel-style command with three outcomes in priority order. It aborts an in-progress
            // region move, or clears the selection, or, for a MathRegion in rename mode, inserts
            // the constant that the rename-or-comment branch below matches on.
            if (command == s.fq(815956749))
            {
                if (this.__move_region)
                {
                    this.__move_region = false;
                    this.__background_updated = false;
                    // Recomputes the transition over each selected region's saved rectangle in
                    // __undo_regions, turning Left/Top/Right/Bottom into x, y, width and height.
                    // Example: (10, 20, 110, 60) becomes (10, 20, 100, 40). __undo_regions must
                    // hold at least as many entries as selectedRegions.
                    for (int k = this.selectedRegions.Count - 1; k >= 0; k--)
                    {
                        this.CalculateTransition(this.__undo_regions[k].Left, this.__undo_regions[k].Top, this.__undo_regions[k].Right - this.__undo_regions[k].Left, this.__undo_regions[k].Bottom - this.__undo_regions[k].Top, false);
                    }
                    return;
                }
                if (this.selectedRegions.Count > 0)
                {
                    // currentRegionIndex is cleared before OnChange(ChangeType.Clear), so no
                    // region is current once the selection is dropped.
                    this.currentRegionIndex = -1;
                    this.OnChange(ChangeType.Clear);
                    return;
                }
                if (((this.currentRegionIndex != -1) && (this.CurrentRegion is MathRegion)) && ((MathRegion)this.CurrentRegion).rename)
                {
                    this.Insert(s.fq(815956757));
                }
                return;
            }
            // Page-state gate. Unless the page is OpenedForEditing, only the listed commands pass
            // and all others stop here. The list includes the copy command and the four move
            // commands that the selection and cursor branches below handle.
            if (((this.pageState != WorksheetEditStatus.OpenedForEditing) && (command != s.fq(815957555))) && (((command != s.fq(815958325)) && (command != s.fq(815958500))) && ((command != s.fq(815958330)) && (command != s.fq(815958294)))) && (((command != s.fq(815958478)) && (command != s.fq(815958301))) && ((command != s.fq(815958483)) && (command != s.fq(815958305)))))
            {
                return;
            }
            // Opens a path built from the application path, a folder constant and a file-name
            // constant, joined with the platform's directory separator.
            if (command == s.fq(815956774))
            {
                this.StartLink(GlobalParams.ApplicationPath + s.fq(815956783) + Path.DirectorySeparatorChar + s.fq(815956786));
                return;
            }
            // With no current region this command resets through OnChange(ChangeType.Reset). When
            // a region is current, it falls through to the later branches instead.
            if ((command == s.fq(815958404)) && (this.currentRegionIndex == -1))
            {
                this.OnChange(ChangeType.Reset);
            }
            else if (command == s.fq(815956928))
            {
                // Adds an area pair, allowed only when no region is current or a selection exists.
                // Both regions start 150 wide at a screen-scaled height. The top one sits at the
                // view's left scroll edge on the cursor row plus regionOffset, and the bottom one
                // six grid steps lower, passed through SheetHeight. OnChange() and
                // OnChange(HistoryStepType.Add) wrap both additions.
                if ((this.currentRegionIndex == -1) || (this.selectedRegions.Count > 0))
                {
                    this.OnChange();
                    AreaRegion topRegion = new AreaRegion();
                    topRegion.Top = true;
                    topRegion.Size = new Size(150, GlobalParams.ScreenFactorAccept(0x11));
                    this.AddPluginRegion(topRegion, new Point(this.horizontalScrollBar.Value, MousePlace.Y + this.regionOffset), true, true);
                    AreaRegion bottomRegion = new AreaRegion();
                    bottomRegion.Size = new Size(150, GlobalParams.ScreenFactorAccept(0x11));
                    this.AddPluginRegion(bottomRegion, new Point(this.horizontalScrollBar.Value, this.SheetHeight(MousePlace.Y + (6 * this.gridStep))), true, false);
                    this.OnChange(HistoryStepType.Add);
                }
                return;
            }
            else if ((command == s.fq(815956945)) || (!this.HasCurrentRegion && ((command == s.fq(815960005)) && GlobalParams.IsCtrlKeyPressed)))
            {
                // Adds a single area region; a second command also reaches here while Ctrl is held
                // and no region is current. Unlike the pair above, this addition is not wrapped in
                // OnChange calls.
                if ((this.currentRegionIndex == -1) || (this.selectedRegions.Count > 0))
                {
                    AreaRegion singleRegion = new AreaRegion();
                    singleRegion.Single = true;
                    singleRegion.Size = new Size(150, GlobalParams.ScreenFactorAccept(0x11));
                    this.AddPluginRegion(singleRegion, new Point(this.horizontalScrollBar.Value, MousePlace.Y + this.regionOffset), true, true);
                    if (this.PageModel.Active)
                    {
                        this.Invalidate();
                    }
                }
                return;
            }
            else if (command.StartsWith(s.fq(815956971)))
            {
                // Each alignment, selection move and cursor row edit below checks this static
                // RegionBase gate first. When it returns false, the branch stops before any
                // OnChange call or position change.
                if (!RegionBase.ReadyToChangeLocation())
                {
                    return;
                }
                // Gives every selected region the same Y: the grid-adjusted midpoint of the
                // smallest and largest current Y. Example: Y values 40, 100 and 70 give
                // Grider(70). With nothing selected, MaxValue + MinValue is -1, which integer
                // division turns into 0, and the move loop does nothing.
                int minY = 0x7fffffff;
                int maxY = -2147483648;
                for (int m = this.selectedRegions.Count - 1; m >= 0; m--)
                {
                    if (this.selectedRegions[m].Location.Y < minY)
                    {
                        minY = this.selectedRegions[m].Location.Y;
                    }
                    if (this.selectedRegions[m].Location.Y > maxY)
                    {
                        maxY = this.selectedRegions[m].Location.Y;
                    }
                }
                int middleY = GlobalParams.Grider((minY + maxY) / 2);
                // OnChange() is taken before ChangeRealWorksheetSize and the moves, and
                // OnChange(false, null, -1) followed by OnChange(HistoryStepType.Null) closes the
                // change.
                this.OnChange();
                this.ChangeRealWorksheetSize();
                for (int n = this.selectedRegions.Count - 1; n >= 0; n--)
                {
                    this.selectedRegions[n].Location = new Point(this.selectedRegions[n].Location.X, middleY);
                }
                this.OnChange(false, null, -1);
                this.OnChange(HistoryStepType.Null);
                return;
            }
            else if (command.StartsWith(s.fq(815956988)))
            {
                if (!RegionBase.ReadyToChangeLocation())
                {
                    return;
                }
                // Same as above on the X axis: every selected region takes the grid-adjusted
                // midpoint of the smallest and largest X.
                int minX = 0x7fffffff;
                int maxX = -2147483648;
                for (int m = this.selectedRegions.Count - 1; m >= 0; m--)
                {
                    if (this.selectedRegions[m].Location.X < minX)
                    {
                        minX = this.selectedRegions[m].Location.X;
                    }
                    if (this.selectedRegions[m].Location.X > maxX)
                    {
                        maxX = this.selectedRegions[m].Location.X;
                    }
                }
                int middleX = GlobalParams.Grider((minX + maxX) / 2);
                this.OnChange();
                this.ChangeRealWorksheetSize();
                for (int n = this.selectedRegions.Count - 1; n >= 0; n--)
                {
                    this.selectedRegions[n].Location = new Point(middleX, this.selectedRegions[n].Location.Y);
                }
                this.OnChange(false, null, -1);
                this.OnChange(HistoryStepType.Null);
                return;
            }
            else if (command.StartsWith(s.fq(815957746)))
            {
                try
                {
                    // Reworks the character before the caret. The target is the current editable
                    // region, or a RegionEvaluable's shown and focused Description; in that second
                    // case assistance is skipped.
                    if (this.CurrentRegion is IRegionWithEditableText)
                    {
                        IRegionWithEditableText currentRegion = (IRegionWithEditableText)this.CurrentRegion;
                        bool showAssistance = true;
                        if ((this.CurrentRegion is RegionEvaluable) && ((RegionEvaluable)this.CurrentRegion).ShowDescription && ((RegionEvaluable)this.CurrentRegion).Description.Focused)
                        {
                            currentRegion = (IRegionWithEditableText)((RegionEvaluable)this.CurrentRegion).Description;
                            showAssistance = false;
                        }
                        char previousChar;
                        // The holder is repainted only when a previous character exists and
                        // SetPreviousChar accepts the Undecorate result. The && short-circuits, so
                        // when there is no previous character the set is never attempted.
                        if (currentRegion.TryGetPreviousChar(out previousChar) && currentRegion.SetPreviousChar(this.Undecorate(previousChar)))
                        {
                            ((RegionBase)currentRegion).PrePainter();
                            ((RegionBase)currentRegion).Invalidate();
                        }
                        if (showAssistance && (this.CurrentRegion is RegionEvaluable))
                        {
                            RegionEvaluable evaluableRegion = (RegionEvaluable)this.CurrentRegion;
                            // Assistance appears when dynamic assistance is on and the term at the
                            // caret is not a constant per MathConstQ, or whenever the assistance
                            // panel is already visible.
                            if ((!MathRegion.MathConstQ(evaluableRegion.Terms[evaluableRegion.CurrentTermIndexes[0]].Text, 0) && GlobalParams.IsDynamicAssistance) || this.assistancePanel.Visible)
                            {
                                this.WorksheetAssistance(evaluableRegion);
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Any failure is shown in a message box rather than propagated.
                    MessageBox.Show(exception.Message);
                }
                return;
            }
            else if (command.StartsWith(s.fq(815956757)))
            {
                // For a current MathRegion, its rename flag decides between Rename and AddComment;
                // other region types ignore the command.
                if (this.HasCurrentRegion && (this.CurrentRegion is MathRegion))
                {
                    if (((MathRegion)this.CurrentRegion).rename)
                    {
                        ((MathRegion)this.CurrentRegion).Rename();
                    }
                    else
                    {
                        ((MathRegion)this.CurrentRegion).AddComment();
                    }
                    this.CurrentRegion.Invalidate();
                }
                return;
            }
            else if ((((command == s.fq(815956865)) || (command == s.fq(815956882))) || ((command == s.fq(815956903)) || (command == s.fq(815956909)))) || ((command == s.fq(815956912)) || (command == s.fq(815956544))))
            {
                // Evaluation commands on the current MathRegion; the result becomes a new
                // MathRegion placed just below it. With no current MathRegion, or when
                // GetExpression returns null, inserted stays false and the InvalidLocation message
                // is shown instead.
                bool inserted = false;
                if ((this.currentRegionIndex == -1) || !(this.CurrentRegion is MathRegion))
                {
                    inserted = false;
                }
                else
                {
                    TalviMex.Manager.Term[] terms = ((MathRegion)this.CurrentRegion).GetExpression();
                    TalviMex.Manager.Term[] variables = ((MathRegion)this.CurrentRegion).GetVariable();
                    TalviMex.Manager.Term[] expression = null;
                    if (terms != null)
                    {
                        int num = 0;
                        string commandName = command.ToLower();
                        try
                        {
                            // The store cache is refreshed from the full region list before the
                            // store for the current index is taken. storeT is passed by ref to
                            // each calculation, which may replace it.
                            this.storeCache.Update(this.currentRegionsRC);
                            Store storeT = this.storeCache.GetStore(this.currentRegionIndex);
                            // These two commands need exactly one expression term. They build the
                            // variables, then that term, then the lowercased command as a symbol.
                            // Example: variables [x, y] and term f give [x, y, f, command], length
                            // 4 = 2 + 2.
                            if ((command == s.fq(815956909)) || (command == s.fq(815956544)))
                            {
                                if (terms.Length != 1)
                                {
                                    MessageBox.Show(EvaluationException.GetErrorText(Errors.MissingArgument), GlobalParams.Info.Title);
                                    return;
                                }
                                expression = new TalviMex.Manager.Term[variables.Length + 2];
                                for (num = 0; num < variables.Length; num++)
                                {
                                    expression[num] = new TalviMex.Manager.Term(variables[num]);
                                }
                                expression[num++] = new TalviMex.Manager.Term(terms[0]);
                                expression[num] = new TalviMex.Manager.Term(commandName, TermType.Symbol, 2);
                                // One of the two runs a numeric calculation. The other runs a
                                // symbolic one, then tries Expression.Calculate on that result and
                                // falls back to Decision.Preprocessing when it throws.
                                if (command == s.fq(815956544))
                                {
                                    expression = Decision.NumericCalculation(expression, ref storeT).obj.ToTerms();
                                }
                                if (command == s.fq(815956909))
                                {
                                    expression = Decision.SymbolicCalculation(expression, ref storeT);
                                    try
                                    {
                                        expression = Expression.Calculate(expression, storeT).obj.ToTerms();
                                    }
                                    catch
                                    {
                                        expression = Decision.Preprocessing(expression, ref storeT);
                                    }
                                }
                            }
                            else if (command == s.fq(815956882))
                            {
                                // These two evaluate the terms directly, symbolically or
                                // numerically, with no command symbol appended.
                                expression = Decision.SymbolicCalculation(terms, ref storeT);
                            }
                            else if (command == s.fq(815956912))
                            {
                                expression = Decision.NumericCalculation(terms, ref storeT).obj.ToTerms();
                            }
                            else
                            {
                                // The remaining two commands append the lowercased command as a
                                // symbol after the terms. They try numeric evaluation first and
                                // fall back to symbolic on any exception.
                                expression = new TalviMex.Manager.Term[terms.Length + 1];
                                for (num = 0; num < terms.Length; num++)
                                {
                                    expression[num] = new TalviMex.Manager.Term(terms[num]);
                                }
                                expression[num] = new TalviMex.Manager.Term(commandName, TermType.Symbol, 1);
                                try
                                {
                                    expression = Decision.NumericCalculation(expression, ref storeT).obj.ToTerms();
                                }
                                catch
                                {
                                    expression = Decision.SymbolicCalculation(expression, ref storeT);
                                }
                            }
                            // PrePainter runs before placement so resultRegion.Size is known, and
                            // RepaintRepaintArea receives that height and the current region's
                            // bottom. The result is then added at the current region's X and four
                            // units below its bottom, both through Grider.
                            MathRegion resultRegion = new MathRegion();
                            resultRegion.Terms = expression;
                            resultRegion.PrePainter();
                            this.RepaintRepaintArea(resultRegion.Size.Height, this.CurrentRegion.Bottom);
                            this.AddPluginRegion(resultRegion, new Point(GlobalParams.Grider(this.CurrentRegion.Location.X), GlobalParams.Grider(this.CurrentRegion.Bottom + 4)), true, false);
                        }
                        catch (Exception exception)
                        {
                            // An evaluation error shows its message and returns, so neither
                            // inserted = true nor the InvalidLocation message is reached.
                            MessageBox.Show(exception.Message, GlobalParams.Info.Title);
                            return;
                        }
                        inserted = true;
                    }
                }
                if (!inserted)
                {
                    MessageBox.Show(EvaluationException.GetErrorText(Errors.InvalidLocation), GlobalParams.Info.Title);
                    return;
                }
            }
            else if (this.selectedRegions.Count > 0)
            {
                // These two commands copy the selection. The second also appears in the removal
                // list below, so it copies and then removes.
                if ((command == s.fq(815957555)) || (command == s.fq(815957549)))
                {
                    this.CopyRegionsToClipboard();
                }
                if ((((command == s.fq(815958425)) || (command == s.fq(815958433))) || ((command == s.fq(815958420)) || (command == s.fq(815957549)))))
                {
                    // Selected regions are gathered into a list first and handed to RemoveRegions
                    // in one call after enumeration has finished.
                    RegionsEnumerator enumerator = this.GetRegionsEnumerator();
                    enumerator.FilterNonSelected = true;
                    List<RegionBase> list = new List<RegionBase>();
                    while (enumerator.MoveNext())
                    {
                        list.Add(enumerator.Current);
                    }
                    this.RemoveRegions(list.ToArray());
                    this.Invalidate();
                }
                else if (command == s.fq(815958294))//序列:左移
                {
                    // Moves the selection left one grid step. The whole move is refused if any
                    // non-area region would get a negative X, and AreaRegion instances are skipped
                    // both in that check and in the move.
                    if (!RegionBase.ReadyToChangeLocation())
                    {
                        return;
                    }
                    foreach (RegionBase region in this.selectedRegions)
                    {
                        if (!(region is AreaRegion) && ((region.Location.X - this.gridStep) < 0))
                        {
                            return;
                        }
                    }
                    this.OnChange();
                    RegionsEnumerator enumerator = this.GetRegionsEnumerator();
                    enumerator.FilterNonSelected = true;
                    while (enumerator.MoveNext())
                    {
                        if (!(enumerator.Current is AreaRegion))
                        {
                            enumerator.Current.Location = new Point(enumerator.Current.Location.X - this.gridStep, enumerator.Current.Location.Y);
                        }
                    }
                    this.OnChange(HistoryStepType.Null);
                    // currentRegionsRC is re-sorted after positions change, since the tab searches
                    // above walk that list by index.
                    this.currentRegionsRC.Sort();
                    this.ChangeRCBasedOnLocation();
                }
                else if (command == s.fq(815958325))//序列:上移
                {
                    // Moves the selection up one grid step. Area regions are included in both the
                    // bound check and the move.
                    if (!RegionBase.ReadyToChangeLocation())
                    {
                        return;
                    }
                    foreach (RegionBase region in this.selectedRegions)
                    {
                        if ((region.Location.Y - this.gridStep) < 0)
                        {
                            return;
                        }
                    }
                    this.OnChange();
                    RegionsEnumerator enumerator = this.GetRegionsEnumerator();
                    enumerator.FilterNonSelected = true;
                    while (enumerator.MoveNext())
                    {
                        enumerator.Current.Location = new Point(enumerator.Current.Location.X, enumerator.Current.Location.Y - this.gridStep);
                    }
                    this.OnChange(HistoryStepType.Null);
                    this.currentRegionsRC.Sort();
                    this.ChangeRCBasedOnLocation();
                }
                else if (command == s.fq(815958330))//序列:右移
                {
                    // Moves the selection right one grid step. There is no bound check, and area
                    // regions are left in place.
                    if (!RegionBase.ReadyToChangeLocation())
                    {
                        return;
                    }
                    this.OnChange();
                    RegionsEnumerator enumerator = this.GetRegionsEnumerator();
                    enumerator.FilterNonSelected = true;
                    while (enumerator.MoveNext())
                    {
                        if (!(enumerator.Current is AreaRegion))
                        {
                            enumerator.Current.Location = new Point(enumerator.Current.Location.X + this.gridStep, enumerator.Current.Location.Y);
                        }
                    }
                    this.OnChange(HistoryStepType.Null);
                    this.currentRegionsRC.Sort();
                    this.ChangeRCBasedOnLocation();
                }
                else if (command == s.fq(815958500))//序列:下移
                {
                    // Moves the selection down one grid step. There is no bound check, and every
                    // selected region moves.
                    if (!RegionBase.ReadyToChangeLocation())
                    {
                        return;
                    }
                    this.OnChange();
                    RegionsEnumerator enumerator = this.GetRegionsEnumerator();
                    enumerator.FilterNonSelected = true;
                    while (enumerator.MoveNext())
                    {
                        enumerator.Current.Location = new Point(enumerator.Current.Location.X, enumerator.Current.Location.Y + this.gridStep);
                    }
                    this.OnChange(HistoryStepType.Null);
                    this.currentRegionsRC.Sort();
                    this.ChangeRCBasedOnLocation();
                }
                else if (command != s.fq(815957555))
                {
                    // Any other command except the copy-only one drops the selection, clears the
                    // current index and passes the command to Insert; the copy-only command keeps
                    // the selection intact.
                    this.OnChange(ChangeType.Clear);
                    this.currentRegionIndex = -1;
                    this.Insert(command);
                }
            }
            else if (this.currentRegionIndex == -1)
            {
                // Paste with no current region. If ManagerCustomRegionPlugins returns true, the
                // command is treated as handled. Otherwise each enabled plugin that reports
                // clipboard support creates a region and tries Paste. The first success is placed
                // at the cursor and the loop stops; a failed Paste moves on to the next plugin.
                if (command == s.fq(815957702))//粘贴
                {
                    if (this.ManagerCustomRegionPlugins())
                    {
                        return;
                    }
                    foreach (PluginInfo info in this.CustomRegionPlugins)
                    {
                        if (info.Enabled && ((IPluginCustomRegion)info.Plugin).IsCurrentClipboardSupported)
                        {
                            RegionBase r = ((IPluginCustomRegion)info.Plugin).CreateNew();
                            if (r.Paste())
                            {
                                this.AddPluginRegion(r, new Point(MousePlace.X, MousePlace.Y + this.regionOffset), true, true);
                                this.TruncatePaste(r);
                                r.Invalidate();
                                break;
                            }
                        }
                    }
                    return;
                }
                // With no selection and no current region this command does nothing.
                if (command == s.fq(815957549))
                {
                    return;
                }
                if (command == s.fq(815958294))
                {
                    // Moves the cursor left one step. This is refused when the grid-adjusted X
                    // would be negative or a region occupies the target point. The transition
                    // rectangle is two steps wide from the new position, so it covers both cursor
                    // cells. Example: cursor (50, 30), gridStep 10, no scroll give a rectangle at
                    // (40, 30) sized 20 by 10.
                    int newX = MousePlace.X - this.gridStep;
                    if (GlobalParams.Grider(newX) >= 0)
                    {
                        if (this.GetLocationIndex(new Point(newX, MousePlace.Y), false) != -1)
                        {
                            return;
                        }
                        MousePlace = new Point(GlobalParams.Grider(newX), GlobalParams.Grider(MousePlace.Y));
                        this.ChangeRCBasedOnLocation();
                        this.CalculateTransition(MousePlace.X - this.horizontalScrollBar.Value, MousePlace.Y - this.verticalScrollBar.Value, 2 * this.gridStep, this.gridStep, true);
                    }
                    return;
                }
                if ((command == s.fq(815958330)) || (command == s.fq(815959046)))
                {
                    // Moving right has no upper bound. Its transition rectangle starts one step
                    // left of the new X, at the old cursor cell.
                    int newX = MousePlace.X + this.gridStep;
                    if (this.GetLocationIndex(new Point(newX, MousePlace.Y), true) != -1)
                    {
                        return;
                    }
                    MousePlace = new Point(GlobalParams.Grider(newX), GlobalParams.Grider(MousePlace.Y));
                    this.ChangeRCBasedOnLocation();
                    this.CalculateTransition((MousePlace.X - this.horizontalScrollBar.Value) - this.gridStep, MousePlace.Y - this.verticalScrollBar.Value, 2 * this.gridStep, this.gridStep, true);
                    return;
                }
                if (command == s.fq(815958325))
                {
                    // Moving up mirrors moving left on Y, with a rectangle two steps tall.
                    int newY = MousePlace.Y - this.gridStep;
                    if (GlobalParams.Grider(newY) >= 0)
                    {
                        if (this.GetLocationIndex(new Point(MousePlace.X, newY), false) != -1)
                        {
                            return;
                        }
                        MousePlace = new Point(GlobalParams.Grider(MousePlace.X), GlobalParams.Grider(newY));
                        this.ChangeRCBasedOnLocation();
                        this.CalculateTransition(MousePlace.X - this.horizontalScrollBar.Value, MousePlace.Y - this.verticalScrollBar.Value, this.gridStep, 2 * this.gridStep, true);
                    }
                    return;
                }
                if (command == s.fq(815958500))
                {
                    // Moving down mirrors moving right on Y.
                    int newY = MousePlace.Y + this.gridStep;
                    if (this.GetLocationIndex(new Point(MousePlace.X, newY), true) != -1)
                    {
                        return;
                    }
                    MousePlace = new Point(GlobalParams.Grider(MousePlace.X), GlobalParams.Grider(newY));
                    this.ChangeRCBasedOnLocation();
                    this.CalculateTransition(MousePlace.X - this.horizontalScrollBar.Value, (MousePlace.Y - this.verticalScrollBar.Value) - this.gridStep, this.gridStep, 2 * this.gridStep, true);
                    return;
                }
                if ((command == s.fq(815958425)) || (command == s.fq(815958433)))
                {
                    if (!RegionBase.ReadyToChangeLocation())
                    {
                        return;
                    }
                    // Only when the cursor is at least one step from the top: RepaintRepaintArea
                    // is called with a negative step at the cursor row, the cursor moves up one
                    // step, and the transition is recomputed with false.
                    if ((MousePlace.Y - this.gridStep) >= 0)
                    {
                        this.RepaintRepaintArea(0 - this.gridStep, this.SheetHeight(MousePlace.Y));
                        MousePlace = new Point(GlobalParams.Grider(MousePlace.X), GlobalParams.Grider(MousePlace.Y - this.gridStep));
                        this.ChangeRCBasedOnLocation();
                        this.CalculateTransition(MousePlace.X - this.horizontalScrollBar.Value, MousePlace.Y - this.verticalScrollBar.Value, this.gridStep, 2 * this.gridStep, false);
                    }
                }
                else if (command == s.fq(815958420))
                {
                    if (!RegionBase.ReadyToChangeLocation())
                    {
                        return;
                    }
                    // RepaintRepaintArea is called with a negative step at the row below the
                    // cursor; the cursor itself does not move.
                    this.RepaintRepaintArea(0 - this.gridStep, this.SheetHeight(MousePlace.Y + this.gridStep));
                    this.ChangeRCBasedOnLocation();
                }
                else if ((command == s.fq(815960005)) || (command == s.fq(815960013)))
                {
                    if (!RegionBase.ReadyToChangeLocation())
                    {
                        return;
                    }
                    // RepaintRepaintArea is called with a positive step at the cursor row. The
                    // cursor moves down one step, and the sheet grows by one step from the
                    // vertical scroll bar's Maximum through ChangeSheetHeight.
                    this.RepaintRepaintArea(this.gridStep, this.SheetHeight(MousePlace.Y));
                    MousePlace = new Point(GlobalParams.Grider(MousePlace.X), GlobalParams.Grider(MousePlace.Y + this.gridStep));
                    this.ChangeSheetHeight(this.verticalScrollBar.Maximum + this.gridStep);
                    this.CalculateTransition(MousePlace.X - this.horizontalScrollBar.Value, (MousePlace.Y - this.verticalScrollBar.Value) - this.gridStep, this.gridStep, 2 * this.gridStep, true);
                }
                else if (((command != s.fq(815959005)) && (command != s.fq(815956564))) && ((command != s.fq(815956573)) && (command != s.fq(815957555))))
                {
                    // Any other command, except copy and the three fraction-style commands handled
                    // for a current region, starts a new MathRegion at the cursor plus
                    // regionOffset and inserts the command into it.
                    MathRegion newRegion = new MathRegion();
                    this.AddPluginRegion(newRegion, new Point(MousePlace.X, MousePlace.Y + this.regionOffset), true, true);
                    newRegion.PrePainter();
                    this.Insert(command);
                }
            }
            else
            {
                // On WindowsCE, pressing the same key again while toMath is enabled replaces the
                // command with the entry that follows the last one produced, kept in
                // __last_toMath_name. Most entries form closed rings, so the last entry leads back
                // to the first; one chain instead ends at the decimal separator.
                if (GlobalParams.Platform == PlatformType.WindowsCE)
                {
                    string tempCommand = command;
                    // Two commands never cycle. tp_ServerDisconnected runs before the lookup, and
                    // tp_ServerNewMessage runs only when a next entry was found.
                    if ((command != s.fq(815959005)) && (command != s.fq(815958685)) && this.toMath.Enabled && (this.__last_toMath_clicked == command))
                    {
                        this.tp_ServerDisconnected(null, null);
                        string lastName = this.__last_toMath_name;
                        string nextCommand = null;
                        if (lastName == s.fq(815958861))
                        {
                            nextCommand = GlobalParams.DecimalSymbol.ToString();
                        }
                        else if ((lastName == s.fq(815959062)) || (lastName == s.fq(815956578)) || (lastName == s.fq(815959957)))
                        {
                            nextCommand = s.fq(815959596);
                        }
                        else if (lastName == s.fq(815959596))
                        {
                            nextCommand = s.fq(815956586);
                        }
                        else if (lastName == s.fq(815956586))
                        {
                            nextCommand = s.fq(815956606);
                        }
                        else if (lastName == s.fq(815956606))
                        {
                            nextCommand = s.fq(815956481);
                        }
                        else if (lastName == s.fq(815956481))
                        {
                            nextCommand = s.fq(815956500);
                        }
                        else if (lastName == s.fq(815956500))
                        {
                            nextCommand = s.fq(815958861);
                        }
                        else if (lastName == s.fq(815958092))
                        {
                            nextCommand = s.fq(815956505);
                        }
                        else if (lastName == s.fq(815956505))
                        {
                            nextCommand = s.fq(815956513);
                        }
                        else if (lastName == s.fq(815956513))
                        {
                            nextCommand = s.fq(815956521);
                        }
                        else if (lastName == s.fq(815956521))
                        {
                            nextCommand = s.fq(815958092);
                        }
                        else if (lastName == s.fq(815958084))
                        {
                            nextCommand = s.fq(815956529);
                        }
                        else if (lastName == s.fq(815956529))
                        {
                            nextCommand = s.fq(815956537);
                        }
                        else if (lastName == s.fq(815956537))
                        {
                            nextCommand = s.fq(815956673);
                        }
                        else if (lastName == s.fq(815956673))
                        {
                            nextCommand = s.fq(815958084);
                        }
                        else if (lastName == s.fq(815956681))
                        {
                            nextCommand = s.fq(815956689);
                        }
                        else if (lastName == s.fq(815956689))
                        {
                            nextCommand = s.fq(815956697);
                        }
                        else if (lastName == s.fq(815956697))
                        {
                            nextCommand = s.fq(815958460);
                        }
                        else if (lastName == s.fq(815958460))
                        {
                            nextCommand = s.fq(815956681);
                        }
                        else if (lastName == s.fq(815956705))
                        {
                            nextCommand = s.fq(815956713);
                        }
                        else if (lastName == s.fq(815956713))
                        {
                            nextCommand = s.fq(815956721);
                        }
                        else if (lastName == s.fq(815956721))
                        {
                            nextCommand = s.fq(815956729);
                        }
                        else if (lastName == s.fq(815956729))
                        {
                            nextCommand = s.fq(815956705);
                        }
                        else if (lastName == s.fq(815956609))
                        {
                            nextCommand = s.fq(815956617);
                        }
                        else if (lastName == s.fq(815956617))
                        {
                            nextCommand = s.fq(815956625);
                        }
                        else if (lastName == s.fq(815956625))
                        {
                            nextCommand = s.fq(815956633);
                        }
                        else if (lastName == s.fq(815956633))
                        {
                            nextCommand = s.fq(815956609);
                        }
                        else if (lastName == s.fq(815956641))
                        {
                            nextCommand = s.fq(815956649);
                        }
                        else if (lastName == s.fq(815956649))
                        {
                            nextCommand = s.fq(815956657);
                        }
                        else if (lastName == s.fq(815956657))
                        {
                            nextCommand = s.fq(815956665);
                        }
                        else if (lastName == s.fq(815956665))
                        {
                            nextCommand = s.fq(815956289);
                        }
                        else if (lastName == s.fq(815956289))
                        {
                            nextCommand = s.fq(815956641);
                        }
                        else if (lastName == s.fq(815956297))
                        {
                            nextCommand = s.fq(815956305);
                        }
                        else if (lastName == s.fq(815956305))
                        {
                            nextCommand = s.fq(815956313);
                        }
                        else if (lastName == s.fq(815956313))
                        {
                            nextCommand = s.fq(815956321);
                        }
                        else if (lastName == s.fq(815956321))
                        {
                            nextCommand = s.fq(815956297);
                        }
                        else if (lastName == s.fq(815956329))
                        {
                            nextCommand = s.fq(815956337);
                        }
                        else if (lastName == s.fq(815956337))
                        {
                            nextCommand = s.fq(815956345);
                        }
                        else if (lastName == s.fq(815956345))
                        {
                            nextCommand = s.fq(815956225);
                        }
                        else if (lastName == s.fq(815956225))
                        {
                            nextCommand = s.fq(815956233);
                        }
                        else if (lastName == s.fq(815956233))
                        {
                            nextCommand = s.fq(815956329);
                        }
                        else if (lastName == s.fq(815958836))
                        {
                            nextCommand = s.fq(815959212);
                        }
                        else if (lastName == s.fq(815959212))
                        {
                            nextCommand = s.fq(815959070);
                        }
                        else if (lastName == s.fq(815959070))
                        {
                            nextCommand = s.fq(815958853);
                        }
                        else if (lastName == s.fq(815958853))
                        {
                            nextCommand = s.fq(815958452);
                        }
                        else if (lastName == s.fq(815958452))
                        {
                            nextCommand = s.fq(815958844);
                        }
                        else if (lastName == s.fq(815958844))
                        {
                            nextCommand = s.fq(815958953);
                        }
                        else if (lastName == s.fq(815958953))
                        {
                            nextCommand = s.fq(815958996);
                        }
                        else if (lastName == s.fq(815958996))
                        {
                            nextCommand = s.fq(815958836);
                        }
                        if (nextCommand != null)
                        {
                            command = nextCommand;
                            this.tp_ServerNewMessage();
                        }
                    }
                    // __last_toMath_clicked gets the raw key and __last_toMath_name the possibly
                    // replaced command, so the next identical press continues from what this press
                    // produced.
                    this.__last_toMath_clicked = tempCommand;
                    this.__last_toMath_name = command;
                    // One command is rewritten to the same command that the cut path below
                    // switches to. Every other command starts assistance and enables toMath.
                    if (command == s.fq(815956241))
                    {
                        command = s.fq(815958425);
                    }
                    else
                    {
                        this.startAssistance();
                        this.toMath.Enabled = true;
                    }
                }
                // Copy and cut call the region's Copy, and storedClipboardStatus is set only when
                // that succeeds. Copy stops here; cut replaces the command and continues, so the
                // region receives the replacement further down.
                if ((command == s.fq(815957555)) || (command == s.fq(815957549)))//Ctrl+X / Ctrl+C
                {
                    if (this.CurrentRegion.Copy())
                    {
                        this.storedClipboardStatus = ClipboardStatus.HasData;
                    }
                    if (command == s.fq(815957555))//Ctrl+C
                    {
                        return;
                    }
                    command = s.fq(815958425);
                }
                else if (command == s.fq(815957702))//Ctrl+V
                {
                    // Paste errors are swallowed. The command is not forwarded afterwards, because
                    // the forwarding branch below excludes it.
                    try
                    {
                        this.CurrentRegion.Paste();
                    }
                    catch
                    {
                    }
                }
                else
                {
                    if (command == s.fq(815958404))
                    {
                        // Forwarded directly, then the method returns, skipping TruncatePaste and
                        // the final PrePaintFrom.
                        this.CurrentRegion.OnCommandSend(command);
                        return;
                    }
                    // Without Ctrl or Shift, these two commands only drop focus from the current
                    // region unless it is selected, then return without repainting.
                    if (((command == s.fq(815960005)) || (command == s.fq(815960013))) && (!GlobalParams.IsCtrlKeyPressed && !GlobalParams.IsShiftKeyPressed))
                    {
                        if (!this.IsSelected(this.CurrentRegion))
                        {
                            this.CurrentRegion.Focused = false;
                        }
                        return;
                    }
                    // Replaces a single-term MathRegion that has no description and a non-constant
                    // term with the region found by tag name. The command becomes the term's text
                    // with the command inserted after the caret, and font, colors, border and
                    // focus carry over. Example: text "ab" with caret index 0 gives lastIndex 1,
                    // so the insertion falls between "a" and "b".
                    if (command == s.fq(815959046) && this.CurrentRegion is MathRegion && ((MathRegion)this.CurrentRegion).Description == null && ((MathRegion)this.CurrentRegion).Terms.Length == 1 && !MathRegion.MathConstQ(((MathRegion)this.CurrentRegion).Terms[0].Text, 1))
                    {
                        int lastIndex = ((MathRegion)this.CurrentRegion).CurrentTermIndexes[1] + 1;
                        int fontHeight = this.CurrentRegion.FontHeight;
                        Color textColor = this.CurrentRegion.TextColor;
                        Color backColor = this.CurrentRegion.BackColor;
                        bool border = this.CurrentRegion.Border;
                        command = ((MathRegion)this.CurrentRegion).Terms[0].Text.Insert(lastIndex, s.fq(815959046));
                        RegionBase mainRegion;
                        // If no region carries that tag, the method returns and the MathRegion
                        // stays unchanged.
                        if (!this.TryGetRegionByTagName(s.fq(815959851), out mainRegion))
                        {
                            return;
                        }
                        // The old region is removed before the new one is added at the cursor. The
                        // lines after treat the added region as CurrentRegion, and the rebuilt
                        // command is later forwarded to it through OnCommandSend.
                        this.RemoveRegions(new RegionBase[] { this.CurrentRegion });
                        this.AddPluginRegion(mainRegion, new Point(MousePlace.X, MousePlace.Y + this.regionOffset), true, true);
                        this.CurrentRegion.FontHeight = fontHeight;
                        this.CurrentRegion.TextColor = textColor;
                        this.CurrentRegion.BackColor = backColor;
                        this.CurrentRegion.Border = border;
                        this.CurrentRegion.Focused = true;
                    }
                }

                // All three fraction commands end by sending the same command to the MathRegion.
                // They differ only in the fraction_type set just before: bevelled, vertical, or
                // normal for that command itself.
                if (command == s.fq(815956564))
                {
                    if (this.CurrentRegion is MathRegion)
                    {
                        ((MathRegion)this.CurrentRegion).fraction_type = FractionsType.BevelledFraction;
                        this.CurrentRegion.OnCommandSend(s.fq(815959005));
                    }
                }
                else if (command == s.fq(815956573))
                {
                    if (this.CurrentRegion is MathRegion)
                    {
                        ((MathRegion)this.CurrentRegion).fraction_type = FractionsType.VerticalFraction;
                        this.CurrentRegion.OnCommandSend(s.fq(815959005));
                    }
                }
                else if (command != s.fq(815957702))
                {
                    if ((command == s.fq(815959005)) && (this.CurrentRegion is MathRegion))
                    {
                        ((MathRegion)this.CurrentRegion).fraction_type = FractionsType.NormalFraction;
                    }
                    this.CurrentRegion.OnCommandSend(command);
                }
                // The forwarded command may leave no region current, so TruncatePaste runs only
                // when one remains.
                if (this.currentRegionIndex != -1)
                {
                    this.TruncatePaste(this.CurrentRegion);
                }
            }
            // Paths that reach the end repaint starting from the current region's index.
            if (this.currentRegionIndex != -1)
            {
                this.PrePaintFrom(this.currentRegionIndex);
            }
        }
    }
}

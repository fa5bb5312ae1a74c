/*
 * Turns mouse input on the worksheet canvas into focusing, dragging, duplicating and rubber-band
 * selection of its regions. Press, move and release share state: mousedown, current (the index of
 * the pressed control) with currentDelta, IsPickedUp with the selected drag rectangles and the
 * vid1/vid2 grab offsets, and flag with rc and pt for the selection band. Positions arrive in
 * screen pixels and are shifted by the scroll bars into document pixels. Controls below collapsed
 * areas are hit-tested and placed higher by the total height those areas hide. On release a drag
 * is committed by snapping positions to the grid and bracketing the change in the history, and
 * five presses marching diagonally over empty cells start sur_timer, whose rows sur_paint colours.
 */
using System;
using System.Drawing;
using TalviMex.Manager;
using TalviMex.Math;

namespace TalviMex.Control
{
    using System.Windows.Forms;

    partial class CanvasControl
    {
        /// <summary>
        /// Handles a press: closes any unreleased press, then for the left button finds the control
        /// under the cursor and either passes the press to it, arms a drag, or starts a selection
        /// band on empty canvas; the page status is updated at the end unless a Ctrl branch
        /// returned early.
        /// </summary>
        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseDown(e);

            this.HideDynamicAssistance();

            this.Focus();
            // A press that arrives while mousedown is still set is first closed through OnMouseUp,
            // so drag or band state from the earlier press is committed before this press builds
            // new state.
            if (this.mousedown)
            {
                this.OnMouseUp(e);
            }
            // Any press stops the diagonal-click animation, and the full invalidate repaints the
            // canvas under it.
            if (sur_timer.Enabled)
            {
                sur_timer.Enabled = false;
                this.Invalidate();
            } 

            #region LBM

            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // Opereted keeps the index the canvas worked with before this press, and focused
                // keeps its focus state, because current is overwritten by the search and the
                // earlier control may still need to be unfocused, recalculated or removed
                // afterwards.
                int Opereted = current;
                bool focused;

                if (Opereted != -1)
                {
                    focused = controls[Opereted].Focused;
                }
                else
                {
                    focused = false;
                }

                mousedown = true;
                // From here e is in document pixels: the scroll offsets are added, so a press at
                // screen X 10 with Xbar at 200 becomes X 210.
                e = new MouseEventArgs(e.Button,1,(e.X)+Xbar.Value,(e.Y)+Ybar.Value,0);
                xPos = e.X;
                yPos = e.Y;

                CommonControl cmnCtrl;
                // Fast path for a press inside the already focused control when no group is
                // selected: curElt must equal the control's bounds inset by 2 px, and the point
                // must lie at least 3 px inside it, so a press on the thin border still goes to
                // the search and can start a drag.
                if (current != -1 && controls[current].Focused && selected_controls.Count == 0)
                {
                    if (curElt.Left <= e.X - 3 && curElt.Right >= e.X + 3 && curElt.Top <= e.Y + currentDelta - 3 && curElt.Bottom >= e.Y + currentDelta + 3)
                    {
                        if (curElt.X == controls[current].Location.X + 2 && curElt.Y == controls[current].Location.Y + 2 && curElt.Width == controls[current].Size.Width - 4 && curElt.Height == controls[current].Size.Height - 4)
                        {
                            cmnCtrl = controls[current];

                            // Ctrl+press on the focused control only drops its focus and leaves
                            // without the page status update at the end.
                            if (GlobalParams.IsCtrlKeyPressed)
                            {
                                if (cmnCtrl.Focused)
                                {
                                    cmnCtrl.Focused = false;
                                }
                                return;
                            }
                                
                            else
                            {
                                // The press is passed in the control's own coordinates: its
                                // location and a 4 px border are subtracted, and currentDelta is
                                // taken off its Y so a control below collapsed areas is measured
                                // where it is drawn.
                                cmnCtrl.OnMouseDown(
                                    new MouseEventArgs(
                                        e.Button, 1, 
                                        e.X - cmnCtrl.Location.X - 4, 
                                        e.Y - (cmnCtrl.Location.Y - currentDelta) - 4, 0
                                    )
                                );
                                // Skipping the search leaves current and the focus of every other
                                // control unchanged.
                                goto EndOfSearch;
                            }
                        }
                    }
                }
                
                
                #region Поиск того, на чём сделан клик мышой

                // The search walks the controls in list order and takes the first hit as current;
                // later iterations still run so that other focused controls lose focus.
                current = -1;

                // delta holds the Y of a collapsed opening area while its contents are skipped (-1
                // otherwise), and commonDelta sums the heights hidden so far: a collapsed area
                // opening at Y 100 and closing at Y 300 adds 200, and every following control is
                // hit-tested 200 px higher.
                int j = 0, delta = -1, commonDelta = 0;
                int controlCount = controls.Count;
                CommonControl control;
                for (int i = 0; i < controlCount; i++)
                {
                    control = controls[i];
                    // A separator (Single) opens and closes no area: like any region, it is
                    // hidden inside a collapsed one.
                    if (control is AreaControl && !((AreaControl)control).Single)
                    {
                        AreaControl ac = (AreaControl)control;
                        // The first closing area after a collapsed opening ends the hidden run,
                        // and the closing marker itself is skipped too.
                        if (delta != -1 && !ac.top)
                        {
                            commonDelta += ac.Location.Y - delta;
                            delta = -1;
                            continue;
                        }
                        else if (ac.top && ac.collapsed)
                        {
                            delta = ac.Location.Y;
                        }
                    }
                    else if (delta != -1)
                    {
                        // Controls between a collapsed opening and its closing are invisible, so
                        // here they can neither be hit nor lose focus.
                        continue;
                    }

                    j = 0;
                    // Unfocused, unselected controls get a 5 px dead margin, so one at X 40 and
                    // 100 px wide is hit only from X 45 to 135; focused or selected ones use their
                    // full bounds, which keeps their border grab band reachable.
                    if (!control.Focused && !control.Selected)
                    {
                        j = 5;
                    }

                    if (current == -1)
                    {
                        if (e.X >= control.Location.X + j && e.X <= control.Right - j &&
                            e.Y >= control.Location.Y - commonDelta + j && e.Y <= control.Bottom - commonDelta - j)
                        {
                            // Moving to another control unfocuses the previous one, repaints it
                            // and hides the error display.
                            if (Opereted != -1 && Opereted != i)
                            {
                                if (focused) 
                                {
                                    controls[Opereted].Focused = false;
                                    controls[Opereted].RePainter();
                                    ErrorHide();
                                }
                            }
                            // A control with a remoteControl value is passed over and the search
                            // goes on, so a later control covering the same point can still be
                            // hit.
                            if (!String.IsNullOrEmpty(controls[i].remoteControl))
                            {
                                continue;
                            }
                            else
                            {
                                current = i;
                                currentDelta = commonDelta;
                            }
                        }
                    }

                    if (current == i)
                    {
                        // With Ctrl held the hit control only loses focus and the handler returns
                        // at once, leaving later controls unvisited; current stays set, so a
                        // Ctrl-drag from here is turned into a group selection by OnMouseMove.
                        if (GlobalParams.IsCtrlKeyPressed)
                        {
                            if (control.Focused)
                            {
                                control.Focused = false;
                            }
                            return;
                        }
                        else
                        {
                            // Pressing a selected control arms a group drag. select2focusTimer
                            // marks the press so OnMouseUp can treat a release at the same spot as
                            // a click that focuses the control instead, and pt keeps the press
                            // point in screen pixels for that comparison.
                            if (control.Selected)
                            {
                                select2focusTimer.Enabled = true;
                                this.IsPickedUp = true;
                                PreSelect(control, new Point(e.X, e.Y));
                                pt = new Point(e.X - Xbar.Value, e.Y - Ybar.Value);
                            }
                            else
                            {
                                // The control left behind is recalculated first if it is out of
                                // date and its equations or definitions require it.
                                if (Opereted != -1 && !controls[Opereted].InDate && Opereted != current && Evaluation.DoINeedToBeRecalculated(controls[Opereted], Evaluation.EquCheckType.EqualsAndDefinitions))
                                {
                                    ReCalc(Opereted);
                                }

                                // A press within 4 px of the control's edge (Y shifted by
                                // commonDelta) picks the control up for a single-control drag
                                // instead of passing the press to it.
                                if (e.X <= control.Location.X + 4 || e.X >= control.Right - 4
                                    || e.Y <= control.Location.Y - commonDelta + 4 || e.Y >= control.Bottom - commonDelta - 4)
                                {

                                    control.Focused = true;
                                    this.IsPickedUp = true;

                                    // selected holds one drag rectangle in screen pixels, inset 2
                                    // px from the control's bounds; OnMouseUp adds the 2 px and
                                    // the scroll back to get the new Location.
                                    selected = new RECT[1];
                                    selected[0] = new RECT();
                                    selected[0].Left = control.Location.X - Xbar.Value + 2;
                                    selected[0].Right = control.Right - Xbar.Value - 2;
                                    selected[0].Top = control.Location.Y - commonDelta - Ybar.Value + 2;
                                    selected[0].Bottom = control.Bottom - commonDelta - Ybar.Value - 2;

                                    // vid1 is the grab point relative to the rectangle's top-left,
                                    // vid2 relative to the control's drawn location in document
                                    // pixels; OnMouseMove places the rectangle by vid1 and uses
                                    // vid2 to stop it crossing the document's left or top edge.
                                    vid1.X = e.X - selected[0].Left - Xbar.Value;
                                    vid1.Y = e.Y - selected[0].Top - Ybar.Value;

                                    vid2.X = e.X - control.Location.X;
                                    vid2.Y = e.Y - (control.Location.Y - commonDelta);
                                }
                                else
                                {
                                    // Presses in the interior go to the control in its own
                                    // coordinates, as in the fast path.
                                    control.OnMouseDown(
                                        new MouseEventArgs(
                                            e.Button, 1,
                                            e.X - control.Location.X - 4,
                                            e.Y - (control.Location.Y - commonDelta) - 4, 0
                                        )
                                    );
                                    // The worksheet's own controls take the focus in their
                                    // OnMouseDown; a plugin's region (e.g. a picture) leaves it
                                    // to the worksheet.
                                    if (!control.Focused)
                                    {
                                        control.Focused = true;
                                        control.RePainter();
                                    }
                                }

                                DeleteRedCross();
                            }
                        }
                    }
                    else
                    {
                        // Any other visited control that is focused loses focus and is repainted.
                        if (control.Focused)
                        {
                            control.Focused = false;
                            control.RePainter();
                        }
                    }
                }

                // EndOfSearch is also the fast path's target, so the code below runs after either
                // way of choosing the control.
                EndOfSearch:
                #endregion

                if (current == -1)
                {
                    #region Мышой сделан клик на пустом месте холста

                    // Empty-canvas press: the previous control is recalculated if needed, and the
                    // press cell becomes the anchor of a selection band.
                    ErrorHide();
                    if (Opereted != -1 && !controls[Opereted].InDate && Evaluation.DoINeedToBeRecalculated(controls[Opereted], Evaluation.EquCheckType.EqualsAndDefinitions))
                    {
                        this.ReCalc(Opereted);
                    }
                    DeleteRedCross();

                    // MousePlace is the press point snapped to the grid by GlobalParams.Grider, in
                    // document pixels.
                    MousePlace = new Point(GlobalParams.Grider(e.X), GlobalParams.Grider(e.Y));

                    // surprise records empty-cell presses that each step exactly one grid cell
                    // right and one down; a press off that diagonal clears the list without adding
                    // itself, so the next press starts a new run. With gridSize 10, presses
                    // snapped to (0,0), (10,10), (20,20), (30,30) and (40,40) reach five entries
                    // and start sur_timer.
                    if (surprise.Count != 0 && (((Point)surprise[surprise.Count - 1]).X + gridSize != MousePlace.X || ((Point)surprise[surprise.Count - 1]).Y + gridSize != MousePlace.Y))
                    {
                        surprise.Clear();
                    }
                    else
                    {
                        surprise.Add(new Point(MousePlace.X, MousePlace.Y));
                        if (surprise.Count == 5) 
                        {
                            this.Invalidate();
                            sur_timer.Enabled = true; 
                        }
                    }

                    // flag marks an active selection band for OnMouseMove and OnMouseUp.
                    flag = true;

                    // The band starts as an empty rectangle at the cell's centre in screen pixels,
                    // while pt keeps the same anchor in document pixels; (gridSize - 1) / 2 is 4
                    // for a grid of 10.
                    rc.Left = rc.Right = MousePlace.X - Xbar.Value + (gridSize - 1) / 2;
                    rc.Top = rc.Bottom = MousePlace.Y - Ybar.Value + (gridSize - 1) / 2;
                    pt = new Point(MousePlace.X + (gridSize - 1) / 2, MousePlace.Y + (gridSize - 1) / 2);
                    this.CanvasResizer();

                    if (GlobalParams.IsCtrlKeyPressed)
                        this.selected_controls_ctrl = this.selected_controls.ToArray();
                    else
                        this.selected_controls_ctrl = new CommonControl[0];

                    // Only the anchor cell is repainted, in screen pixels.
                    Invalidate(new Rectangle(MousePlace.X - Xbar.Value, MousePlace.Y - Ybar.Value, gridSize, gridSize));

                    #endregion
                }

                // A text control left empty and unfocused is cleaned up; if RemoveText returns
                // false the control is removed from the list, and current is shifted down when it
                // lay after the removed index, so Opereted 2 and current 5 leave current at 4.
                if (Opereted != -1 && controls[Opereted] is TextControl
                    && ((TextControl)controls[Opereted]).Text == "" && (!controls[Opereted].Focused))
                {
                    if (!((TextControl)controls[Opereted]).RemoveText())
                    {
                        controls.RemoveAt(Opereted);
                        if (current > Opereted)
                        {
                            current--;
                        }
                    }
                }
            }

            #endregion

            // Reached only when no Ctrl branch returned early.
            this.PageStatusManager(false);
        }
        
        /// <summary>
        /// Acts only between a press and its release, and only when the document position changed:
        /// drags the picked-up rectangles, turns a Ctrl-drag into a group selection, passes the
        /// move to the pressed control, or stretches the selection band.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseMove(e);      
      
            // Same screen-to-document shift as in OnMouseDown, so xPos and yPos are compared in
            // document pixels.
            e = new MouseEventArgs(e.Button,1,(e.X)+Xbar.Value,(e.Y)+Ybar.Value,0);

            if (mousedown)
            {
                if (xPos != e.X || yPos != e.Y)
                {
                    #region Нестандартные конструкции

                    #region Логика перемещения выделенного фрагмента

                    // Rectangles are dragged only while pageState is 0.
                    if (this.IsPickedUp && (int)pageState == 0)
                    {
                        #region Прерывания и автоскроллы

                        // Auto-scroll: within half a grid cell of a canvas edge the matching
                        // scroll bar moves by one SmallChange, and only while a full step still
                        // fits in its range.
                        if (e.X - Xbar.Value < (gridSize - 1) / 2 && Xbar.Value >= Xbar.SmallChange)
                        {
                            Xbar.Value -= Xbar.SmallChange;
                        }
                        if (e.X - Xbar.Value > this.CanvasSize.Width - (gridSize - 1) / 2 && Xbar.Value <= Xbar.Maximum - Xbar.Width - Xbar.SmallChange)
                        {
                            Xbar.Value += Xbar.SmallChange;
                        }
                        if (e.Y - Ybar.Value < (gridSize - 1) / 2 && Ybar.Value >= Ybar.SmallChange)
                        {
                            Ybar.Value -= Ybar.SmallChange;
                        }
                        if (e.Y - Ybar.Value > this.CanvasSize.Height - (gridSize - 1) / 2 && Ybar.Value <= Ybar.Maximum - Ybar.Height - Ybar.SmallChange)
                        {
                            Ybar.Value += Ybar.SmallChange;
                        }

                        #endregion

                        int i,s;
                        int k,l;
                        
                        // temp becomes the new top-left of the last drag rectangle in screen
                        // pixels. If the mouse is so far left that the group's left edge would
                        // pass document X 0 (e.X below vid2.X), the position is computed as if the
                        // mouse stood at vid2.X, pinning that edge at 0; Y works the same way.
                        if (e.X - vid2.X >= 0 && e.X - vid2.X + Xbar.Value <= int.MaxValue)
                        {
                            temp.X = e.X - vid1.X - Xbar.Value;
                        }
                        else
                        {
                            temp.X = vid2.X - vid1.X - Xbar.Value;
                        }

                        if (e.Y - vid2.Y >= 0 && e.Y - vid2.Y + Ybar.Value <= int.MaxValue)
                        {
                            temp.Y = e.Y - vid1.Y - Ybar.Value;
                        }
                        else
                        {
                            temp.Y = vid2.Y - vid1.Y - Ybar.Value;
                        }

                        // Each rectangle keeps its offset from the last one, selected[s-1], which
                        // is moved in the final iteration; every earlier rectangle is thus
                        // measured against the last one's old position, and changing the order
                        // would distort the group.
                        for (i = 0, s = selected.Length; i < s; i++)
                        {
                            #region Удаление отображения старого положения

                            // The old area is invalidated before the move and the new one after,
                            // so both the trace and the new outline are repainted.
                            Invalidate(new Rectangle(selected[i].Left, selected[i].Top, selected[i].Right - selected[i].Left, selected[i].Bottom - selected[i].Top));

                            #endregion

                            k = selected[i].Right - selected[i].Left;
                            l = selected[i].Bottom - selected[i].Top;

                            selected[i].Left = temp.X - (selected[s-1].Left - selected[i].Left);
                            selected[i].Right = selected[i].Left + k;
                            selected[i].Top = temp.Y - (selected[s-1].Top - selected[i].Top);
                            selected[i].Bottom = selected[i].Top + l;

                            #region Отображение нового положения

                            Invalidate(new Rectangle(selected[i].Left, selected[i].Top, selected[i].Right - selected[i].Left, selected[i].Bottom - selected[i].Top));

                            #endregion
                        }
                    }
                    
                    #endregion

                    #region Логика выделения

                    else if (current != -1)
                    {
                        CommonControl control = controls[current];

                        // A Ctrl-drag that began on a control selects it and turns into a group
                        // drag from this point, so later moves take the branch above.
                        if (GlobalParams.IsCtrlKeyPressed)
                        {
                            control.Selected = true;
                            this.SelectControls(CanvasControl.SelectionType.Testing);
                            PreSelect(control, new Point(e.X, e.Y));
                            this.IsPickedUp = true;
                            Invalidate(new Rectangle(MousePlace.X - Xbar.Value, MousePlace.Y - Ybar.Value, gridSize, gridSize));
                        }
                        else if (selected_controls.Count == 0)
                        {
                            // Without a group selection the move goes to the pressed control in
                            // its own coordinates, using the currentDelta stored at the press.
                            control.OnMouseMove(
                                new MouseEventArgs(
                                    e.Button,1,
                                    e.X - control.Location.X - 4,
                                    e.Y - (control.Location.Y - currentDelta) - 4,0
                                )
                            );
                        }
                    }
                    else if (flag)
                    {
                        #region Selecting

                        // z keeps the previous band so the repaint below can include where it was.
                        Rectangle z = new Rectangle(rc.Left, rc.Top, rc.Right - rc.Left, rc.Bottom - rc.Top);
                        
                        #region Корректировка N1
                        
                        if (e.X - Xbar.Value < (gridSize - 1) / 2 && Xbar.Value >= Xbar.SmallChange)
                        {
                            Xbar.Value -= Xbar.SmallChange;
                        }
                        if (e.X - Xbar.Value > this.CanvasSize.Width - (gridSize-1) / 2 && 
                            Xbar.Value <= Xbar.Maximum - Xbar.Width - Xbar.SmallChange)
                        {
                            Xbar.Value += Xbar.SmallChange;
                        }
                        if (e.Y - Ybar.Value < (gridSize - 1) / 2 && 
                            Ybar.Value >= Ybar.SmallChange)
                        {
                            Ybar.Value -= Ybar.SmallChange;
                        }
                        if (e.Y - Ybar.Value > this.CanvasSize.Height - (gridSize-1) / 2 && 
                            Ybar.Value <= Ybar.Maximum - Ybar.Height - Ybar.SmallChange)
                        {
                            Ybar.Value += Ybar.SmallChange;
                        }
                        
                        #endregion

                        // The band is rebuilt from the anchor pt and the mouse in screen pixels,
                        // with Left and Top always the smaller side; when the anchor lies right of
                        // or below the mouse, Right or Bottom gets +1 so the anchor pixel stays
                        // inside.
                        if (pt.X - Xbar.Value > e.X - Xbar.Value)
                        {
                            rc.Left = e.X - Xbar.Value;
                            rc.Right = pt.X - Xbar.Value + 1;
                        }
                        else
                        {
                            rc.Left = pt.X - Xbar.Value;
                            rc.Right = e.X - Xbar.Value;
                        }

                        if (pt.Y - Ybar.Value > e.Y - Ybar.Value)
                        {
                            rc.Top = e.Y - Ybar.Value;
                            rc.Bottom = pt.Y - Ybar.Value + 1;
                        }
                        else
                        {
                            rc.Top = pt.Y - Ybar.Value;
                            rc.Bottom = e.Y - Ybar.Value;
                        }

                        // Selection is evaluated again against the new band on every move.
                        this.SelectControls(CanvasControl.SelectionType.ByRectangle);

                        // The repaint starts at the smaller left and top of the old and new band.
                        int x = System.Math.Min(rc.Left, z.Left);
                        int y = System.Math.Min(rc.Top, z.Top);
                        Invalidate(
                            new Rectangle(x, y, 
                                System.Math.Max(rc.Right - rc.Left, z.Right - x),
                                System.Math.Max(rc.Bottom - rc.Top, z.Bottom - y)
                            )
                        );

                        #endregion
                    }

                    #endregion

                    #endregion

                    // xPos and yPos keep the last handled position, so an unchanged position is
                    // ignored and OnMouseUp can replay a click at it.
                    xPos = e.X;
                    yPos = e.Y;
                }
            }
        }

        /// <summary>
        /// Commits what the press and moves set up: a Ctrl-drop duplicates, a plain drop moves and
        /// snaps, a release ends the band, and a Ctrl-click toggles selection.
        /// </summary>
        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            // Left and middle buttons both end the press.
            if (e.Button == System.Windows.Forms.MouseButtons.Left || e.Button == System.Windows.Forms.MouseButtons.Middle)
            {
                mousedown = false;

                #region ЛБМ

                if (IsPickedUp)
                {
                    #region Перемещение выделенного фрагмента

                    int sel_ctrl_c = selected_controls.Count;
                    
                    #region Двойной клик по выделенному фрагменту

                    // A release at the exact press point while select2focusTimer still runs counts
                    // as a click on the group: the selection is cleared and press and release are
                    // replayed at xPos/yPos, turned back into screen pixels, so the normal search
                    // focuses the control under the cursor.
                    if (this.select2focusTimer.Enabled && e.X == this.pt.X && e.Y == this.pt.Y)
                    {
                        this.select2focusTimer.Enabled = false;

                        for (int i = selected_controls.Count - 1; i >= 0; i--)
                        {
                            selected_controls[i].Selected = false;
                        }
                        selected_controls.Clear();

                        // IsPickedUp is cleared before the replay so the nested OnMouseUp does not
                        // take this branch again with the old group.
                        this.IsPickedUp = false;
                        this.OnMouseDown(
                            new MouseEventArgs(
                                e.Button,
                                1,
                                this.xPos-Xbar.Value,
                                this.yPos-Ybar.Value,
                                0
                            )
                        );
                        this.OnMouseUp(
                            new MouseEventArgs(
                                e.Button,
                                1,
                                this.xPos - Xbar.Value,
                                this.yPos - Ybar.Value,
                                0
                            )
                        );
                        this.DeleteRedCross();
                    }

                    #endregion

                    else if (sel_ctrl_c != 0)
                    {
                        // StartCacheHistory here and the ContinueHistory call at the end of each
                        // branch bracket the change in the history.
                        this.StartCacheHistory();

                        if (GlobalParams.IsCtrlKeyPressed)
                        {
                            #region Если зажат CTRL

                            bool NeedRecalc = false;
                            CommonControl cc = null;
                            
                            // Ctrl-drop duplicates: each selected control is cloned, the clone
                            // takes over the selection and the original stays where it was.
                            for (int i = sel_ctrl_c - 1; i >= 0; i--)
                            {
                                #region ДублированИе

                                cc = selected_controls[i].Clone();                                
                                cc.Selected = true;
                                selected_controls[i].Selected = false;

                                // The new location is the drag rectangle's corner plus the 2 px
                                // inset and the scroll, snapped to the grid; a rectangle Left of
                                // 48 with Xbar 100 gives Grider(150).
                                this.ElementCreater(cc, 
                                    new Point(GlobalParams.Grider(selected[i].Left + Xbar.Value + 2), GlobalParams.Grider(selected[i].Top + Ybar.Value + 2)),
                                    true, false, false, true
                                );

                                Invalidate(new Rectangle(selected[i].Left, selected[i].Top, selected[i].Right - selected[i].Left, selected[i].Bottom-selected[i].Top));
                                cc.RePainter();

                                // The check stops once one clone needs recalculation.
                                if (!NeedRecalc && Evaluation.DoINeedToBeRecalculated(cc, Evaluation.EquCheckType.EqualsAndDefinitions))
                                {
                                    NeedRecalc = true;
                                }
                            
                                #endregion
                            }

                            // The list is sorted again after the inserts, and recalculation starts
                            // from the index of cc, which after the loop is the clone of
                            // selected_controls[0].
                            this.controls.Sort();

                            #region Перерасчет

                            if (NeedRecalc)
                            {
                                ReCalc(controls.IndexOf(cc));
                            }

                            #endregion

                            SelectControls(CanvasControl.SelectionType.Testing);

                            #region Продолжаем след.запись UnReDo глобальной истории

                            this.ContinueHistory(UnReDoType.ControlAdd);

                            #endregion

                            #endregion
                        }
                        else
                        {
                            #region Если не нажат CTRL

                            /// Начала перемещения элементов
                            this.StartLocationChanging();
                            
                            // Plain drop: each selected control moves to its rectangle, but its Y
                            // must add back the height hidden by collapsed areas above its new
                            // spot, so the loop below merges the drop rectangles into the visible
                            // controls in list order to find that common_delta for each.
                            bool NeedRecalc = false;
                            
                            #region Сортировка

                            {
                                int selected_controls_index = 0;
                                CommonControl not_selected_ctrl = selected_controls[0];

                                int not_selected_control_index = 0;
                                int opered_delta = -1;
                                int common_delta = 0;

                                int not_selected_controls_count = controls.Count;

                                // The walk skips collapsed contents exactly as the press search
                                // does, and stops once every selected control has been placed.
                                while (not_selected_control_index < not_selected_controls_count)
                                {
                                    if (selected_controls_index >= sel_ctrl_c)
                                    {
                                        break;
                                    }
                                    CommonControl not_selected_control = controls[not_selected_control_index];

                                    if (not_selected_control is AreaControl && !((AreaControl)not_selected_control).Single)
                                    {
                                        AreaControl ac = (AreaControl)not_selected_control;
                                        if (opered_delta != -1 && !ac.top)
                                        {
                                            common_delta += ac.Location.Y - opered_delta;
                                            opered_delta = -1;
                                            not_selected_control_index++;
                                            
                                            continue;
                                        }
                                        else if (ac.top && ac.collapsed)
                                        {
                                            opered_delta = ac.Location.Y;
                                        }
                                    }
                                    else if (opered_delta != -1)
                                    {
                                        not_selected_control_index++;

                                        continue;
                                    }

                                    // Only unselected controls serve as landmarks. While the next
                                    // snapped drop rectangle lies above the landmark, or on its
                                    // row and further left, that selected control is placed with
                                    // the current common_delta; the index is stepped back so the
                                    // same landmark is compared with the next rectangle.
                                    if (!not_selected_control.Selected)
                                    {
                                        if (GlobalParams.Grider(selected[selected_controls_index].Top) < not_selected_control.Location.Y - common_delta - this.Ybar.Value ||
                                        (GlobalParams.Grider(selected[selected_controls_index].Top) == not_selected_control.Location.Y - common_delta - this.Ybar.Value &&
                                        GlobalParams.Grider(selected[selected_controls_index].Left) < not_selected_control.Location.X - this.Xbar.Value))
                                        {
                                            this.MoveControlForMouseUp(selected_controls_index++, common_delta, ref NeedRecalc);
                                            not_selected_control_index--;    // не засчитываем элемент, когда не сравниваем
                                        }
                                    }
                                    not_selected_control_index++;
                                }

                                #region Если не нашлось места, куда вставить выделенный элемент, то он вставляется последним

                                // Rectangles below every visible control are placed with the final
                                // common_delta.
                                while (selected_controls_index < sel_ctrl_c)
                                    this.MoveControlForMouseUp(selected_controls_index++, common_delta, ref NeedRecalc);

                                #endregion

                                // The canvas size is adjusted to the last selected control.
                                this.CanvasResizer(selected_controls[sel_ctrl_c-1]);

                                #region Продолжаем след.запись UnReDo глобальной истории

                                this.ContinueHistory(UnReDoType.Control);

                                #endregion

                                #region Завершаем перемещения элементов

                                // StopLocationChanging gets whether recalculation is needed, the
                                // first selected control and its index after the moves.
                                this.StopLocationChanging(NeedRecalc, not_selected_ctrl, this.controls.IndexOf(this.selected_controls[0]));

                                #endregion

                                SelectControls(CanvasControl.SelectionType.Testing);
                                this.Invalidate();
                            }

                            #endregion

                            #endregion
                        }

                        // Group drops leave no current control.
                        current = -1;
                    }
                    else
                    {
                        #region Передвигаем элемент, запомненный current

                        if (GlobalParams.IsCtrlKeyPressed)
                        {
                            #region Если зажат CTRL

                            // Ctrl-drop of a single control: a clone is created at the drop spot,
                            // and the original loses focus and stays.
                            CommonControl cc = controls[current].Clone();
                            controls[current].Focused = false;
                            controls[current].RePainter();

                            this.ElementCreater(cc, new Point(GlobalParams.Grider(selected[0].Left + Xbar.Value + 2), GlobalParams.Grider(selected[0].Top + Ybar.Value + 2)), true, true, true, true);
                            Invalidate(new Rectangle(selected[0].Left, selected[0].Top, selected[0].Right - selected[0].Left, selected[0].Bottom - selected[0].Top));
                            cc.RePainter();

                            // Recalculation, when the clone needs it, starts at index current.
                            if (Evaluation.DoINeedToBeRecalculated(cc, Evaluation.EquCheckType.EqualsAndDefinitions))
                            {
                                ReCalc(current);
                            }                           

                            #endregion
                        }
                        else
                        {
                            #region Если не нажат CTRL

                            /// Следующая секция реагирует по разному на перетаскивание для текстового элемента и областного
                            /// Перетаскивание элемента без разницы между концом и началом элемента
                            /// Перетаскивание областного элемента (а конкретно "Начала области") будет синхронизировать его по вертикали с левым краем холста
                            
                            /// Начала перемещения элемента
                            this.StartLocationChanging();

                            /// Рассматриваем элемент
                            CommonControl parent = controls[current];

                            // Если измененный оказался на прежнем месте, то ни утяжеления, ни каких-то лишних телодвижений не требуетст
                            if (!(parent.Location.X == GlobalParams.Grider(selected[0].Left + Xbar.Value + 2) &&
                                  parent.Location.Y - currentDelta == GlobalParams.Grider(selected[0].Top + Ybar.Value + 2)))
                            {
                                // Reached only when the snapped drop differs from where the
                                // control is drawn. Area controls take X = Xbar.Value, so only
                                // their Y follows the drop, while other controls snap both
                                // coordinates; currentDelta is added back to Y because the
                                // rectangle was measured where the control was drawn.
                                if (parent is AreaControl)
                                {
                                    parent.Location = new Point(Xbar.Value, GlobalParams.Grider(selected[0].Top + currentDelta + Ybar.Value + 2));
                                }
                                else
                                {
                                    parent.Location = new Point(GlobalParams.Grider(selected[0].Left + Xbar.Value + 2), GlobalParams.Grider(selected[0].Top + currentDelta + Ybar.Value + 2));
                                }
                            
                                /// Завершаем перемещение и перерассчитываем документ
                                StopLocationChanging(Evaluation.DoINeedToBeRecalculated(parent, Evaluation.EquCheckType.EqualsAndDefinitions), parent, this.current);

                                // The move may reorder the list, so current is looked up again by
                                // reference before the canvas is resized.
                                current = controls.IndexOf(parent);
                                this.CanvasResizer(controls[current]);
                            }

                            /// Изменим `Invalidate` в соответствии с разницей между областным и сточным элементами
                            Invalidate(new Rectangle(selected[0].Left, selected[0].Top - currentDelta, selected[0].Right - selected[0].Left, selected[0].Bottom - selected[0].Top + currentDelta));

                            #endregion
                        }

                        #endregion
                    }

                    // Ends the pick-up for every drop branch.
                    this.IsPickedUp = false;

                    #endregion
                }
                else if (this.flag)
                {
                    #region Selecting

                    // Ending the band clears flag and repaints its area to erase the outline.
                    this.flag = false;

                    Invalidate(
                        new Rectangle(rc.Left, rc.Top, 
                            rc.Right - rc.Left, 
                            rc.Bottom - rc.Top)
                    );
                  
                    #endregion
                }
                else if (this.current != -1)
                {
                    #region Перенесли элемент куда надо

                    // A Ctrl-click without a drag toggles the control's selection and releases
                    // current; a plain release is passed on to the pressed control.
                    if (GlobalParams.IsCtrlKeyPressed)
                    {
                        controls[current].Selected = !controls[current].Selected;
                        this.SelectControls(CanvasControl.SelectionType.Testing);

                        this.current = -1;
                        Invalidate(new Rectangle((MousePlace.X) - Xbar.Value, (MousePlace.Y) - Ybar.Value, gridSize, gridSize));
                    }
                    else
                    {
                        controls[current].OnMouseUp(e);
                    }

                    #endregion
                }

                #endregion
            }

            this.PageStatusManager(false);
            // Raises MouseUp, as OnMouseDown and OnMouseMove raise theirs: the host offers a
            // region's context menu on it.
            base.OnMouseUp(e);
        }

        /// <summary>Перемещает выбранный элемент при выполнении `MouseUp`</summary>
        private void MoveControlForMouseUp(int j, int commonDelta, ref bool NeedFullReCalc)
        {
            // Places selected_controls[j] using drop rectangle selected[j]. NeedFullReCalc is only
            // ever set to true here, and once true the check is skipped. Area controls take X =
            // Xbar.Value, others the snapped rectangle X; Y adds commonDelta, scroll and the 2 px
            // inset, so Top 48, Ybar 100 and commonDelta 200 give Grider(350).
            CommonControl parent = selected_controls[j];
            
            //перерасчет нужен!!!
            if (!NeedFullReCalc && Evaluation.DoINeedToBeRecalculated(parent, Evaluation.EquCheckType.EqualsAndDefinitions))
            {
                NeedFullReCalc = true;
            }

            if (parent is AreaControl)
            {
                parent.Location = new Point(Xbar.Value, GlobalParams.Grider(selected[j].Top + commonDelta + Ybar.Value + 2));
            }
            else
            {
                parent.Location = new Point(GlobalParams.Grider(selected[j].Left + Xbar.Value + 2), GlobalParams.Grider(selected[j].Top + commonDelta + Ybar.Value + 2));
            }
        }

        /// <summary>Подготовит выделенные области для перемещения</summary>
        private void PreSelect(CommonControl control, Point e)
        {
            // Builds one screen-pixel drag rectangle, inset 2 px, for each selected control not
            // hidden in a collapsed area, in list order, using the same collapsed-area walk as the
            // press search. At least one selected control is required, since selected_controls_c -
            // 1 indexes the array.
            int selected_controls_c = selected_controls.Count;
            
            selected = new RECT[selected_controls_c];

            // inner_borders starts as the pressed control's bounds and grows to take in every
            // rectangle.
            RECT inner_borders = new RECT(); // внутренние рамки фигуры
            inner_borders.Left = control.Location.X;
            inner_borders.Top = control.Location.Y;
            inner_borders.Right = inner_borders.Left + control.Size.Width;
            inner_borders.Bottom = inner_borders.Top + control.Size.Height;


            int i = 0, k = 0, delta = -1, commonDelta = 0;
            int controlCount = controls.Count;
            CommonControl c;
            for (; i < controlCount; i++)
            {
                c = controls[i];
                if (c is AreaControl && !((AreaControl)c).Single)
                {
                    AreaControl ac = (AreaControl)c;
                    if (delta != -1 && !ac.top)
                    {
                        commonDelta += ac.Location.Y - delta;
                        delta = -1;
                        continue;
                    }
                    else if (ac.top && ac.collapsed)
                    {
                        delta = ac.Location.Y;
                    }
                }
                else if (delta != -1)
                {
                    continue;
                }

                if (controls[i].Selected)
                {
                    selected[k] = new RECT();
                    selected[k].Left = c.Location.X - Xbar.Value + 2;
                    selected[k].Right = c.Location.X - Xbar.Value + c.Size.Width - 2;
                    selected[k].Top = c.Location.Y - commonDelta - Ybar.Value + 2;
                    selected[k].Bottom = c.Location.Y - commonDelta - Ybar.Value + c.Size.Height - 2;

                    if (selected[k].Left < inner_borders.Left)
                    {
                        inner_borders.Left = selected[k].Left;
                    }
                    if (selected[k].Right > inner_borders.Right)
                    {
                        inner_borders.Right = selected[k].Right;
                    }
                    if (selected[k].Top < inner_borders.Top)
                    {
                        inner_borders.Top = selected[k].Top;
                    }
                    if (selected[k].Bottom > inner_borders.Bottom)
                    {
                        inner_borders.Bottom = selected[k].Bottom;
                    }
                    k++;
                }
            }

            // vid1 is the grab offset from the last rectangle, which OnMouseMove moves, and vid2
            // the offset from inner_borders, which limits the group's left and top.
            vid1.X = e.X - selected[selected_controls_c - 1].Left - Xbar.Value;
            vid1.Y = e.Y - selected[selected_controls_c - 1].Top - Ybar.Value;

            vid2.X = e.X - inner_borders.Left - Xbar.Value;
            vid2.Y = e.Y - inner_borders.Top - Ybar.Value;
        }

        private void sur_timer_Tick(object sender, EventArgs e)
        {
            // Each tick repaints one grid row and steps down by gridSize, wrapping to the top once
            // past the canvas height.
            if (sur_y > this.CanvasSize.Height)
            {
                sur_y = 0;
            }
            this.Invalidate(new Rectangle(0, sur_y, this.CanvasSize.Width, gridSize));
            sur_y += gridSize;
        }
        private void sur_paint(PaintEventArgs e)
        {
            // Brushes and the random source are made once, on the first call, with sur_random as
            // the guard.
            if (sur_random == null)
            {
                sur_brush = null;
                sur_brushG = new SolidBrush(Color.DarkGreen);
                sur_brushB = new SolidBrush(Color.Black);
                sur_brushR = new SolidBrush(Color.Red);
                sur_brushY = new SolidBrush(Color.Yellow);
                sur_random = new Random();
            }
            // Fills every grid column along the row at sur_y, going one cell past the width so the
            // right edge is covered.
            for (int i = 0; i < this.CanvasSize.Width + gridSize; i += gridSize)
            {
                #region Условия попадания красной надписи на определённые участки холста значит делаем её красной

                // Cells listed here are red; this test comes first, so they win over the yellow
                // block.
                if (
                           sur_y == gridSize * 4 && i == gridSize * 4
                        || sur_y == gridSize * 4 && i == gridSize * 8
                     || sur_y == gridSize * 5 && i == gridSize * 3
                        || sur_y == gridSize * 5 && i == gridSize * 5
                     || sur_y == gridSize * 5 && i == gridSize * 7
                        || sur_y == gridSize * 5 && i == gridSize * 9
                     || sur_y == gridSize * 6 && i == gridSize * 4
                        || sur_y == gridSize * 6 && i == gridSize * 8
                     || sur_y == gridSize * 8 && i == gridSize * 3
                        || sur_y == gridSize * 8 && i == gridSize * 9
                     || sur_y == gridSize * 9 && i == gridSize * 4
                        || sur_y == gridSize * 9 && i == gridSize * 8
                     || sur_y == gridSize * 10 && i == gridSize * 5
                        || sur_y == gridSize * 10 && i == gridSize * 6
                     || sur_y == gridSize * 10 && i == gridSize * 7

                   ) { sur_brush = sur_brushR; }

                #endregion

                #region Оформление рамки

                else if (
                              !(sur_y == gridSize * 3 && (i == gridSize * 2 || i == gridSize * 10))
                           && !(sur_y == gridSize * 11 && (i == gridSize * 2 || i == gridSize * 10))
                           && (sur_y >= gridSize * 3 && sur_y <= gridSize * 11 && i >= gridSize * 2 && i <= gridSize * 10)
                        )
                {
                    // Yellow fills the block of rows 3 to 11 and columns 2 to 10, counted in grid
                    // cells, except its four corner cells.
                    sur_brush = sur_brushY;
                }

                #endregion

                else
                {
                    // Every other cell is dark green or black at random, chosen again on each
                    // repaint.
                    if (sur_random.Next(2) == 0)
                    {
                        sur_brush = sur_brushG;                 
                    }
                    else
                    {
                        sur_brush = sur_brushB;
                    }
                }
                // The cell spans the clip rectangle vertically, so only the invalidated row is
                // painted.
                e.Graphics.FillRectangle(sur_brush, new Rectangle(i, e.ClipRectangle.Y, i + gridSize, e.ClipRectangle.Height));
            }
        }

        private void ControlPaint(CommonControl control, PaintEventArgs args)
        {
            // A control whose painting throws is reported with the error texts and removed from
            // the list, so later paints do not reach it again; current is reset and the whole
            // canvas repainted.
            try
            {
                control.OnPaint(args);
            } catch ( Exception ex )
            {
                MessageBox.Show( EvaluationException.GetErrorText(Errors.ControlCanNotBeDisplayed) + "\n" + ex.Message + "\n" + EvaluationException.GetErrorText(Errors.RestorationStarted) );
                this.controls.RemoveAt( this.controls.IndexOf( control ) );
                current = -1;
                Invalidate();
                HideDynamicAssistance();
            }
        }
    }
}

/*
 * Turns a command string from outside the canvas into an action on the page: a replayed click, a
 * formula built from text, a jump to the next or previous element, scrolling, undo or redo, a
 * followed link, a new region, text or picture, an alignment, a calculation result placed below
 * its formula, or a character handed to the element being edited. The method reads and changes
 * shared canvas state: the controls list, the current index (-1 when no element is being edited),
 * selected_controls, the grid cursor MousePlace and the Xbar and Ybar scroll offsets. Tests run in
 * a fixed order, so a string caught by an earlier test never reaches a later one. Editing commands
 * that do not return early end with DoINeedToDeleteElement on the current element.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Text;
using TalviMex.Manager;
using TalviMex.Math;
using System.Runtime.InteropServices;

namespace TalviMex.Control
{
    #region CanvasControl main class
    public sealed partial class CanvasControl : System.Windows.Forms.Control
    {
        #region Realisation of external insertions at current position
        /// <summary>
        /// Single entry point for every command string: value is a keyword such as TAB, PASTE or
        /// INSERTTEXT, a keyword followed by fields after a '|', or a typed character. Read-only
        /// pages stop at the edit branch unless the value is COPY or one of the arrow keywords.
        /// value must not be null, since StartsWith is called on it at once and would throw
        /// NullReferenceException.
        /// </summary>
        public void ParseInsertString(string value)
        {
            // A value of the form mouse|X|Y is replayed as a left click at (X, Y): mouse|120|48
            // gives a press and a release at 120, 48. Fields after the third are ignored. A
            // missing field throws IndexOutOfRangeException and a non-numeric one FormatException,
            // and neither is caught in this method.
            if (value.StartsWith("mouse|"))
            {
                string[] temp = value.Split('|');
                int itemp1 = Convert.ToInt32(temp[1]);
                int itemp2 = Convert.ToInt32(temp[2]);
                // Press and release are both sent, in that order, so the canvas sees a complete
                // click; the navigation branches below send the same pair.
                this.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, itemp1, itemp2, 0));
                this.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, itemp1, itemp2, 0));
            }
            else
            {
                // While the completion list is open, ENTER (sent by Ctrl+Space) and TAB (sent by a
                // double click on the list) put its highlighted item in place of the name typed;
                // Ctrl+Space with nothing to take closes the list.
                if (vl.Visible && (value == "TAB" || value == "ENTER"))
                {
                    // AcceptDynamicAssistanceItem returns true once it has placed an item, and
                    // then nothing else runs. When it takes nothing, TAB goes on to the forward
                    // navigation below, while ENTER stops at the next step.
                    if (AcceptDynamicAssistanceItem())
                        return;
                    if (value == "ENTER")
                    {
                        // Hiding the list and returning keeps this ENTER from also being handled
                        // as a line break or as the end of editing further down.
                        HideDynamicAssistance();
                        return;
                    }
                }
                // insert|text builds a formula from text at the grid cursor. Only the field after
                // the first '|' is used, so insert|a+b uses a+b and anything after a second '|' is
                // dropped. This branch runs on read-only pages too, because no page-state test
                // comes before it.
                if (value.StartsWith("insert|"))
                {
                    bool created = false;
                    // Any exception in parsing, creation or setup is swallowed; the catch then
                    // takes the half-built formula out of controls if one was added.
                    try
                    {
                        string val = value.Split('|')[1];
                        // The text is parsed before any element exists, so a parse exception
                        // leaves created false and the catch removes nothing.
                        Term[] imgs = Converter.ToTerms(val);
                        MathControl tempMath = new MathControl();
                        // The element is created first, so that current points to it. The catch
                        // below relies on this to remove it when its setup fails.
                        this.ElementCreater(tempMath, new Point(MousePlace.X, MousePlace.Y), true, true, true, true);
                        // created is set only once ElementCreater has returned, so the catch
                        // removes an element only when this call added one and current still
                        // points to it.
                        created = true;
                        tempMath.Terms = imgs;
                        // The caret goes to the end of the formula: watch[0] is the index of the
                        // last term, and watch[1] the last character of that term when it is an
                        // operand, else 0. For the terms x, +, ab the caret becomes {2, 1}. An
                        // empty term array makes imgs.Length - 1 equal -1, the index throws, and
                        // the catch removes the new element.
                        tempMath.watch[0] = imgs.Length - 1;
                        tempMath.watch[1] = (imgs[imgs.Length - 1].Type == TermType.Operand) ? imgs[imgs.Length - 1].Text.Length - 1 : 0;
                        // Action is called with an empty string once Terms and watch have been set
                        // directly; the formula paste further down does the same steps in the same
                        // order.
                        tempMath.Action("");
                    }
                    catch { if (created && this.current != -1) controls.RemoveAt(this.current); }
                }
                else
                {
                    // Forward navigation: TAB or a tab character always, and DOWN only on a
                    // read-only page or while an element is being edited. On an editable page with
                    // no current element, DOWN instead moves the free grid cursor further down.
                    if (value == "TAB" || value == "\t" || ((this.pageState == CanvasEditStatus.ReadOnly || this.current != -1) && value == "DOWN"))
                    {
                        if (controls.Count > 0)
                        {
                            // next_index starts at 0, so when no later element qualifies the jump
                            // wraps to the first element. The search begins just after current, or
                            // at 0 when current is -1, and skips text elements whose whole text is
                            // the bullet ●. For controls [A, ●, B] with current 0 the target is
                            // index 2; with current 2 it wraps to 0.
                            int next_index = 0;
                            for (int i = this.current + 1; i < controls.Count; i++)
                            {
                                if (controls[i] is TextControl && ((TextControl)controls[i]).Text == "●")
                                    continue;
                                else
                                {
                                    next_index = i;
                                    break;
                                }
                            }

                            // Canvas coordinates become view coordinates by subtracting the scroll
                            // offsets, and gridSize / 2 + 1 moves the point inside the element
                            // rather than onto its corner. With Location (200, 300), Xbar.Value
                            // 100, Ybar.Value 240 and gridSize 16, the click lands at (109, 69).
                            int X = controls[next_index].Location.X - Xbar.Value + gridSize / 2 + 1;
                            int Y = controls[next_index].Location.Y - Ybar.Value + gridSize / 2 + 1;
                            // The replayed press at (X, Y) is what makes the target the current
                            // element; the release is reported with the middle button.
                            OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, X, Y, 0));
                            OnMouseUp(new MouseEventArgs(MouseButtons.Middle, 1, X, Y, 0));

                            // If the replayed click left no element current, there is no size to
                            // test and scrolling is skipped.
                            if (current == -1)
                                return;

                            // Scrolling happens only when the element starts left of the view or
                            // its right edge passes CanvasSize.Width. The offset grows by X, the
                            // element's view X, so its left edge lands gridSize / 2 + 1 pixels
                            // left of the view edge; with gridSize 16 that is 9 pixels.
                            if ((X < 0) || ((X + controls[this.current].Size.Width) > CanvasSize.Width))
                                Xbar.Value += X;

                            // The same rule applies vertically. With the numbers above, if the
                            // element overflows the bottom, Ybar.Value goes from 240 to 309, so an
                            // element whose top is at 300 starts 9 pixels above the view.
                            if ((Y < 0) || ((Y + controls[this.current].Size.Height) > CanvasSize.Height))
                                Ybar.Value += Y;
                        }
                    }
                    else if (value == "BTAB" || value == "\t" || ((this.pageState == CanvasEditStatus.ReadOnly || this.current != -1) && value == "UP"))
                    {
                        if (controls.Count > 0)
                        {
                            // next_index starts at the last index, so a search that finds nothing
                            // wraps to the last element. When current is -1 or 0 the loop starts
                            // below zero and does not run, and the jump goes straight to the last
                            // element.
                            int next_index = controls.Count - 1;
                            for (int i = this.current - 1; i >= 0; i--)
                            {
                                if (controls[i] is TextControl && ((TextControl)controls[i]).Text == "●")
                                    continue;
                                else
                                {
                                    next_index = i;
                                    break;
                                }
                            }

                            int X = controls[next_index].Location.X - Xbar.Value + gridSize / 2 + 1;
                            int Y = controls[next_index].Location.Y - Ybar.Value + gridSize / 2 + 1;
                            OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, X, Y, 0));
                            OnMouseUp(new MouseEventArgs(MouseButtons.Middle, 1, X, Y, 0));

                            // As in the forward case, no current element after the click means no
                            // scrolling, and the overflow tests below move each offset by the
                            // element's view position.
                            if (current == -1)
                                return;

                            if ((X < 0) || ((X + controls[this.current].Size.Width) > CanvasSize.Width))
                                Xbar.Value += X;

                            if ((Y < 0) || ((Y + controls[this.current].Size.Height) > CanvasSize.Height))
                                Ybar.Value += Y;
                        }
                    }
                    else if (value == "PAGEUP")
                    {
                        // PAGEUP compares with the raw LargeChange but steps by the value passed
                        // through GlobalParams.Grider, and clamps to 0 when a full page up would
                        // go negative. With Value 100 and LargeChange 300 the offset becomes 0.
                        if (Ybar.Value - Ybar.LargeChange >= 0)
                            Ybar.Value -= GlobalParams.Grider(Ybar.LargeChange);
                        else
                            Ybar.Value = 0;
                    }
                    else if (value == "PAGEDOWN")
                    {
                        // Maximum - LargeChange is the largest offset at which a full page still
                        // fits. With Maximum 1000, LargeChange 300 and Value 500, 800 is over 700,
                        // so Value becomes GlobalParams.Grider(700); with Value 300 it steps to
                        // 300 plus GlobalParams.Grider(300).
                        if (Ybar.Value + Ybar.LargeChange <= Ybar.Maximum - Ybar.LargeChange)
                            Ybar.Value += GlobalParams.Grider(Ybar.LargeChange);
                        else
                            Ybar.Value = GlobalParams.Grider(Ybar.Maximum - Ybar.LargeChange);
                    }
                    else if (value == "HOME")
                    {
                        // HOME sets the vertical offset to 0 and END sets it to Maximum -
                        // LargeChange, the last full page; neither touches the horizontal offset.
                        Ybar.Value = 0;
                    }
                    else if (value == "END")
                    {
                        Ybar.Value = Ybar.Maximum - Ybar.LargeChange;
                    }
                    else
                    {
                        // On a read-only page ENTER only follows a link on the current text
                        // element. Non-text elements and texts with a null link do nothing, and
                        // since ENTER is not in the read-only list of the edit branch below,
                        // nothing more happens.
                        if (pageState == CanvasEditStatus.ReadOnly && (value == "ENTER" || value == "\r"))
                        {
                            if ((this.current != -1) && (controls[this.current] is TextControl))
                            {
                                if (((TextControl)this.controls[this.current]).link != null)     //Если ссылка есть
                                {
                                    this.controls[this.current].LinkClick();
                                }
                            }
                        }
                        else
                        {
                            // On a read-only page BACK returns to backFile when it is not empty.
                            // With an empty backFile the value falls through, and since BACK is
                            // not in the read-only list below it then has no effect.
                            if (pageState == CanvasEditStatus.ReadOnly && (value == "BACK" || value == "\b"))
                            {
                                if (this.backFile != "")
                                {
                                    LinkOpener(this.backFile);
                                    return;
                                }
                            }
                            else
                            {
                                // UNDO, REDO and MBH return at once, so they skip the check on the
                                // current element at the end of the edit branch. They run on
                                // read-only pages too, because only ENTER and BACK are caught
                                // before them there.
                                if (value == "UNDO")
                                {
                                    UnDo();
                                    return;
                                }
                                    else
                                    {
                                    if (value == "REDO")
                                    {
                                        ReDo();
                                        return;
                                    }
                                    else
                                    {
                                        if (value == "MBH")
                                        {
                                            // MBH opens homeFile through LinkOpener, the same call
                                            // that BACK uses with backFile.
                                            LinkOpener(homeFile);
                                            return;
                                        }
                                    }
                                }
                            }
                        }

                        // Escape first cancels a pick-up in progress: IsPickedUp and mousedown are
                        // cleared and the rectangles held in selected are invalidated so those
                        // areas are redrawn. Without a pick-up it drops an existing selection.
                        // Escape with neither does nothing.
                        if (value == "\x1b")
                        {
                            if (this.IsPickedUp)
                            {
                                this.IsPickedUp = false;
                                this.mousedown = false;
                                for (int i = selected_controls.Count - 1; i >= 0; i--)
                                    this.Invalidate(new Rectangle(selected[i].Left, selected[i].Top, selected[i].Right - selected[i].Left, selected[i].Bottom - selected[i].Top));
                            }
                            else
                            {
                                if (selected_controls.Count > 0)
                                {
                                    // current is set to -1 before SelectControls clears the
                                    // selection, so no element stays in editing once the selection
                                    // is gone.
                                    current = -1;
                                    SelectControls(CanvasControl.SelectionType.None);
                                }
                            }
                        }
                        else
                        {
                            // Editing commands need an editable page. A read-only page lets
                            // through only COPY and the arrow keywords, which copy or move without
                            // changing content; plain LEFT and RIGHT on a read-only page with
                            // nothing edited still move the free grid cursor.
                            if ((pageState != CanvasEditStatus.ReadOnly) || (value == "COPY") || (value == "UP") || (value == "DOWN") || (value == "RIGHT") || (value == "LEFT") || (value == "CRIGHT") || (value == "CLEFT") || (value == "SRIGHT") || (value == "SLEFT"))
                            {
                                // With no element being edited, one of { } ) # or a double quote
                                // opens a new text element through Insert with INSERTTEXT. This
                                // method does not forward the typed character itself.
                                if (current == -1 && (value == "{" || value == "}" || value == ")" || value == "#" || value == "\""))
                                {
                                    Insert("INSERTTEXT");  //Для удобства можно сразу вставить текст
                                    return;
                                }

                                // BOLD, ITALIC and UNDERLINE toggle the style of the text being
                                // edited, or of each selected text; the changes to a selection
                                // form one undo step. Other regions have no such style.
                                if (value == "BOLD" || value == "ITALIC" || value == "UNDERLINE")
                                {
                                    // targets is the current element alone while editing,
                                    // otherwise every selected element. Elements that are not text
                                    // are skipped, so a selection with no text changes nothing but
                                    // still records a history step.
                                    CommonControl[] targets = current != -1 ? new CommonControl[] { controls[current] } : selected_controls.ToArray();
                                    if (current == -1)
                                        this.StartCacheHistory();
                                    foreach (CommonControl target in targets)
                                    {
                                        TextControl text = target as TextControl;
                                        if (text == null)
                                            continue;
                                        if (value == "BOLD")
                                            text.Bold = !text.Bold;
                                        else if (value == "ITALIC")
                                            text.Italic = !text.Italic;
                                        else
                                            text.Underline = !text.Underline;
                                        // PrePainter runs before RePainter after each toggle, the
                                        // same order every element in this method gets after a
                                        // change.
                                        text.PrePainter();
                                        text.RePainter();
                                    }
                                    // StartCacheHistory and ContinueHistory are guarded by the
                                    // same current == -1 test and nothing in the loop assigns
                                    // current, so the two calls come as a pair.
                                    if (current == -1)
                                        this.ContinueHistory(UnReDoType.Control);
                                    return;
                                }

                                if (value == "MB")
                                {
                                    // MB opens contents.sm in the book folder under
                                    // GlobalParams.ApplicationPath, joined with the platform's
                                    // directory separator. It does not return, so the check on the
                                    // current element at the end still runs.
                                    LinkOpener(GlobalParams.ApplicationPath + "book" + Path.DirectorySeparatorChar + "contents.sm");
                                }
                                else
                                {
                                    //ограничение на вставку Plot в случае, если выделен не Plot:
                                    if (value.StartsWith("PLOT"))
                                    {
                                        // A PLOT command while a non-plot element is being edited
                                        // is dropped. With nothing being edited only PLOT3|0 and
                                        // PLOT3|1 pass, and these create a new plot further down;
                                        // any other PLOT value needs a current plot element, to
                                        // which it is later handed through Action.
                                        if (current != -1 && !(controls[this.current] is PlotControl))
                                            return;
                                        if (current == -1 && value != "PLOT3|0" && value != "PLOT3|1")
                                            return;
                                    }
                                    
                                    // SELECTALL selects every element only when nothing is being
                                    // edited. With a current element and no selection it reaches
                                    // the branch further down that selects the content of that
                                    // element.
                                    if ((value == "SELECTALL") && current == -1)
                                    {
                                        SelectControls(CanvasControl.SelectionType.All);
                                    }
                                    // Вставка элементов в рабочую область    
                                    else if (value == "INSERTAREA")
                                    {
                                        // Insertion commands run when nothing is being edited or
                                        // when a selection exists; while an element is being
                                        // edited with nothing selected, the command is ignored.
                                        // Both outcomes return, skipping the check at the end.
                                        // INSERTSEPARATOR, INSERTTEXT and INSERTPICTURE use the
                                        // same condition.
                                        if (current == -1 || selected_controls.Count > 0)
                                        {
                                            this.StartCacheHistory();
                                            // An area is a pair of bars: the first, with collapsed
                                            // false and top true, at the cursor row; the second 50
                                            // pixels lower. Both span CanvasSize.Width at height
                                            // GlobalParams.ScreenFactorAccept(17) and start at
                                            // Xbar.Value, the left edge of the view in canvas
                                            // coordinates. With MousePlace.Y 160 the bars start at
                                            // 160 and 210.
                                            AreaControl temp = new AreaControl();
                                            temp.collapsed = false;
                                            temp.top = true;
                                            temp.Size = new Size(CanvasSize.Width, GlobalParams.ScreenFactorAccept(17));
                                            this.ElementCreater(temp, new Point(this.Xbar.Value, this.MousePlace.Y), true, true, true, true);

                                            AreaControl temp2 = new AreaControl();
                                            temp2.Size = new Size(CanvasSize.Width, GlobalParams.ScreenFactorAccept(17));
                                            this.ElementCreater(temp2, new Point(this.Xbar.Value, this.MousePlace.Y + 50), true, true, true, true);

                                            temp.RePainter();
                                            temp2.RePainter();
                                            // StartCacheHistory and ContinueHistory with
                                            // ControlAdd wrap both creations, so the pair is
                                            // recorded as one history step.
                                            this.ContinueHistory(UnReDoType.ControlAdd);
                                        }
                                        return;
                                    }
                                    else
                                    {
                                        if (value == "INSERTSEPARATOR")
                                        {
                                            if (current == -1 || selected_controls.Count > 0)
                                            {
                                                // A separator is a single region bar (Single: it
                                                // opens and closes no area). Unlike INSERTAREA, it is
                                                // not wrapped in a cached history step.
                                                AreaControl temp = new AreaControl();
                                                temp.Single = true;
                                                temp.Size = new Size(CanvasSize.Width, GlobalParams.ScreenFactorAccept(17));
                                                this.ElementCreater(temp, new Point(this.Xbar.Value, this.MousePlace.Y), true, true, true, true);
                                                temp.RePainter();
                                            }
                                            return;
                                        }
                                        else
                                        {
                                            if (value == "INSERTTEXT")
                                            {
                                                // INSERTTEXT places an empty text element at the
                                                // grid cursor, paints it, passes it to CanvasResizer
                                                // and then scrolls the view to bring it into sight.
                                                if (current == -1 || selected_controls.Count > 0)
                                                {
                                                    TextControl tc = new TextControl();
                                                    tc.Text = "";
                                                    this.ElementCreater(tc, new Point(MousePlace.X, MousePlace.Y), true, true, true, true);
                                                    tc.PrePainter();
                                                    tc.RePainter();
                                                    CanvasResizer(tc);
                                                    ScrollControlToScreenBoundsSmooth(tc);
                                                }
                                                return;
                                            }
                                            else
                                            {
                                                if (value == "INSERTPICTURE")
                                                {
                                                    if (current == -1 || selected_controls.Count > 0)
                                                    {
                                                        // INSERTPICTURE takes the same steps as INSERTTEXT
                                                        // with an empty picture element and no image loaded.
                                                        PictureControl pc = new PictureControl();
                                                        this.ElementCreater(pc, new Point(MousePlace.X, MousePlace.Y), true, true, true, true);
                                                        pc.PrePainter();
                                                        pc.RePainter();
                                                        CanvasResizer(pc);
                                                        ScrollControlToScreenBoundsSmooth(pc);
                                                    }
                                                    return;
                                                }
                                                else
                                                {
                                                    if (value.StartsWith("INSERTPICB|"))
                                                    {
                                                        try
                                                        {
                                                            // INSERTPICB| is 11 characters, so Remove(0, 11)
                                                            // leaves the path: INSERTPICB|pic.png gives pic.png.
                                                            // Unlike Split, this keeps any '|' that is part of
                                                            // the path.
                                                            string temp_path = value.Remove(0, 11);
                                                            PictureControl pc = new PictureControl();
                                                            this.ElementCreater(pc, new Point(MousePlace.X, MousePlace.Y), true, true, true, true);
                                                            // LoadImage runs after the element has been created;
                                                            // an error from loading or painting is shown in a
                                                            // message box and the command returns.
                                                            pc.LoadImage(temp_path);
                                                            pc.PrePainter();
                                                            pc.RePainter();
                                                            CanvasResizer(pc);
                                                            ScrollControlToScreenBoundsSmooth(pc);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            MessageBox.Show(ex.Message);
                                                        }
                                                        return;
                                                    }
                                                    else
                                                    {
                                                        //Выравнивание по вертикали
                                                        if (value.StartsWith("ALIGNV"))
                                                        {
                                                            // gmin and gmax start at the extreme int values, so
                                                            // the first selected element sets both. With an
                                                            // empty selection they stay there; their sum is -1,
                                                            // halved to 0 by integer division, and no element
                                                            // moves.
                                                            int gmin = int.MaxValue;
                                                            int gmax = int.MinValue;

                                                            //Поиск границ
                                                            for (int i = this.selected_controls.Count - 1; i >= 0; i--)
                                                            {
                                                                if (this.selected_controls[i].Location.Y < gmin)
                                                                    gmin = this.selected_controls[i].Location.Y;
                                                                if (this.selected_controls[i].Location.Y > gmax)
                                                                    gmax = this.selected_controls[i].Location.Y;
                                                            }

                                                            // All selected elements move to the grid-snapped
                                                            // midpoint of their extreme tops. For example, tops
                                                            // at 40 and 100 give GlobalParams.Grider(70).
                                                            int gtemp = GlobalParams.Grider((gmin + gmax) / 2);

                                                            // The moves run between StartLocationChanging and
                                                            // StopLocationChanging, and that pair sits inside
                                                            // StartCacheHistory and ContinueHistory, so the
                                                            // whole alignment is recorded as one Control history
                                                            // step.
                                                            this.StartCacheHistory();
                                                            this.StartLocationChanging();

                                                            for (int i = this.selected_controls.Count - 1; i >= 0; i--)
                                                                this.selected_controls[i].Location = new Point(this.selected_controls[i].Location.X, gtemp);

                                                            this.StopLocationChanging(false, null, -1);

                                                            this.ContinueHistory(UnReDoType.Control);

                                                            return;
                                                        }
                                                        else
                                                        {
                                                            //Выравнивание по горизонтали
                                                            if (value.StartsWith("ALIGNH"))
                                                            {
                                                                // Horizontal alignment repeats the vertical steps on
                                                                // Location.X; each element keeps its own Y.
                                                                int gmin = int.MaxValue;
                                                                int gmax = int.MinValue;

                                                                //Поиск границ
                                                                for (int i = this.selected_controls.Count - 1; i >= 0; i--)
                                                                {
                                                                    if (this.selected_controls[i].Location.X < gmin)
                                                                        gmin = this.selected_controls[i].Location.X;
                                                                    if (this.selected_controls[i].Location.X > gmax)
                                                                        gmax = this.selected_controls[i].Location.X;
                                                                }

                                                                // Same midpoint rule applied to left edges. For
                                                                // example, X at 20 and 60 gives GlobalParams.Grider(40).
                                                                int gtemp = GlobalParams.Grider((gmin + gmax) / 2);

                                                                this.StartCacheHistory();
                                                                this.StartLocationChanging();

                                                                for (int i = this.selected_controls.Count - 1; i >= 0; i--)
                                                                    this.selected_controls[i].Location = new Point(gtemp, this.selected_controls[i].Location.Y);

                                                                this.StopLocationChanging(false, null, -1);

                                                                this.ContinueHistory(UnReDoType.Control);

                                                                return;
                                                            }
                                                            else
                                                            {

                                                                // TOGREEK replaces the character at the caret of a
                                                                // formula, or the one before the caret of a text,
                                                                // with what ToGreek returns for it. Any exception,
                                                                // including the one from indexing controls with
                                                                // current -1 when nothing is being edited, is shown
                                                                // in a message box, and the command returns.
                                                                if (value.StartsWith("TOGREEK"))
                                                                {
                                                                    try
                                                                    {
                                                                        if ((controls[current] is MathControl) || (controls[current] is PlotControl))
                                                                        {
                                                                            // A plot is edited through its math member, so
                                                                            // formulas and plots share the same caret handling.
                                                                            MathControl mtmp = (controls[current] is MathControl) ? ((MathControl)controls[current]) : ((PlotControl)controls[current]).math;
                                                                            // The caret must name an operand term and a
                                                                            // character inside it: watch[1] indexes the
                                                                            // character itself, not the gap before it. For a
                                                                            // term ab with watch[1] equal to 1, the b is the
                                                                            // character replaced.
                                                                            if ((mtmp.watch[0] >= 0) && (mtmp.watch[0] < mtmp.Terms.Length) && (mtmp.Terms[mtmp.watch[0]].Type == TermType.Operand) && (mtmp.watch[1] > -1) && (mtmp.watch[1] < mtmp.Terms[mtmp.watch[0]].Text.Length))
                                                                            {
                                                                                // Insert puts the converted character before the old
                                                                                // one, which shifts the old one a place right, and
                                                                                // Remove(watch[1] + 1, 1) takes it out. For ab and
                                                                                // watch[1] 1: a, new character, b after Insert, then
                                                                                // a and the new character after Remove. A
                                                                                // one-character result keeps the term's length.
                                                                                mtmp.Terms[mtmp.watch[0]].Text = mtmp.Terms[mtmp.watch[0]].Text.Insert(mtmp.watch[1], ToGreek(mtmp.Terms[mtmp.watch[0]].Text[mtmp.watch[1]])).Remove(mtmp.watch[1] + 1, 1);
                                                                                mtmp.InDate = false;
                                                                                mtmp.PrePainter();
                                                                                mtmp.RePainter();
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            if (controls[current] is TextControl)
                                                                            {
                                                                                TextControl ttmpo = (TextControl)controls[this.current];
                                                                                // In a text the caret watch counts the characters
                                                                                // before it, so watch - 1 is the character just
                                                                                // before the caret; at watch 0 there is none and
                                                                                // nothing changes. For ab with watch 2, the b is
                                                                                // replaced.
                                                                                if (ttmpo.watch > 0)
                                                                                {
                                                                                    ttmpo.Text = ttmpo.Text.Insert(ttmpo.watch - 1, ToGreek(ttmpo.Text[ttmpo.watch - 1])).Remove(ttmpo.watch, 1);
                                                                                    ttmpo.InDate = false;
                                                                                    ttmpo.PrePainter();
                                                                                    ttmpo.RePainter();
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                    catch (Exception ex) { MessageBox.Show(ex.Message); }
                                                                    return;
                                                                }
                                                                else
                                                                {
                                                                    // Calculation commands build a result from the
                                                                    // selection of the current formula and place it as a
                                                                    // new formula below. calculated stays false when no
                                                                    // formula is being edited or nothing is selected,
                                                                    // and then the SelectExpression error is shown.
                                                                    if ((value == "INVERT") || (value == "EXPAND") || (value == "DET") || (value == "DIFF") || (value == "CALCULATE") || (value == "SOLVE"))
                                                                    {
                                                                        bool calculated = false;
                                                                        if (current == -1 || !(controls[current] is MathControl))
                                                                            calculated = false;
                                                                        else
                                                                        {
                                                                            // sels is tested for null as the sign of an empty
                                                                            // selection; the side elements are the terms that
                                                                            // DIFF and SOLVE put in front of the selection.
                                                                            Term[] sels = ((MathControl)controls[current]).GetSelectedItems();
                                                                            Term[] sideElements = ((MathControl)controls[current]).GetSideElements();
                                                                            Term[] iitmp2 = null;

                                                                            if (sels != null)
                                                                            {
                                                                                int imgindex = 0;
                                                                                // impv is the command in lower case and becomes the
                                                                                // name of the function term, for example invert or
                                                                                // det.
                                                                                string impv = value.ToLower();
                                                                                try
                                                                                {
                                                                                    //получение, при необходимости, предназначенных ранее для вычислений переменных:
                                                                                    eval.Controls = this.controls;
                                                                                    // eval.Controls must be set before
                                                                                    // GetPreviouslyDefinedParams, which is asked for the
                                                                                    // definitions that come before the element at index
                                                                                    // current. pw is then passed by ref to each Decision
                                                                                    // call below.
                                                                                    Store pw = eval.GetPreviouslyDefinedParams(this.current);

                                                                                    if ((value == "DIFF") || (value == "SOLVE"))
                                                                                    {
                                                                                        // DIFF and SOLVE accept exactly one selected term;
                                                                                        // any other count shows WrongArguments and returns
                                                                                        // without creating anything.
                                                                                        if (sels.Length != 1)
                                                                                        {
                                                                                            MessageBox.Show(EvaluationException.GetErrorText(Errors.WrongArguments), GlobalParams.Info.Title);
                                                                                            return;
                                                                                        }

                                                                                        // Layout of the built expression: side elements
                                                                                        // first, then the one selected element, then the
                                                                                        // function named after the command (lower-case
                                                                                        // "diff" or "solve"). The array length is
                                                                                        // sideElements.Length + 2.
                                                                                        iitmp2 = new Term[sideElements.Length + 2];
                                                                                        for (; imgindex < sideElements.Length; imgindex++) iitmp2[imgindex] = new Term(sideElements[imgindex]);
                                                                                        // imgindex now equals sideElements.Length. The
                                                                                        // post-increment leaves it pointing at the last
                                                                                        // slot, which is reserved for the function.
                                                                                        iitmp2[imgindex++] = new Term(sels[0]);
                                                                                        // The function takes two arguments for DIFF and
                                                                                        // SOLVE, and one for INVERT and DET below: the
                                                                                        // evaluator's Functions.Diff, Solve (plugins),
                                                                                        // Invert and Det, which bear the command's name.
                                                                                        iitmp2[imgindex] = new Term(impv, TermType.Function, 2);
                                                                                        // With one side element the array holds three terms:
                                                                                        // slot 0 the side element, slot 1 the selection,
                                                                                        // slot 2 the function. SOLVE is evaluated
                                                                                        // numerically and its result object is turned back
                                                                                        // into terms; DIFF is evaluated symbolically, which
                                                                                        // already yields terms.
                                                                                        if (value == "SOLVE")
                                                                                            iitmp2 = Decision.NumericCalculation(iitmp2, ref pw).obj.ToTerms();
                                                                                        if (value == "DIFF")
                                                                                            iitmp2 = Decision.SymbolicCalculation(iitmp2, ref pw);
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        // EXPAND and CALCULATE use the selection as it is,
                                                                                        // with no function term appended: EXPAND is
                                                                                        // evaluated symbolically, CALCULATE numerically.
                                                                                        if (value == "EXPAND")
                                                                                            iitmp2 = Decision.SymbolicCalculation(sels, ref pw);
                                                                                        else
                                                                                        {
                                                                                            if (value == "CALCULATE")
                                                                                                iitmp2 = Decision.NumericCalculation(sels, ref pw).obj.ToTerms();
                                                                                            else
                                                                                            {
                                                                                                // INVERT and DET reach this branch. The selection is
                                                                                                // copied and the lower-case command function is
                                                                                                // appended, so the array has sels.Length + 1
                                                                                                // elements.
                                                                                                iitmp2 = new Term[sels.Length + 1];

                                                                                                // For a selection of three terms the array has four:
                                                                                                // copies of the selection in slots 0 to 2, and the
                                                                                                // one-argument function in slot 3.
                                                                                                for (; imgindex < sels.Length; imgindex++) iitmp2[imgindex] = new Term(sels[imgindex]);

                                                                                                iitmp2[imgindex] = new Term(impv, TermType.Function, 1);

                                                                                                // Numeric evaluation is tried first; symbolic
                                                                                                // evaluation is the fallback when it throws.
                                                                                                try
                                                                                                {
                                                                                                    iitmp2 = Decision.NumericCalculation(iitmp2, ref pw).obj.ToTerms();
                                                                                                }
                                                                                                catch
                                                                                                {
                                                                                                    iitmp2 = Decision.SymbolicCalculation(iitmp2, ref pw);
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }

                                                                                    // The result becomes a new formula under the current
                                                                                    // element. PrePainter runs first because its
                                                                                    // Size.Height is needed: ShiftY moves the content
                                                                                    // below current's Bottom down by that height, then
                                                                                    // the formula is created at GlobalParams.Grider of
                                                                                    // current's left and of Bottom + 4. With Bottom 200
                                                                                    // and a result 40 high, the content below moves down
                                                                                    // 40 and the new formula goes at
                                                                                    // GlobalParams.Grider(204).
                                                                                    MathControl mtemp = new MathControl();
                                                                                    mtemp.Terms = iitmp2;

                                                                                    mtemp.PrePainter();
                                                                                    ShiftY(mtemp.Size.Height, controls[this.current].Bottom);
                                                                                    this.ElementCreater(mtemp, new Point(GlobalParams.Grider(this.controls[this.current].Location.X), GlobalParams.Grider(this.controls[this.current].Bottom + 4)), true, true, false, true);
                                                                                    mtemp.RePainter();
                                                                                }
                                                                                catch (Exception ex)
                                                                                {
                                                                                    MessageBox.Show(ex.Message, GlobalParams.Info.Title);
                                                                                    return;
                                                                                }
                                                                                // calculated is set only after the result has been
                                                                                // placed. An exception above shows its message and
                                                                                // returns first, so the SelectExpression error is
                                                                                // never shown on top of it.
                                                                                calculated = true;
                                                                            }
                                                                        }//end current = MathControl

                                                                        if (!calculated)
                                                                        {
                                                                            MessageBox.Show(EvaluationException.GetErrorText(Errors.SelectExpression), GlobalParams.Info.Title);
                                                                            return;
                                                                        }
                                                                    }//end INVERT
                                                                    else
                                                                    {
                                                                        // With selected elements, commands act on the whole
                                                                        // selection: COPY and CUT put it on the clipboard,
                                                                        // and BACK, DELETE and CUT remove it.
                                                                        if (this.selected_controls.Count > 0)       //Общие операции над объектами
                                                                        {
                                                                            if (value == "COPY" || value == "CUT")
                                                                                ClipboardSetData();

                                                                            // RemoveControls is given an array copy of
                                                                            // selected_controls rather than the list itself.
                                                                            if (value == "\b" || value == "BACK" || value == "DELETE" || value == "CUT")
                                                                                RemoveControls(this.selected_controls.ToArray());
                                                                            else
                                                                            {
                                                                                // Any other value, such as a typed character, clears
                                                                                // the selection, sets current to -1 and goes to
                                                                                // Insert, so typing over a selection starts new
                                                                                // input at the cursor instead of changing the
                                                                                // selected elements.
                                                                                if (value != "COPY")
                                                                                {
                                                                                    SelectControls(CanvasControl.SelectionType.None);
                                                                                    current = -1;
                                                                                    Insert(value);
                                                                                    
                                                                                }
                                                                            }
                                                                        }
                                                                        else
                                                                            if (current == -1)     //Если нет активных элементов на рабочей области
                                                                            {
                                                                                // PASTE with nothing edited: ClipboardGetData goes
                                                                                // first and returns true when it has placed the
                                                                                // clipboard content; otherwise plain text and then a
                                                                                // bitmap are tried. Text with no space, CR or LF is
                                                                                // tried as a formula; other text, or text that fails
                                                                                // as a formula, becomes a text element. With neither
                                                                                // text nor bitmap nothing is added.
                                                                                if (value == "PASTE")
                                                                                {
                                                                                    if (ClipboardGetData())
                                                                                        return;

                                                                                    string stemp = ClipboardGetText();
                                                                                    Bitmap btemp = ClipboardGetImage();
                                                                                    if (stemp != null)
                                                                                    {
                                                                                        if (stemp.IndexOfAny(new char[] { ' ', '\r', '\n' }, 0) == -1)
                                                                                        {
                                                                                            try
                                                                                            {
                                                                                                // Both assignment spellings become ←, and := must be
                                                                                                // replaced first: a:=5 gives a←5, whereas replacing
                                                                                                // the colon alone first would leave a←=5.
                                                                                                stemp = stemp.Replace(":=", "←").Replace(":", "←");
                                                                                                MathControl mtemp = new MathControl();
                                                                                                // The element is created before its terms are set,
                                                                                                // so current points at it. If setup throws, the
                                                                                                // catch removes controls[current], and the text path
                                                                                                // below then runs with the same string, which
                                                                                                // already holds ← for each colon.
                                                                                                this.ElementCreater(mtemp, new Point(MousePlace.X, MousePlace.Y), true, true, true, true);
                                                                                                mtemp.Terms = Converter.ToTerms(stemp);
                                                                                                mtemp.watch[0] = mtemp.Terms.Length - 1;
                                                                                                mtemp.watch[1] = (mtemp.Terms[mtemp.Terms.Length - 1].Type == TermType.Operand) ? mtemp.Terms[mtemp.Terms.Length - 1].Text.Length - 1 : 0;
                                                                                                mtemp.Action("");
                                                                                                ScrollControlToScreenBoundsSmooth(mtemp);
                                                                                                return;
                                                                                            }
                                                                                            catch { controls.RemoveAt(this.current); }
                                                                                        }

                                                                                        // The text is set after creation and Action gets an
                                                                                        // empty string, the same order as the formula path.
                                                                                        TextControl tempt = new TextControl();
                                                                                        this.ElementCreater(tempt, new Point(MousePlace.X, MousePlace.Y), true, true, true, true);
                                                                                        tempt.Text = stemp;
                                                                                        tempt.Action("");
                                                                                        ScrollControlToScreenBoundsSmooth(tempt);
                                                                                        return;
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        // A bitmap is used only when the clipboard gave no
                                                                                        // text; it is loaded into a new picture element at
                                                                                        // the grid cursor.
                                                                                        if (btemp != null)
                                                                                        {
                                                                                            PictureControl pc = new PictureControl();
                                                                                            this.ElementCreater(pc, new Point(MousePlace.X, MousePlace.Y), true, true, true, true);
                                                                                            pc.LoadImageBitmap(btemp);
                                                                                            return;
                                                                                        }
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    if ((value == "DELETE" || value == "CUT"))       //Ничего не требуется
                                                                                        return;

                                                                                    //Ищем существующий элемент вплотную с этим. Пробег направлен изнутри щаблона - вовне.
                                                                                    if (value == "LEFT")
                                                                                    {
                                                                                        // Arrow keys with nothing edited first try to enter
                                                                                        // an element next to the cursor. SetInputInControl
                                                                                        // returns -1 when no element takes the input, and
                                                                                        // only then does the free cursor move. LEFT is
                                                                                        // refused when the cell to the left would be
                                                                                        // negative after GlobalParams.Grider.
                                                                                        int tempx = MousePlace.X - gridSize;
                                                                                        if (GlobalParams.Grider(tempx) >= 0)
                                                                                        {
                                                                                            if (this.SetInputInControl(new Point(tempx, MousePlace.Y), false) == -1)
                                                                                            {
                                                                                                MousePlace = new Point(GlobalParams.Grider(tempx), GlobalParams.Grider(MousePlace.Y));
                                                                                                CanvasResizer();
                                                                                                // The repainted rectangle is two cells wide from the
                                                                                                // new cursor cell, so it covers both the old and the
                                                                                                // new position. With gridSize 16 and the cursor
                                                                                                // moving from X 64 to 48, it spans view X 48 -
                                                                                                // Xbar.Value to 80 - Xbar.Value.
                                                                                                this.Invalidate(new Rectangle(this.MousePlace.X - this.Xbar.Value, this.MousePlace.Y - this.Ybar.Value, gridSize * 2, gridSize));
                                                                                            }
                                                                                        }
                                                                                        return;
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        if (value == "RIGHT")
                                                                                        {
                                                                                            // RIGHT has no bound test, and CanvasResizer runs
                                                                                            // after the cursor moves. The repaint rectangle
                                                                                            // starts one cell left of the new cursor, covering
                                                                                            // the cell it left.
                                                                                            int tempx = MousePlace.X + gridSize;
                                                                                            if (this.SetInputInControl(new Point(tempx, MousePlace.Y), true) == -1)
                                                                                            {
                                                                                                MousePlace = new Point(GlobalParams.Grider(tempx), GlobalParams.Grider(MousePlace.Y));
                                                                                                CanvasResizer();
                                                                                                this.Invalidate(new Rectangle(this.MousePlace.X - this.Xbar.Value - gridSize, this.MousePlace.Y - this.Ybar.Value, gridSize * 2, gridSize));
                                                                                            }
                                                                                            return;
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            if (value == "UP")
                                                                                            {
                                                                                                // UP follows LEFT on the vertical axis with the same
                                                                                                // zero bound; its rectangle is one cell wide and two
                                                                                                // cells tall from the new cell down.
                                                                                                int tempy = MousePlace.Y - gridSize;
                                                                                                if (GlobalParams.Grider(tempy) >= 0)
                                                                                                {
                                                                                                    if (SetInputInControl(new Point(MousePlace.X, tempy), false) == -1)
                                                                                                    {
                                                                                                        MousePlace = new Point(GlobalParams.Grider(MousePlace.X), GlobalParams.Grider(tempy));
                                                                                                        CanvasResizer();
                                                                                                        this.Invalidate(new Rectangle(this.MousePlace.X - this.Xbar.Value, this.MousePlace.Y - this.Ybar.Value, gridSize, gridSize * 2));
                                                                                                    }
                                                                                                }
                                                                                                return;
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                if (value == "DOWN")
                                                                                                {
                                                                                                    // DOWN mirrors RIGHT vertically: no bound test, and
                                                                                                    // the rectangle starts one cell above the new
                                                                                                    // cursor.
                                                                                                    int tempy = MousePlace.Y + gridSize;
                                                                                                    if (SetInputInControl(new Point(MousePlace.X, tempy), true) == -1)
                                                                                                    {
                                                                                                        MousePlace = new Point(GlobalParams.Grider(MousePlace.X), GlobalParams.Grider(tempy));
                                                                                                        CanvasResizer();
                                                                                                        this.Invalidate(new Rectangle(this.MousePlace.X - this.Xbar.Value, this.MousePlace.Y - this.Ybar.Value - gridSize, gridSize, gridSize * 2));
                                                                                                    }
                                                                                                    return;
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    //Для пустых элементов делаем общие действия с объектами
                                                                                                    if (value == "\b" || value == "BACK")
                                                                                                    {
                                                                                                        // BACK with a free cursor removes a grid row: when a
                                                                                                        // row exists above, ShiftY is called with -gridSize
                                                                                                        // at the cursor's Y and the cursor moves up one row.
                                                                                                        // On the top row nothing happens.
                                                                                                        if (MousePlace.Y - gridSize >= 0)
                                                                                                        {
                                                                                                            ShiftY(-gridSize, MousePlace.Y);

                                                                                                            MousePlace = new Point(GlobalParams.Grider(MousePlace.X), GlobalParams.Grider(MousePlace.Y - gridSize));
                                                                                                            CanvasResizer();

                                                                                                            this.Invalidate(new Rectangle(this.MousePlace.X - this.Xbar.Value, this.MousePlace.Y - this.Ybar.Value, gridSize, gridSize * 2));
                                                                                                        }
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        if (value == "\r" || value == "ENTER")
                                                                                                        {

                                                                                                            // ENTER with a free cursor adds a grid row: ShiftY
                                                                                                            // pushes content at the cursor's Y down by gridSize,
                                                                                                            // the cursor moves down one row, and Ybar.Maximum
                                                                                                            // grows by gridSize so the scroll range covers the
                                                                                                            // added row.
                                                                                                            ShiftY(gridSize, MousePlace.Y);

                                                                                                            MousePlace = new Point(GlobalParams.Grider(MousePlace.X), GlobalParams.Grider(MousePlace.Y + gridSize));
                                                                                                            Ybar.Maximum += gridSize;

                                                                                                            this.Invalidate(new Rectangle(this.MousePlace.X - this.Xbar.Value, this.MousePlace.Y - this.Ybar.Value - gridSize, gridSize, gridSize * 2));
                                                                                                        }
                                                                                                        else
                                                                                                        {
                                                                                                            // Any other value starts a new element at the grid
                                                                                                            // cursor; =, =/, =_ and COPY create nothing here.
                                                                                                            if (value != "=" && value != "=/" && value != "=_" && value != "COPY")
                                                                                                            {
                                                                                                                if (value == "@") //кнопка вызова мастера построения 3D графиков
                                                                                                                    value = "PLOT3|0";

                                                                                                                CommonControl cc;
                                                                                                                if (value == "PLOT3|0" || value == "PLOT3|1") //создаем Plot
                                                                                                                {
                                                                                                                    cc = new PlotControl();
                                                                                                                    // On PPC the plot has a fixed size of 350 by 233,
                                                                                                                    // each passed through
                                                                                                                    // GlobalParams.ScreenFactorAccept.
                                                                                                                    if (GlobalParams.Platform == PlatformType.PPC)
                                                                                                                        cc.Size = new Size(GlobalParams.ScreenFactorAccept(350), GlobalParams.ScreenFactorAccept(233));
                                                                                                                    else
                                                                                                                    {
                                                                                                                        // Elsewhere the plot width is the canvas height when
                                                                                                                        // the primary screen is wider than tall, otherwise
                                                                                                                        // the canvas width. The height is that width divided
                                                                                                                        // by 1.5, so 600 gives a plot of 600 by 400.
                                                                                                                        int pltmp = (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height) ? this.CanvasSize.Height : this.CanvasSize.Width;
                                                                                                                        cc.Size = new Size(pltmp, (int)(pltmp / 1.5));
                                                                                                                    }
                                                                                                                }
                                                                                                                else
                                                                                                                {
                                                                                                                    //остаточный (запасной) вариант:
                                                                                                                    cc = new MathControl();
                                                                                                                }

                                                                                                                // The new element is created at the grid cursor and
                                                                                                                // given # through Action, and only then is the
                                                                                                                // command itself passed to Insert.
                                                                                                                this.ElementCreater(cc, new Point(MousePlace.X, MousePlace.Y), true, true, true, true);
                                                                                                                cc.Action("#");

                                                                                                                this.Insert(value);

                                                                                                                if (value == "PLOT3|0" || value == "PLOT3|1")
                                                                                                                {
                                                                                                                    // A new plot is reset, and its renderer is
                                                                                                                    // refreshed, actualized and repainted, in that
                                                                                                                    // order.
                                                                                                                    PlotControl pl = (PlotControl)cc;
                                                                                                                    pl.Reset();
                                                                                                                    pl.ren.Refresh();
                                                                                                                    pl.ren.Actualize();
                                                                                                                    pl.ren.RePainter();
                                                                                                                }
                                                                                                            }
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                // On PPC a key pressed again while smartTimer is
                                                                                // running cycles through the characters of that key.
                                                                                // smartIndex holds the key last pressed and
                                                                                // smartChar the character it last produced. Pressing
                                                                                // 2 five times gives 2, a, b, c and back to 2; each
                                                                                // swap calls SmartInputUnDo before the new character
                                                                                // is sent on. = and — never cycle.
                                                                                if (GlobalParams.Platform == PlatformType.PPC)
                                                                                {
                                                                                    string onk = value;

                                                                                    if (value != "=" && value != "—" && this.smartTimer.Enabled && smartIndex == value)
                                                                                    {
                                                                                        // smartTimer_Tick is run directly, with null
                                                                                        // arguments, before the swap.
                                                                                        this.smartTimer_Tick(null, null);

                                                                                        switch (smartChar)
                                                                                        {
                                                                                            // Key 1 cycles 1, then the list separator, then "(",
                                                                                            // "sqrt(", "nthroot(", "int(", "solve(", and back to
                                                                                            // "1". The separator, ".", "," and ";" all lead to
                                                                                            // "(", so the ring works for whichever separator
                                                                                            // GlobalParams.ArgumentsSeparator holds.
                                                                                            case "1": { value = GlobalParams.ArgumentsSeparator.ToString(); this.SmartInputUnDo(); break; }
                                                                                            case ".":
                                                                                            case ",":
                                                                                            case ";": { value = "("; this.SmartInputUnDo(); break; }
                                                                                            case "(": { value = "sqrt("; this.SmartInputUnDo(); break; }
                                                                                            case "sqrt(": { value = "nthroot("; this.SmartInputUnDo(); break; }
                                                                                            case "nthroot(": { value = "int("; this.SmartInputUnDo(); break; }
                                                                                            case "int(": { value = "solve("; this.SmartInputUnDo(); break; }
                                                                                            case "solve(": { value = "1"; this.SmartInputUnDo(); break; }
                                                                                            //2
                                                                                            case "2": { value = "a"; this.SmartInputUnDo(); break; }
                                                                                            case "a": { value = "b"; this.SmartInputUnDo(); break; }
                                                                                            case "b": { value = "c"; this.SmartInputUnDo(); break; }
                                                                                            case "c": { value = "2"; this.SmartInputUnDo(); break; }
                                                                                            //3
                                                                                            case "3": { value = "d"; this.SmartInputUnDo(); break; }
                                                                                            case "d": { value = "e"; this.SmartInputUnDo(); break; }
                                                                                            case "e": { value = "f"; this.SmartInputUnDo(); break; }
                                                                                            case "f": { value = "3"; this.SmartInputUnDo(); break; }
                                                                                            //4
                                                                                            case "4": { value = "g"; this.SmartInputUnDo(); break; }
                                                                                            case "g": { value = "h"; this.SmartInputUnDo(); break; }
                                                                                            case "h": { value = "i"; this.SmartInputUnDo(); break; }
                                                                                            case "i": { value = "4"; this.SmartInputUnDo(); break; }
                                                                                            //5
                                                                                            case "5": { value = "j"; this.SmartInputUnDo(); break; }
                                                                                            case "j": { value = "k"; this.SmartInputUnDo(); break; }
                                                                                            case "k": { value = "l"; this.SmartInputUnDo(); break; }
                                                                                            case "l": { value = "5"; this.SmartInputUnDo(); break; }
                                                                                            //6
                                                                                            case "6": { value = "m"; this.SmartInputUnDo(); break; }
                                                                                            case "m": { value = "n"; this.SmartInputUnDo(); break; }
                                                                                            case "n": { value = "o"; this.SmartInputUnDo(); break; }
                                                                                            case "o": { value = "6"; this.SmartInputUnDo(); break; }
                                                                                            //7
                                                                                            case "7": { value = "p"; this.SmartInputUnDo(); break; }
                                                                                            case "p": { value = "q"; this.SmartInputUnDo(); break; }
                                                                                            case "q": { value = "r"; this.SmartInputUnDo(); break; }
                                                                                            case "r": { value = "s"; this.SmartInputUnDo(); break; }
                                                                                            case "s": { value = "7"; this.SmartInputUnDo(); break; }
                                                                                            //8
                                                                                            case "8": { value = "t"; this.SmartInputUnDo(); break; }
                                                                                            case "t": { value = "u"; this.SmartInputUnDo(); break; }
                                                                                            case "u": { value = "v"; this.SmartInputUnDo(); break; }
                                                                                            case "v": { value = "8"; this.SmartInputUnDo(); break; }
                                                                                            //9
                                                                                            case "9": { value = "w"; this.SmartInputUnDo(); break; }
                                                                                            case "w": { value = "x"; this.SmartInputUnDo(); break; }
                                                                                            case "x": { value = "y"; this.SmartInputUnDo(); break; }
                                                                                            case "y": { value = "z"; this.SmartInputUnDo(); break; }
                                                                                            case "z": { value = "9"; this.SmartInputUnDo(); break; }

                                                                                            // The operator key cycles + - * / ^ ± ! † and back
                                                                                            // to +. A smartChar with no case leaves value as it
                                                                                            // is and calls no SmartInputUnDo.
                                                                                            case "+": { value = "-"; this.SmartInputUnDo(); break; }
                                                                                            case "-": { value = "*"; this.SmartInputUnDo(); break; }
                                                                                            case "*": { value = "/"; this.SmartInputUnDo(); break; }
                                                                                            case "/": { value = "^"; this.SmartInputUnDo(); break; }
                                                                                            case "^": { value = "±"; this.SmartInputUnDo(); break; }
                                                                                            case "±": { value = "!"; this.SmartInputUnDo(); break; }
                                                                                            case "!": { value = "†"; this.SmartInputUnDo(); break; }
                                                                                            case "†": { value = "+"; this.SmartInputUnDo(); break; }
                                                                                        }//switch(smartChar)
                                                                                    }

                                                                                    // smartIndex takes the key as pressed, saved in onk
                                                                                    // before any swap, and smartChar the character now
                                                                                    // produced; the next press is compared against both.
                                                                                    smartIndex = onk;
                                                                                    smartChar = value;
                                                                                    // \bs is turned into a plain backspace and does not
                                                                                    // start the timer; every other value stops the
                                                                                    // history and starts smartTimer.
                                                                                    if (value == "\bs")
                                                                                        value = "\b";
                                                                                    else
                                                                                    {
                                                                                        this.StopHistory();
                                                                                        this.smartTimer.Enabled = true;
                                                                                    }
                                                                                }

                                                                                // From here current is not -1 and nothing is
                                                                                // selected. COPY and CUT copy the selection inside
                                                                                // the current element: a formula or plot formula as
                                                                                // text from Converter.ToString, a text element as
                                                                                // its selected text. sel[0] of -1 means no selection
                                                                                // and returns, so CUT then does nothing. CUT goes on
                                                                                // as a backspace, which is sent to the element
                                                                                // through Action below.
                                                                                if (value == "COPY" || value == "CUT") //копирование в буфер обмена всего, что выделено в текущем активном элементе
                                                                                {
                                                                                    if (controls[current] is MathControl)
                                                                                    {
                                                                                        if (((MathControl)controls[this.current]).sel[0] == -1)
                                                                                            return;
                                                                                        ClipboardSetObject(Converter.ToString(((MathControl)controls[this.current]).GetSelectedItems()));
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        if (controls[current] is PlotControl)
                                                                                        {
                                                                                            if (((PlotControl)controls[this.current]).math.sel[0] == -1)
                                                                                                return;
                                                                                            ClipboardSetObject(Converter.ToString(((PlotControl)controls[this.current]).math.GetSelectedItems()));
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            if (controls[current] is TextControl)
                                                                                            {
                                                                                                if (((TextControl)controls[this.current]).sel[0] == -1)
                                                                                                    return;
                                                                                                ClipboardSetObject(((TextControl)controls[this.current]).GetSelectedItems());
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                    if (value == "COPY")
                                                                                        return;
                                                                                    value = "\b";
                                                                                }
                                                                                else
                                                                                {
                                                                                    // PASTE into a formula or plot needs text without
                                                                                    // space, CR or LF, which is converted to terms; a
                                                                                    // text element receives the raw text. Every
                                                                                    // exception is swallowed, including the one from
                                                                                    // IndexOfAny when the clipboard gave no text. PASTE
                                                                                    // itself is not forwarded to Action below.
                                                                                    if (value == "PASTE")
                                                                                    {
                                                                                        //позволяем вставку сложных элементов в текстовые поля:
                                                                                        try
                                                                                        {
                                                                                            string stemp = this.ClipboardGetText();
                                                                                            if (controls[current] is MathControl || controls[current] is PlotControl)
                                                                                            {
                                                                                                if (stemp.IndexOfAny(new char[] { ' ', '\r', '\n' }, 0) == -1)
                                                                                                {
                                                                                                    //отправляем результат в формульное поле:
                                                                                                    if (controls[current] is MathControl) 
                                                                                                        ((MathControl)controls[current]).Action(Converter.ToTerms(stemp));
                                                                                                    if (controls[current] is PlotControl) 
                                                                                                        ((PlotControl)controls[current]).math.Action(Converter.ToTerms(stemp));
                                                                                                }
                                                                                            }

                                                                                            if (controls[current] is TextControl)
                                                                                                controls[current].Action(stemp);
                                                                                        }
                                                                                        catch { }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        // SELECTALL inside an element: a formula's sel is
                                                                                        // the inclusive term range from 0 to Terms.Length -
                                                                                        // 1, while a text's end is Text.Length. Four terms
                                                                                        // give {0, 3}, and the text abc also gives {0, 3}.
                                                                                        // Other element types fall through, and SELECTALL is
                                                                                        // then passed to Action.
                                                                                        if (value == "SELECTALL")
                                                                                        {
                                                                                            if (controls[current] is MathControl)
                                                                                            {
                                                                                                MathControl mtmp = ((MathControl)controls[current]);
                                                                                                mtmp.sel = new int[] { 0, mtmp.Terms.Length - 1 };
                                                                                                mtmp.RePainter();
                                                                                                return;
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                if (controls[current] is PlotControl)
                                                                                                {
                                                                                                    PlotControl mtmp = ((PlotControl)controls[current]);
                                                                                                    mtmp.math.sel = new int[] { 0, mtmp.math.Terms.Length - 1 };
                                                                                                    mtmp.math.RePainter();
                                                                                                    return;
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    if (controls[current] is TextControl)
                                                                                                    {
                                                                                                        TextControl ttmp = ((TextControl)controls[current]);
                                                                                                        ttmp.sel = new int[] { 0, ttmp.Text.Length };
                                                                                                        ttmp.Action("");
                                                                                                        return;
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            // ENTER ends editing of an area or a picture, and of
                                                                                            // a text unless Ctrl or Shift is held or selStatus
                                                                                            // is nonzero. In those text cases, and for formulas,
                                                                                            // ENTER is passed to Action instead.
                                                                                            if ((value == "\r" || value == "ENTER") && ((controls[current] is TextControl && !GlobalParams.IsCtrlKeyPressed && !GlobalParams.IsShiftKeyPressed && selStatus == 0) || controls[current] is AreaControl || controls[current] is PictureControl))
                                                                                            {
                                                                                                ControlUnfocus(); //for not anymore editing theis control
                                                                                                return;
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                //autopower realization from formula:
                                                                                                if (value == " " && controls[current] is MathControl && ((MathControl)controls[current]).Terms.Length == 1) //i.e. inside in its containment field
                                                                                                {
                                                                                                    int imtmp = ((MathControl)controls[this.current]).watch[1] + 1;
                                                                                                    value = ((MathControl)controls[this.current]).Terms[0].Text.Insert(imtmp, " ");
                                                                                                    this.UndoRedoManager(controls[this.current], UnReDoType.ControlRemove, this.current);
                                                                                                    controls[this.current] = new TextControl();
                                                                                                    // The slot already holds the new control, so it is not
                                                                                                    // added to the page, sorted or made current here; only
                                                                                                    // its addition is recorded in the history.
                                                                                                    this.ElementCreater(controls[this.current], new Point(MousePlace.X, MousePlace.Y), false, false, false, true);
                                                                                                    controls[this.current].Focused = true;
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }

                                                                                //final insertion into controls:
                                                                                if (value == "=/")
                                                                                {
                                                                                    if (controls[this.current] is MathControl)
                                                                                    {
                                                                                        ((MathControl)controls[this.current]).fraction_type = FractionsType.Decimal;
                                                                                        controls[this.current].Action("=");
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    if (value == "=_")
                                                                                    {
                                                                                        if (controls[this.current] is MathControl)
                                                                                        {
                                                                                            ((MathControl)controls[this.current]).fraction_type = FractionsType.Fraction;
                                                                                            controls[this.current].Action("=");
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        if ((value == "=") && (controls[this.current] is MathControl))
                                                                                            ((MathControl)controls[this.current]).fraction_type = FractionsType.Auto;
                                                                                        if (value != "PASTE")
                                                                                            controls[this.current].Action(value);
                                                                                    }
                                                                                }

                                                                                // After the value has been handled, the current
                                                                                // element, if there is one, is scrolled into view.
                                                                                if (current != -1)
                                                                                    ScrollControlToScreenBoundsSmooth(controls[current]);
                                                                            }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Editing commands that reach this point without returning end
                                    // with DoINeedToDeleteElement on the element still being
                                    // edited, if any.
                                    if (current != -1)
                                        DoINeedToDeleteElement(this.current);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
    #endregion
}

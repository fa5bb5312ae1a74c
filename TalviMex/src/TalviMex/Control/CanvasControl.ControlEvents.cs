/*
 * Handles events raised by the controls placed on the canvas and keeps the canvas, the undo
 * history and recalculation in step with them. Handlers that can be called from a worker thread
 * re-invoke themselves on the UI thread through a delegate before they touch any state. Removal,
 * error display, focus and repaint handlers share the `current` index, `MousePlace` and the scroll
 * bar offsets. These are used to move the caret cell and to turn canvas coordinates into screen
 * rectangles. The completion list `vl` is filled from a cached list of plugin terms, built-in
 * functions, constants and units, plus the names defined above the caret, and is then narrowed to
 * the best prefix match.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using TalviMex.Manager;
using TalviMex.Math;
using TalviMex.Math.Numeric;
using Expression = TalviMex.Manager.Expression;

namespace TalviMex.Control
{
    /// <summary>
    /// A control that represents a scrollable surface where LogicalInput can be placed.
    /// </summary>
    public sealed partial class CanvasControl : System.Windows.Forms.Control
    {
        /// <summary>
        /// A collapsed control changes the layout of everything below it, so the whole client area
        /// is repainted rather than one rectangle.
        /// </summary>
        private void v1_collapsedChanged(CommonControl sender, bool collapsed)
        {
            Invalidate();
        }

        //-------------------------------------------//
        //           local handlers                  //
        //-------------------------------------------//
        #region private void DoINeedToDeleteElement(int)

        /// <summary>
        /// Determines does the required element need to be deleted or not.
        /// If it does, handles it instantly.
        /// </summary>
        /// <param name="controlIndex">Index of the component in question.</param>
        private void DoINeedToDeleteElement(

            int controlIndex // index to be examined
            )
        {
            // Only two kinds of control count as empty: a formula made of the single "#" number
            // placeholder, or a text control whose text is the empty string. An index past the end
            // of `controls` does nothing.
            if (
                controls != null
                && controls.Count > controlIndex
                && (
                  (
                  controls[controlIndex] is MathControl
                  && ((MathControl)controls[controlIndex]).Terms.Length == 1
                  && ((MathControl)controls[controlIndex]).Terms[0].Text == "#"
                  && ((MathControl)controls[controlIndex]).Terms[0].Type == TermType.Number
                  )
                  ||
                  (controls[controlIndex] is TextControl
                    && ((TextControl)controls[controlIndex]).Text == ""
                  )
                  )
                )
            {
                // A text control gets the first chance to handle its own removal; when
                // `RemoveText` returns true the control stays on the canvas and nothing is removed
                // here.
                if (controls[controlIndex] is TextControl
                    && ((TextControl)controls[controlIndex]).RemoveText()
                    )
                {
                    return;
                }

                this.RemoveControls(new CommonControl[] { controls[controlIndex] });
            }
        }

        /// <summary>
        /// Removes controls from cositons given
        /// </summary>
        /// <param name="controlsIndeces">(sorted) colletion of indexes</param>
        public void RemoveControls(CommonControl[] controlsIndeces)
        {
            // The selected control is remembered by reference, not by index, because removal and
            // the later `Sort` shift every index.
            CommonControl selcontrol = null;
            // return to current place, if possible
            if (current != -1) selcontrol = controls[current];

            // copy for undo
            CommonControl[] controlcopies = new CommonControl[controlsIndeces.Length];
            // Recalculation is needed when at least one removed control holds definitions. After
            // the first such control is found, the check is not run for the rest.
            bool willNeedRecalculate = false;
            // Taken before anything is removed, so it is the position of the first listed control
            // and marks where recalculation has to start.
            int index0 = controlsIndeces.Length > 0 ? controls.IndexOf(controlsIndeces[0]) : -1;

            // The loop runs from the last array entry down, so after it this rectangle holds the
            // screen bounds of the first listed control. That position is reused below for the
            // caret.
            Rectangle rectangle = new Rectangle();
            for (var i = controlsIndeces.Length - 1; i >= 0; i--)
            {
                CommonControl aCommonControl = controlsIndeces[i];
                // Canvas locations minus the scroll bar values give client coordinates, which is
                // what `Invalidate` needs.
                rectangle = new Rectangle(
                     aCommonControl.Location.X - Xbar.Value,
                     aCommonControl.Location.Y - Ybar.Value,
                     aCommonControl.Size.Width,
                     aCommonControl.Size.Height);

                if (!willNeedRecalculate && Evaluation.DoINeedToBeRecalculated(aCommonControl, Evaluation.EquCheckType.OnlyDefinitions))
                    willNeedRecalculate = true;

                // The removed instances are kept in their original array order so that the undo
                // entry can put the same objects back.
                controlcopies[i] = aCommonControl;
                controls.Remove(controlsIndeces[i]);

                Invalidate(rectangle);
            }
            // All removed controls go into one undo entry, so one undo restores the whole group.
            UndoRedoManager(controlcopies, UnReDoType.ControlRemove, -1);
            controls.Sort();

            // return to current place, if possible
            if (selcontrol != null)
            {
                // If the remembered control survived, `current` follows it to its new index. If it
                // was among those removed, `IndexOf` gives -1 and the caret moves to a free cell
                // instead.
                current = controls.IndexOf(selcontrol);
                if (current == -1)
                {
                    HideDynamicAssistance();

                    // The caret goes back to canvas coordinates (scroll values added again) at the
                    // top-left of the first removed control. Only that one grid cell is
                    // invalidated so the caret is drawn.
                    MousePlace = new Point(
                        rectangle.X + Xbar.Value,
                        rectangle.Y + Ybar.Value);
                    Invalidate(
                        new Rectangle(MousePlace.X, MousePlace.Y, gridSize, gridSize));
                }
            }

            // Selection is re-evaluated because the selected set may have pointed at removed
            // controls.
            SelectControls(CanvasControl.SelectionType.Testing);

            // The recalculation starts at the old index of the first removed control, so only
            // formulas at or after that position are affected.
            if (willNeedRecalculate)
                ReCalc(index0);

            CanvasResizer();
        }

        #endregion

        #region private void v_errorprovider(Exception, int, Term, CommonControl)

        /// <summary>
        /// Occures once error is found. 
        /// Marks the erroneous term of the sender and shows the error text.
        /// </summary>
        /// <param name="e">Evaluation error raised.</param>
        /// <param name="Position">Index of the erroneous term (-2 clears the error text).</param>
        /// <param name="value">Term the error refers to.</param>
        /// <param name="sender">Control whose evaluation failed.</param>
        private void v_errorprovider(
            System.Exception e,
            int Position,
            TalviMex.Manager.Term value, 
            CommonControl sender )
        {
            // Evaluation can report from a worker thread, so the call is re-issued on the UI
            // thread with the same four arguments and the background call returns at once.
            if (this.InvokeRequired)
            {
                var d = new CanvasControl.ELERRORPROVGUI(v_errorprovider);
                this.Invoke(d, new object[] { e, Position, value, sender });
                return;
            }

            // Plot controls and plot regions carry their formula in a `math` field, so the error
            // is marked on that inner `MathControl` while the error text goes on the sender
            // itself.
            MathControl mc = null;
            if (sender is MathControl)
                mc = (MathControl)sender;
            else if (sender is PlotControl)
                mc = ((PlotControl)sender).math;
            else if (sender is PlotRegion)
                mc = ((PlotRegion)sender).math;

            mc.InEvaluation = false;

            // The control is flagged as up to date even though it failed, so the evaluation is not
            // retried until it changes again.
            sender.InDate = true;
            sender.ErrorText = e.Message;
            sender.errorId = TalviMex.Manager.EvaluationException.GetErrorId(e);

            // The term is marked only if the term at that index still has the same text, child
            // count and type as the reported one. This check matters because the formula may have
            // been edited while evaluation was running.
            if (Position > -1 && mc.Terms.Length > Position)
            {
                var term = mc.Terms[Position];
                if(term.Text == value.Text
                    && term.ChildCount == value.ChildCount
                    && term.Type == value.Type)
                {
                    mc.error = Position;
                    sender.RePainter();
                }
            }

            // The message pops up below the control's left edge only while its formula has the
            // keyboard focus; otherwise the error is kept silently on the control.
            if (mc != null
                && mc.Focused)
            {
                DoErrorDisplay(
                    sender.ErrorText,
                    new Point(
                        sender.Location.X + 2,
                        sender.Bottom),
                    true);
            }

            // With -2 the message has already been shown above, and is then cleared so it does not
            // stay attached to the control.
            if (Position == -2)
            {
                sender.ErrorText = "";
            }
        }

        #endregion

        #region private void v_OnLinkClick(CommonControl)
        
        /// <summary>
        /// Occures once mouse clicked the text with link.
        /// </summary>
        /// <param name="sender">Only 'TextControl' filled with non-empyt 'link'.</param>
        private void v_OnLinkClick(
            CommonControl sender)
        {
            // Click events are re-raised on the UI thread before the link is followed, because
            // following it replaces the whole document.
            if (this.InvokeRequired)
            {
                var d = new CanvasControl.ELLINKCLICKGUI(
                    this.v_OnLinkClick);
                this.Invoke(d, new object[] { sender });
                return;
            }
            if (sender is TextControl)
            {
                this.LinkOpener(((TextControl)sender).link);
            }
        }

        /// <summary>
        /// Opens the link given (if link path in fileName is relative,
        ///   then 'localpath' is being concatenated)
        /// </summary>
        /// <param name="fileName">Filename to open.</param>
        private void LinkOpener(string fileName)
        {
            // A relative link is joined to `localpath` by plain concatenation, so `localpath` must
            // already end with a directory separator.
            if(!Path.IsPathRooted(fileName))
            {
                fileName = this.localpath + fileName;
            }

            // A missing file leaves the open document untouched and only shows the error text with
            // the file name appended.
            if (!File.Exists(fileName))
            {
                string errortext 
                  = TalviMex.Manager.EvaluationException.GetErrorText(
                                                      Errors.CanNotFindFile);
                var info = TalviMex.Manager.GlobalParams.Info;

                errortext += fileName;
                MessageBox.Show(errortext, info.Title);
                return;
            }

            // The current document is discarded before loading: the selection is cleared, every
            // control is dropped and both scroll bars go back to the origin. This way the loaded
            // file starts at the top-left.
            this.current = -1;
            this.controls.Clear();
            this.Invalidate();
            Xbar.Value  = 0;
            Ybar.Value = 0;
            // The wait cursor is set just around the synchronous load and then restored.
            Cursor.Current = Cursors.WaitCursor;
            OpenXML(fileName, true, false);
            Cursor.Current = Cursors.Default;
        }

        #endregion

        #region private void v_OnResize(CommonControl sender)

        /// <summary>
        /// Occures once a control changes its size.
        /// </summary>
        /// <param name="sender"></param>
        private void v_OnResize(
            CommonControl sender)
        {
            // A control that grew may now reach past the canvas area, so the canvas is resized
            // around it.
            CanvasResizer(sender);
        }

        #endregion

        #region private void v_FocusChanged(CommonControl sender)

        /// <summary>
        /// Occures once Focused getter changes state from false to true and back.
        /// Reports the new state.
        /// </summary>
        /// <param name="sender">The control whose Focused is changed.</param>
        private void v_FocusChanged(
            CommonControl sender)
        {
            // Focus changes are reported only for controls that are not driven remotely. The
            // status text is `bool.ToString()`, so it is "True" or "False".
            if (String.IsNullOrEmpty(sender.remoteControl))
            {
                sender.referer = "focused";
                ControlStatusChanged(
                    sender,
                    UnReDoType.None,
                    sender.Focused.ToString());
            }
        }

        #endregion

        #region private void HideDynamicAssistance()

        private void HideDynamicAssistance()
        {
            // Both the completion list and its description panel are hidden, each only if shown.
            if (((System.Windows.Forms.Control)vl).Visible) ((System.Windows.Forms.Control)vl).Hide();
            if (vlDesc.Visible) vlDesc.Hide();
        }

        #endregion

        #region  private System.Drawing.Bitmap GetDefinitionImage(string name, Term[] variables, Term[] answer)

        /// <summary>
        /// Renders a definition as a small tooltip-coloured formula image. It returns null when the
        /// answer has more than 400 terms or when the rendered formula would not fit inside the
        /// client area.
        /// </summary>
        private System.Drawing.Bitmap GetDefinitionImage(
            string name, 
            Term[] variables, 
            Term[] answer)
        {
            // no need to bother with vey long expressions
            if (answer.Length > 400)
            {
                return null;
            }

            // Terms are built in postfix order, children first and then the term that owns them.
            // For `f(x)` with answer `[a]` the list is x, f (1 child), a, "—" (2 children).
            List<TalviMex.Manager.Term> terms = new List<TalviMex.Manager.Term>();

            Int32 i;
            if (    variables != null
                 && variables.Length > 0
                 && variables[0] != null
               )
            {
                for (i = 0; i < variables.Length; i++)
                {
                    // A plain parameter is copied as a number term. A function parameter becomes
                    // its child count as a number, wrapped in a one-child function with the
                    // parameter's name, so it shows with its arity.
                    if (variables[i].Type == TermType.Number)
                    {
                        terms.Add(new Term(variables[i].Text, TermType.Number, 0));
                    }
                    else
                    {
                        terms.Add(new Term(variables[i].ChildCount.ToString(), TermType.Number, 0));
                        terms.Add(new Term(variables[i].Text, TermType.Function, 1));
                    }
                }

                terms.Add(new Term(name, TermType.Function, variables.Length));

            }
            else
            {
                // A definition without parameters is drawn as a bare name.
                terms.Add(new Term(name, TermType.Number, 0));
            }

            for (i = 0; i < answer.Length; i++)
            {
                terms.Add(new Term(answer[i]));
            }

            if (answer.Length > 0)
            {
                // The two-child "—" delimiter joins the definition head and the answer. It is the
                // same delimiter that `v_CalculateMe` searches for alongside "=". An empty answer
                // leaves the head alone.
                terms.Add(new Term("—", TermType.DelimetrTerm, 2));
            }

            MathControl mc = new MathControl();
            mc.BackColor = SystemColors.Info;
            mc.TextColor = SystemColors.InfoText;
            mc.FontHeight = 9;
            mc.Terms = terms.ToArray();
            // `PrePainter` lays the formula out first, so its `Size` is known before the fit
            // check.
            mc.PrePainter();

            if (mc.Size.Width > ClientSize.Width
                || mc.Size.Height > ClientSize.Height)
            {
                return null;
            }

            return mc.GetImage();
        }
        #endregion

        /// <summary>
        /// The completion items that do not depend on the document are built once and cached. The
        /// list is rebuilt only when the cache is empty or the plugin hash has changed, for example
        /// after plugins are enabled or disabled.
        /// </summary>
        private static DynamicAssistanceItem[] StaticDynamicAssistanceListItems
        {
            get
            {
                if (staticDynamicAssistanceListItems == null
                    || staticDynamicAssistanceListItemsHash != PluginsManager.GetPluginsHash()
                   )
                {
                    List<DynamicAssistanceItem> res = new List<DynamicAssistanceItem>();

                    // Only enabled plugins that handle evaluation add items, and each of them adds
                    // only its visible terms.
                    foreach (PluginInfo pi in GlobalParams.Plugins)
                    {
                        if (!pi.Enabled || !(pi.Plugin is IPluginHandleEvaluation))
                        {
                            continue;
                        }

                        foreach (TermInfo oti in ((IPluginHandleEvaluation)(IPluginLowLevelEvaluation)pi.Plugin ).TermsHandled)
                        {
                            if (!oti.Visible)
                            {
                                continue;
                            }

                            // Each add passes true for `ifNotExists`, so an item equal to one
                            // already in the list is skipped. The first source wins: plugin terms
                            // over built-ins, functions over constants, constants over units.
                            DynamicAssistansListItemAdd(ref res, new DynamicAssistanceItem
                                                                    (
                                                                    oti.Text,
                                                                    TermOrigin.Plugin,
                                                                    oti.Text + oti.Description,
                                                                    oti.ChildCount
                                                                    )
                                                            , ref staticDynamicAssistanceListItemsWidth, true);
                        }
                    }

                    foreach (TermInfo fti in GlobalParams.BuiltInFunctions)
                    {
                        // A hidden built-in function is left out of completion.
                        if (fti.Visible)
                        {
                            DynamicAssistansListItemAdd(ref res, new DynamicAssistanceItem(fti.Text
                                                                    , TermOrigin.BuiltIn
                                                                    , fti.Text + fti.Description
                                                                    , fti.ChildCount
                                                                  )
                                , ref staticDynamicAssistanceListItemsWidth, true);
                        }
                    }

                    // Each row holds a constant's name, an index into the tooltip strings and its
                    // value in postfix terms. The last row is 1, unary minus, square root, i.e.
                    // the square root of -1.
                    object[,] articles = new object[,] {
                          { "e"   , 125, new Term[] { new Term("2.7182818284590451", TermType.Number, 0) } }
                        , { "π"   , 42 , new Term[] { new Term("3.1415926535897931", TermType.Number, 0) } }
                        , { "i"   , 43 , new Term[] { new Term("1", TermType.Number, 0), new Term("-", TermType.DelimetrTerm, 1), new Term(Function.Sqrt, TermType.Function, 1) } }
                        };
                    for (int i = 0; i < articles.GetLength(0); i++)
                    {
                        DynamicAssistansListItemAdd(ref res, new DynamicAssistanceItem((string)articles[i, 0]
                                                                , TermOrigin.BuiltIn
                                                                , (Term[])null
                                                                , (Term[])articles[i, 2]
                                                                , GlobalParams.StringsToolTip[ (int)articles[i, 1] ]
                                                              )
                            , ref staticDynamicAssistanceListItemsWidth, true);
                    }

                    foreach (KeyValuePair<string, UnitDefinition> item in GlobalParams.BuiltInUnitsLinear)
                    {
                        // A linear unit with a `Relation` is listed together with that relation as
                        // its answer; one without a relation is listed as a plain name with zero
                        // children.
                        DynamicAssistansListItemAdd(ref res, item.Value.Relation == null
                            ? new DynamicAssistanceItem(item.Key
                                , TermOrigin.BuiltIn
                                , item.Value.Description + " (" + GlobalParams.StringsGUI[(int)item.Value.Type] + ")"
                                , 0
                              )
                            : new DynamicAssistanceItem(item.Key, TermOrigin.BuiltIn, null, item.Value.Relation
                                , item.Value.Description + " (" + GlobalParams.StringsGUI[(int)item.Value.Type] + ")"
                              )
                            , ref staticDynamicAssistanceListItemsWidth, true);

                    }

                    foreach (KeyValuePair<string, UnitDefinition> item in GlobalParams.BuiltInUnitsNonLinear)
                    {
                        DynamicAssistansListItemAdd(ref res, new DynamicAssistanceItem(item.Key
                                , TermOrigin.BuiltIn
                                , item.Value.Description + " (" + GlobalParams.StringsGUI[(int)item.Value.Type] + ")"
                                , 0
                              )
                            , ref staticDynamicAssistanceListItemsWidth, true);

                    }

                    // The cache is sorted once here. `ShowDynamicAssistance` relies on sorted
                    // order when it merges user items and removes neighbouring duplicates.
                    res.Sort();
                    staticDynamicAssistanceListItems = res.ToArray();
                    // The hash is stored only after the whole list is built, so a failure part way
                    // leaves the old hash and forces another rebuild.
                    staticDynamicAssistanceListItemsHash = PluginsManager.GetPluginsHash();
                }
                return staticDynamicAssistanceListItems;
            }
        }

        /// <summary>
        /// Appends an item unless `ifNotExists` is set and an equal item is already present. Only
        /// when the item is added does `panelWidth` grow to its preferred width, so the panel is as
        /// wide as its widest item.
        /// </summary>
        private static void DynamicAssistansListItemAdd(ref List<DynamicAssistanceItem> array, DynamicAssistanceItem newOne, ref int panelWidth, bool ifNotExists)
        {
            if (!ifNotExists || !array.Contains(newOne))
            {
                array.Add(newOne);

                if(panelWidth < newOne.PreferedWidth)
                {
                    panelWidth = newOne.PreferedWidth;
                }
            }
        }

        /// <summary>
        /// Puts the highlighted completion in place of the name at the caret of the current
        /// formula; a function comes with its brackets and argument places. Returns false and
        /// changes nothing when the highlighted item does not start with that name (the list
        /// still shows while other terms are typed).
        /// </summary>
        private bool AcceptDynamicAssistanceItem()
        {
            // Nothing is accepted without a current formula and a highlighted completion item.
            if (current == -1 || !(controls[current] is MathControl) || vl.SelectedIndex == -1 || !(vl.Items[vl.SelectedIndex] is DynamicAssistanceItem))
                return false;
            MathControl mc = (MathControl)controls[current];
            DynamicAssistanceItem item = (DynamicAssistanceItem)vl.Items[vl.SelectedIndex];
            // `watch[0]` is the index of the term at the caret. Leading apostrophes are ignored on
            // both sides, and the match is a case-insensitive prefix test. The bare "#"
            // placeholder never matches.
            string typed = mc.Terms[mc.watch[0]].Text.TrimStart('\'');
            if (typed == "#" || !item.Name.TrimStart('\'').StartsWith(typed, StringComparison.OrdinalIgnoreCase))
                return false;
            HideDynamicAssistance();
            // A function item typed where there is not yet a function term is inserted by typing
            // it. For `max` with three children the text sent is "max(" plus two argument
            // separators; with zero or one child, `Max(0, …)` keeps the count at zero.
            if (item.IsFunction && mc.Terms[mc.watch[0]].Type != TermType.Function)
            {
                // The typed name gives way to the placeholder, which the function then fills.
                mc.SetTermText(mc.watch[0], "#", TermType.Number);
                // The caret goes to the start of the placeholder so that the typed text replaces
                // it.
                mc.watch[1] = 0;
                mc.Action(item.Name + "(" + new string(GlobalParams.ArgumentsSeparator, System.Math.Max(0, item.ChildCount - 1)));
            }
            else
            {
                // Anything else only renames the term and puts `watch[1]` on its last character.
                // Clearing `InDate` marks the formula for re-evaluation before it is laid out and
                // repainted.
                mc.SetTermText(mc.watch[0], item.Name);
                mc.watch[1] = item.Name.Length - 1;
                mc.InDate = false;
                mc.PrePainter();
                mc.RePainter();
            }
            return true;
        }

        private void ShowDynamicAssistance(CommonControl sender)
        {
            // `str` stays empty unless a formula is current, and an empty prefix gives no
            // selection at the end of the method.
            string  str = "";
            string[] answerVariables = new string[0];
            // Without an explicit sender the current control is used. With no current control the
            // list opens one grid cell to the lower right of the caret.
            if (sender == null && current != -1)
            {
                sender = controls[current];
            }

            if (current == -1)
            {
                ((System.Windows.Forms.Control)vl).Location = new Point(
                    MousePlace.X - Xbar.Value + gridSize,
                    MousePlace.Y - Ybar.Value + gridSize
                      );
            }
            else if (sender is MathControl)
            {
                MathControl mc = (MathControl)sender;

                // The list opens just below the term at the caret, using that term's laid-out
                // rectangle in `mem` with the scroll offsets removed. This needs `mem` to cover
                // the caret index.
                if (mc.watch[0] >= 0 && mc.mem != null && mc.mem.Length > mc.watch[0])
                {
                    str = mc.Terms[mc.watch[0]].Text;

                    ((System.Windows.Forms.Control)vl).Location = new Point(mc.Location.X + mc.mem[mc.watch[0]].Location.X + 2 - Xbar.Value,
                        mc.Location.Y + mc.mem[mc.watch[0]].Location.Y + mc.mem[mc.watch[0]].Size.Height + 5 - Ybar.Value);
                }

                // When the formula ends in a "←" or ":" delimiter, it is defining something. The
                // parameters of a function on its left-hand side are then offered as completions,
                // because they are not yet in the store of earlier definitions.
                if (mc.Terms != null
                  && mc.Terms.Length > 0
                  && mc.Terms[mc.Terms.Length -1].Type == TermType.DelimetrTerm
                  && (mc.Terms[mc.Terms.Length - 1].Text == "←"
                      || mc.Terms[mc.Terms.Length - 1].Text == ":")
                   )
                {
                    // Operand 0 of the final delimiter is its left side. When that side ends in a
                    // function other than `Function.El` and has more terms, the terms before the
                    // function are taken as parameter names.
                    Term[] answpart = Expression.Localizer(mc.Terms, mc.Terms.Length - 1)[0];
                    if (answpart.Length > 1
                        && answpart[answpart.Length - 1].Type == TermType.Function
                        && answpart[answpart.Length - 1].Text != Function.El)
                    {
                        answerVariables = new string[answpart.Length - 1];
                        for (int i = 0; i < answerVariables.Length; i++)
                        {
                            answerVariables[i] = answpart[i].Text;
                        }
                    }
                }
            }
            else
            {
                return;
            }

            // By default the width is the list's current width minus its 2-pixel border and the
            // scroll bar. While the list is visible it is only re-selected, not rebuilt.
            Size size = ((System.Windows.Forms.Control)vl).Size;
            int calcAssistWidth = size.Width - 2 - GlobalParams.ScrollBarWidth; // 2 === borders
            if (!((System.Windows.Forms.Control)vl).Visible)
            {
                //calculate stuff

                List<DynamicAssistanceItem> AddedItems = new List<DynamicAssistanceItem>(StaticDynamicAssistanceListItems);

                // A rebuild starts again from the cached width of the static items and grows as
                // user items are added.
                calcAssistWidth = staticDynamicAssistanceListItemsWidth;

                Evaluation ev = new Evaluation();
                ev.Controls = controls;
                int fromConIndex = current;
                // With no current control, definitions are collected from the last control before
                // the caret in reading order. That is the closest control on the caret's row to
                // its left, or any control on a row above.
                if (fromConIndex == -1)
                {
                    for (int i = controls.Count - 1; i >= 0; i--)
                    {
                        if ((controls[i].Location.Y == mousePlace.Y && controls[i].Location.X < mousePlace.X) || (controls[i].Location.Y < mousePlace.Y))
                        {
                            fromConIndex = i;
                            break;
                        }
                    }
                }
                TalviMex.Math.Store StWithRecursion = ev.GetPreviouslyDefinedParams(fromConIndex);

                List<DynamicAssistanceItem> assistItems = new List<DynamicAssistanceItem>();

                // Parameters and stored definitions are added from the last to the first. Together
                // with the skip on equal items, a later entry wins over an earlier equal one.
                for (int i = answerVariables.Length - 1; i >= 0; i--)
                {
                    DynamicAssistansListItemAdd(ref assistItems
                                    , new DynamicAssistanceItem(answerVariables[i]
                                            , TermOrigin.UserDefined
                                            , string.Empty
                                            , 0
                                          )
                                    , ref calcAssistWidth
                                    , true
                                    );

                }

                for (int i = StWithRecursion.Shared.Count - 1; i >= 0; i--)
                {
                    DynamicAssistansListItemAdd(ref assistItems
                                    , new DynamicAssistanceItem(StWithRecursion.Shared[i].Name
                                            , TermOrigin.UserDefined
                                            , StWithRecursion.Shared[i].Variables
                                            , StWithRecursion.Shared[i].Answer
                                          )
                                    , ref calcAssistWidth
                                    , true
                                    );

                }

                AddedItems.AddRange(assistItems);
                // After sorting, items that match on name, kind, unit flag and child count sit
                // next to each other and can be merged in one pass.
                AddedItems.Sort();

                DynamicAssistanceItem item0, item1;
                for (int i = 0; i < AddedItems.Count; i++)
                {
                    if (AddedItems[i].DrawChildCount)
                    {
                        // Every item's child-count flag is cleared first. Only same-named function
                        // neighbours get it back below, so overloads can be told apart in the
                        // list.
                        AddedItems[i].DrawChildCount = false;
                    }

                    if(i > 0)
                    {
                        item0 = AddedItems[i];
                        item1 = AddedItems[i - 1];
                        if( item0.Name == item1.Name
                            && item0.IsFunction == item1.IsFunction
                            && item0.IsUnit == item1.IsUnit
                            && item0.ChildCount == item1.ChildCount)
                        {
                            // Of two duplicates, the one with the higher `TermOrigin` value is
                            // kept. When the previous item's origin is lower or equal, `i` is
                            // stepped back first so that `RemoveAt` removes the previous item. The
                            // extra `i--` with `continue` then compares the next item with the new
                            // neighbour.
                            if (item1.Origin <= item0.Origin)
                            { 
                                i--;
                            }
                            AddedItems.RemoveAt(i);
                            i--;
                            continue;
                        }

                        if(AddedItems[i].IsFunction
                        && AddedItems[i - 1].IsFunction
                        && AddedItems[i].Name == AddedItems[i - 1].Name)
                        {
                            // Two functions with one name but different child counts are both
                            // drawn with their count, and the panel widens to fit that longer
                            // text.
                            AddedItems[i].DrawChildCount = true;
                            AddedItems[i - 1].DrawChildCount = true;

                            if(calcAssistWidth < AddedItems[i].PreferedWidthExtended)
                            {
                                calcAssistWidth = AddedItems[i].PreferedWidthExtended;
                            }
                        }
                    }
                }

                vl.Items.Clear();
                vl.Items.AddRange(AddedItems.ToArray());

                ((System.Windows.Forms.Control)vl).Show();
            }

            // try to select the element
            int fnd1 = -1; // exact match
            // `fnd2` is the deepest item that starts with the typed text exactly, case included.
            // `fnd1` is the deepest case-insensitive character match. `lngth1` and `lngth2` hold
            // the index of the last matched character, not a length.
            int fnd2 = -1; // match
            int fnd  = -1; // best match
            int lngth1 = -1; // length of exact match
            int lngth2 = -1; // length of best match
            string strBase = str.TrimStart('\'');
            for (int j = 0; j < vl.Items.Count; j++)
            {
                string subjitemText = ((DynamicAssistanceItem)vl.Items[j]).Name.TrimStart('\'');
                // For a typed "si" against "sin" both depths reach 1. Against "sqrt" the
                // case-insensitive match stops at index 0. So "sin" wins, since equal depths go to
                // the exact-case match.
                for (int i = 0; i < System.Math.Min(strBase.Length, subjitemText.Length); i++)
                {
                    if (subjitemText.StartsWith(strBase) && i > lngth2)
                    {
                        lngth2 = i;
                        fnd2 = j;
                    }
                    if (char.ToLower(subjitemText[i]) != char.ToLower(strBase[i]))
                    {
                        break;
                    }
                    if (i > lngth1)
                    {
                        lngth1 = i;
                        fnd1 = j;
                    }
                }
            }

            ((System.Windows.Forms.Control)vl).Size = new Size((calcAssistWidth + 2 < ClientSize.Width ? calcAssistWidth + 2 : ClientSize.Width)
                               + GlobalParams.ScrollBarWidth
                                , (vl.Items.Count <= 5 ? vl.Items.Count : 5) * vl.ItemHeight);

            // On a tie the exact-case match is preferred. With no match at all both stay -1.
            if (lngth2 >= lngth1) fnd = fnd2;
            else fnd = fnd1;

            // The list scrolls to the best candidate even when it is not then selected.
            vl.MakeFirst(fnd);
            if (fnd > -1)
            {
                // The selection is dropped when the candidate does not begin with the typed text
                // ignoring case. In that case a close item is shown but Enter does not accept it.
                if (((DynamicAssistanceItem)vl.Items[fnd]).Name.TrimStart('\'').ToLower().IndexOf(strBase.ToLower()) != 0)
                    fnd = -1;
            }

            vl.SelectedIndex = fnd;
        }

        #region v_CalculateMe(CalculateType, CommonControll)

        /// <summary>
        /// Occures once a control wants to change other controls "before enter". 
        /// Recalculates the controls until it calculates - if not, turns on 
        /// some handlers to turn off "before enter".
        /// </summary>
        /// <param name="e">Type of event - with Enter or just become equal sign.</param>
        /// <param name="sender">Control asked to recalculate.</param>
        private void v_CalculateMe(
            CalculateType e,
            CommonControl sender)
        {
            // Calculation requests can come from evaluation threads and are moved to the UI thread
            // first.
            if (InvokeRequired)
            {
                var d = new DoVCalculateMe(v_CalculateMe);
                Invoke(d, new object[] { e, sender });
                return;
            }

            // Only the control being edited triggers recalculation here. With no current control
            // the request is ignored.
            if(current != -1)
            {
                if (sender is PlotControl)
                {
                    // A plot is recalculated on its own, with start and end at the same index.
                    int iPlot = controls.IndexOf(sender);
                    ReCalc(iPlot, iPlot);
                }
                else if (sender is MathControl && e != CalculateType.Ending)
                {
                    MathControl mc = (MathControl)sender;
                    Term[] selecTerms = mc.Terms;

                    // When the formula defines something, later formulas depend on it, so
                    // recalculation runs from this control onward. Otherwise only the control
                    // itself is refreshed.
                    if(Evaluation.DoINeedToBeRecalculated(mc, Evaluation.EquCheckType.OnlyDefinitions))
                    {
                        ReCalc(controls.IndexOf(sender));
                    }
                    else
                    {
                        // A formula that already has an "=" or "—" result part is reduced to its
                        // left operand. `Action` then rebuilds it as that operand with a fresh "#"
                        // placeholder for the answer.
                        int ind = Expression.IndexOf(selecTerms, new Term[] { new Term("=", TermType.DelimetrTerm, 2), new Term("—", TermType.DelimetrTerm, 2)});
                        if (ind != -1)
                        {
                            selecTerms = Expression.Localizer(selecTerms, ind)[0];
                        }
                        mc.Action(selecTerms, new Term[] { new Term("#", TermType.Number, 0) }, e);
                        //added, because this part makes no construction which is undoable (controls.IndexOf(sender), 0), but is logical control change.
                        mc.UndoRedoManager("");
                        // Only this control is recalculated, because a plain expression does not
                        // change anything below it.
                        int cInd = controls.IndexOf(sender);
                        ReCalc(cInd, cInd);
                    }
                }
                else if (sender is RegionEvaluable)
                {
                    // A region of a plugin (e.g. a plot region) is evaluated alone, with the
                    // definitions above it.
                    int iRegion = controls.IndexOf(sender);
                    ReCalc(iRegion, iRegion);
                }

                if (e == CalculateType.Ending)
                {
                    // `InDate` is saved before the possible recalculation, so that a change in it
                    // shows the formula was evaluated again.
                    bool flagCHANGE = sender.InDate;
                    // two cases when we need to recalculate now
                    if ( false == sender.InDate
                        && Evaluation.DoINeedToBeRecalculated(sender, Evaluation.EquCheckType.EqualsAndDefinitions)
                       )
                    {
                        ReCalc(controls.IndexOf(sender));
                    }

                    // Focus is released when evaluation did not change the up-to-date state or
                    // when the formula ended without an error. A formula that newly failed keeps
                    // focus so its error stays visible.
                    if (flagCHANGE == sender.InDate || (((MathControl)sender).error == -1 && ((MathControl)sender).ErrorText == ""))
                    {
                        ControlUnfocus();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Drops the focus of the current control and moves the caret to the grid cell just below
        /// its bottom-left corner.
        /// </summary>
        private void ControlUnfocus()
        {
            if (current != -1)
            {
                CommonControl cc = controls[current];
                // `current` is cleared before `Focused` is set to false, so handlers fired by the
                // focus change see that no control is current.
                current = -1;
                cc.Focused = false;
                cc.RePainter();
                MousePlace = new Point(
                    GlobalParams.Grider(cc.Location.X),
                    GlobalParams.Grider(cc.Location.Y + cc.Size.Height)
                  );

                HideDynamicAssistance();
                // The new caret cell is repainted in client coordinates, and the canvas size and
                // error popup are updated to the unfocused state.
                Invalidate(new Rectangle(MousePlace.X - Xbar.Value, MousePlace.Y - Ybar.Value, gridSize, gridSize));
                CanvasResizer();
                ErrorHide();
            }
        }
        #region private void DoSetCANVASUpdate(Rectangle)
        
        /// <summary>
        /// Goes to GUI thread and refresh given rectangle.
        /// </summary>
        /// <param name="rect"></param>
        private void DoSetCANVASUpdate(Rectangle rect)
        {
            // Invalidation is re-routed to the UI thread when a repaint request comes from a
            // worker thread.
            if (this.InvokeRequired)
            {
                var d = new CanvasControl.XCANVASGUI(DoSetCANVASUpdate);
                this.Invoke(d, new object[] { rect });
                return;
            }
            Invalidate(rect);
        }

        #endregion

        #region private void v_repainting(CommonControl, Rectangle)
        
        /// <summary>
        /// Occures once some control updated and needs to refresh state - 
        /// that is true if current, caret moves(also while input), etc...
        /// </summary>
        /// <param name="sender">Control to be repainted.</param>
        /// <param name="e">Region where maximum changes may occure.</param>
        private void v_repainting(CommonControl sender, Rectangle e)
        {
            // Controls may ask to repaint while evaluating on another thread, so the request is
            // moved to the UI thread before the rectangle is stored.
            if (this.InvokeRequired)
            {
                var d = new CanvasControl.ELREPAINTERGUI(v_repainting);
                this.Invoke(d, new object[] { sender, e });
                return;
            }

            // The rectangle is kept in canvas coordinates in `curElt`. Only the copy passed on is
            // converted for the screen.
            curElt = e;
            
            // The rectangle is moved into client coordinates by removing the scroll offsets and a
            // vertical delta. A focused control uses `currentDelta`, any other uses the delta of
            // its area.
            Rectangle recasXY = new Rectangle(
                e.X - xBar,
                e.Y - (sender.Focused ? currentDelta : AreaCommonDelta(sender)) - yBar,
                e.Width,
                e.Height);
            DoSetCANVASUpdate(recasXY);
        }
        #endregion
    }
}

/*
 * Lets the canvas react to events raised by its hosted elements (error reports, recalculation
 * requests, repaint and resize requests, link clicks), and also removes elements, saves the canvas
 * to XML, wires up new elements and opens canvas files. ElementCreater subscribes the handlers
 * here to each element's events, so element activity reaches the canvas through them. Handlers
 * that can be called from another thread check InvokeRequired and re-invoke themselves on the UI
 * thread before touching shared state. That state includes the controls list, the current index,
 * the selection, the scroll offsets and localpath. OpenXML sets localpath after a load, and
 * LinkOpener uses it to resolve relative links.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using NuLib;
using torronex;

namespace BelreRex
{
    public partial class CanvasControl : Control
    {
        /*
         * Events
         */
        #region Events
        void v1_collapsedChanged(CommonControl sender, bool collapsed)
        {
            // Invalidates the whole control rather than a region, so the entire canvas is
            // repainted after an element's collapse state changes.
            Invalidate();
        }
        #endregion

        /*
         * Context-Related Functions
         */
        #region Context-Related Functions
        private void DoINeedToDeleteElement(int controlIndex)
        {
            // An index at or past the end of the list, or a null list, does nothing.
            if (controls != null && controls.Count > controlIndex)
            {
                // Because && binds tighter than ||, this reads as two alternatives. The first is a
                // MathControl whose only token is the operand "#", for example IMG = ["#"] matches
                // while IMG = ["x"] does not. The second is a TextControl with empty Text.
                if ((controls[controlIndex] is MathControl) && (((MathControl)controls[controlIndex]).IMG.Length == 1) && (((MathControl)controls[controlIndex]).IMG[0].Text == "#") && (((MathControl)controls[controlIndex]).IMG[0].Type == EquType.Operand) || (controls[controlIndex] is TextControl && ((TextControl)controls[controlIndex]).Text == ""))
                {
                    // For a text element, RemoveText() is tried first; if it returns true the
                    // element is kept. A "#" placeholder math element goes straight to removal.
                    if ((controls[controlIndex] is TextControl) && (((TextControl)controls[controlIndex]).RemoveText()))
                    {
                        return;
                    }
                    else
                    {
                        RemoveControls(new int[] { controlIndex });
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Walks the index array from its end to its start, so it expects ascending indices:
        /// removing a later index first keeps the earlier indices valid. removed[i] keeps the
        /// array's order for the undo record. After the loop, rm holds the rectangle of the element
        /// at controlsIndeces[0].
        /// </summary>
        private void RemoveControls(int[] controlsIndeces)
        {
            CommonControl[] removed = new CommonControl[controlsIndeces.Length];
            bool needToRecalc = false;
            Rectangle rm = new Rectangle();
            for (int i = controlsIndeces.Length - 1; i >= 0; i--)
            {
                CommonControl cc = controls[controlsIndeces[i]];
                // Converts canvas coordinates to viewport coordinates by subtracting the scroll
                // values. For example, a control at (200, 500) with Ybar at 300 invalidates a
                // rectangle starting at (200, 200).
                rm = new Rectangle(cc.Location.X - Xbar.Value, cc.Location.Y - Ybar.Value, cc.Size.Width, cc.Size.Height);
                // The definitions check runs only until one removed element needs it; after that
                // the short-circuit skips it.
                if (!needToRecalc && Evaluation.DoINeedToBeRecalculated(cc, Evaluation.EquCheckType.OnlyDefinitions))
                {
                    needToRecalc = true;
                }
                removed[i] = cc;
                controls.RemoveAt(controlsIndeces[i]);
                Invalidate(rm);
            }
            // All removed elements are recorded together as a single undo step.
            UndoRedoManager(removed, UnReDoType.ControlRemove, -1);
            controls.Sort();
            // No element stays current, since the indices have shifted.
            current = -1;
            if (!redcrossvisible)
            {
                // Adds the scroll offsets back to place the insertion point at the top-left of the
                // element at controlsIndeces[0]. Only a gridSize square there is repainted.
                Point p1 = new Point(rm.X + Xbar.Value, rm.Y + Ybar.Value);
                MousePlace = p1;
                Rectangle r = new Rectangle(MousePlace.X, MousePlace.Y, gridSize, gridSize);
                Invalidate(r);
            }

            SelectControls(SelectionType.Testing);
            if (needToRecalc)
            {
                // Recalculation starts at the first removed index, which now holds the element
                // that followed it. Removing [3, 5], for example, recalculates from index 3.
                ReCalc(controlsIndeces[0]);
            }
            CanvasResizer();
        }

        /// <summary>
        /// Signature used to marshal v_errorprovider onto the UI thread.
        /// </summary>
        private delegate void ELERRORPROVGUI(Exception e, int Position, EquImage value, CommonControl sender);
        /// <summary>
        /// Reports an evaluation error on an element. For a plot, the error state is applied to its
        /// embedded math control. The highlighted token (var.error) is set only if the token at
        /// Position still has the same text, child count and type as the reported value, so a token
        /// that changed meanwhile is not marked. Position -1 means no token is marked.
        /// </summary>
        private void v_errorprovider(Exception e, int Position, EquImage value, CommonControl sender)
        {
            if (InvokeRequired)
            {
                ELERRORPROVGUI gg = new ELERRORPROVGUI(v_errorprovider);
                this.Invoke(gg, e, Position, value, sender);
            }
            else
            {
                MathControl var = null;
                if (sender is MathControl)
                {
                    var = (MathControl)sender;
                }
                else if (sender is PlotControl)
                {
                    var = ((PlotControl)sender).math;
                }
                var.InEvaluation = false;
                sender.InDate = true;
                sender.ErrorText = e.Message;
                sender.errorId = SSException.GetErrorId(e);
                if (Position > -1 && var.IMG.Length > Position)
                {
                    EquImage cur = var.IMG[Position];
                    if (cur.Text == value.Text && cur.ChildCount == value.ChildCount && cur.Type == value.Type)
                    {
                        var.error = Position;
                        sender.RePainter();
                    }
                }
                if (var != null && var.Focused)
                {
                    string error = sender.ErrorText;
                    // The error popup is placed 2 pixels right of the element's left edge, at its
                    // bottom.
                    Point p1 = new Point(sender.Location.X + 2, sender.Bottom);
                    DoErrorDisplay(error, p1, true);
                }
                // With Position -2, the message is still used for the popup above, but the
                // element's ErrorText is cleared afterwards; errorId keeps its value.
                if (Position == -2)
                    sender.ErrorText = "";
            }
        }

        /*
         * Link Logic
         */
        #region Link Logic
        
        delegate void ELLINKCLICKGUI(CommonControl sender);
        /// <summary>
        /// Only text elements carry links; clicks from other element types are ignored.
        /// </summary>
        private void v_OnLinkClick(CommonControl sender)
        {
            if (InvokeRequired)
            {
                ELLINKCLICKGUI gg = new ELLINKCLICKGUI(v_OnLinkClick);
                this.Invoke(gg, sender);
            }
            else
            {
                if (sender is TextControl)
                {
                    LinkOpener(((TextControl)sender).link);
                }
            }
        }

        /// <summary>
        /// A relative link is prefixed with localpath, the directory of the last successfully
        /// opened file including its trailing separator. If the file exists, the canvas is emptied,
        /// both scrollbars are reset to 0, and the file is loaded as a full document (outside =
        /// true). If it does not exist, the canvas is left as it was.
        /// </summary>
        private void LinkOpener(string fileName)
        {
            if (!Path.IsPathRooted(fileName))
            {
                fileName = localpath + fileName;
            }
            if (!File.Exists(fileName))
            {
                MessageBox.Show(SSException.GetErrorText(Error.CanvasNotExist) + fileName, LangSelection.FTitle);
            }
            else
            {
                current = -1;
                controls.Clear();
                Invalidate();
                Xbar.Value = 0;
                Ybar.Value = 0;
                Cursor.Current = Cursors.WaitCursor;
                OpenXML(fileName, true);
                Cursor.Current = Cursors.Default;
            }
        }

        #endregion

        /// <summary>
        /// Passes the resizing element to the CanvasResizer overload that takes a sender.
        /// </summary>
        private void v_OnResize(CommonControl sender)
        {
            CanvasResizer(sender);
        }

        delegate void DoVCalculateMe(CalculateType e, CommonControl sender);
        /// <summary>
        /// Acts only while some element is current. A plot recalculates just itself with ReCalc(ix,
        /// ix). A math element that defines something uses the single-argument ReCalc from its
        /// index. Otherwise the element is evaluated through Action with a "#" placeholder operand
        /// and then recalculated on its own index. CalculateType.Ending skips those branches and is
        /// handled below.
        /// </summary>
        private void v_CalculateMe(CalculateType e, CommonControl sender)
        {
            if (InvokeRequired)
            {
                DoVCalculateMe gg = new DoVCalculateMe(v_CalculateMe);
                this.Invoke(gg, e, sender);
            }
            else
            {
                if (current != -1)
                {
                    if (sender is PlotControl)
                    {
                        int ix = controls.IndexOf(sender);
                        ReCalc(ix, ix);
                    }
                    else if ((sender is MathControl) && e != CalculateType.Ending)
                    {
                        MathControl var = (MathControl)sender;
                        EquImage[] arr = var.IMG;
                        if (Evaluation.DoINeedToBeRecalculated(var, Evaluation.EquCheckType.OnlyDefinitions))
                        {
                            ReCalc(controls.IndexOf(sender));
                        }
                        else
                        {
                            // For an expression ending in "=" or "—", the token array passed to
                            // Action is replaced by the arr of the first entry returned by
                            // OPZAlg.Localizer for the last token.
                            if (arr[arr.Length - 1].Text == "=" || (arr[arr.Length - 1].Text == "—"))
                            {
                                arr = OPZAlg.Localizer(var.IMG, var.IMG.Length - 1)[0].arr;
                            }
                            var.Action(arr, new EquImage[] { new EquImage("#", EquType.Operand, 0) }, e);
                            int ix = controls.IndexOf(sender);
                            ReCalc(ix, ix);
                        }
                    }
                    if (e == CalculateType.Ending)
                    {
                        // InDate is read before the possible recalculation so a change caused by
                        // it can be detected below.
                        bool iss = sender.InDate;
                        if (!sender.InDate && Evaluation.DoINeedToBeRecalculated(sender, Evaluation.EquCheckType.EqualsAndDefinitions))
                        {
                            ReCalc(controls.IndexOf(sender));
                        }
                        // The element loses focus if the recalculation changed InDate, or if it
                        // has no marked error token and no error text.
                        if (iss != sender.InDate || (((MathControl)sender).error == -1 && ((MathControl)sender).ErrorText == ""))
                            ControlUnfocus();
                    }
                }
            }
        }

        /// <summary>
        /// current is cleared before the element's Focused flag is reset. The insertion point is
        /// then moved, through Grider, to just below the element's bottom-left corner and converted
        /// to viewport coordinates for the repaint. Finally the canvas is resized and any error
        /// popup is hidden.
        /// </summary>
        private void ControlUnfocus()
        {
            if (current != -1)
            {
                CommonControl cc = controls[current];
                current = -1;
                cc.Focused = false;
                cc.RePainter();
                Point p = new Point(Grider(cc.Location.X), Grider(cc.Location.Y + cc.Size.Height));
                MousePlace = p;
                Rectangle r = new Rectangle(MousePlace.X - Xbar.Value, MousePlace.Y - Ybar.Value, gridSize, gridSize);
                Invalidate(r);
                CanvasResizer();
                ErrorHide();
            }
        }

        public delegate void XCANVASGUI(Rectangle rect);
        /// <summary>
        /// Public repaint entry point that works from any thread: off the UI thread it marshals
        /// itself back through Invoke and then invalidates only the given rectangle.
        /// </summary>
        public void DoSetCANVASUpdate(Rectangle rect)
        {
            if (InvokeRequired)
            {
                XCANVASGUI gg = new XCANVASGUI(this.DoSetCANVASUpdate);
                this.Invoke(gg, rect);
            }
            else
            {
                this.Invalidate(rect);
            }
        }

        private delegate void ELREPAINTERGUI(CommonControl sender, Rectangle e);
        /// <summary>
        /// Stores the requested rectangle in curElt and converts it to viewport coordinates using
        /// xBar and yBar. The vertical offset is currentDelta for the focused element, or
        /// AreaCommonDelta(sender) otherwise. For example, e.Y = 400 with a delta of 0 and yBar =
        /// 100 repaints from Y = 300.
        /// </summary>
        private void v_repainting(CommonControl sender, Rectangle e)
        {
            if (InvokeRequired)
            {
                ELREPAINTERGUI gg = new ELREPAINTERGUI(v_repainting);
                this.Invoke(gg, sender, e);
            }
            else
            {
                curElt = e;

                Rectangle r = new Rectangle(e.X - xBar, e.Y - (sender.Focused ? currentDelta : AreaCommonDelta(sender)) - yBar, e.Width, e.Height);

                DoSetCANVASUpdate(r);
            }
        }
        

        #region XML Logic
        /// <summary>
        /// FileMode.Create truncates an existing file before writing, so a failure during writing
        /// leaves a partial file; the error is shown in a message box and false is returned. A
        /// successful full save sets edited to UnReDoPoint, which marks the current undo position
        /// as saved. The cursor is restored in finally on both paths.
        /// </summary>
        public bool SaveToXML(string fileName, bool outside)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                using (FileStream file = new FileStream(fileName, FileMode.Create))
                {
                    SaveToXML(file, outside);
                }
                if (outside)
                {
                    edited = UnReDoPoint;
                }
            
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, LangSelection.FTitle);
                return false;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Writes a "regions" root. With outside true, it begins with a "settings" element holding
        /// the editable flag, per-language metadata and calculation options, and writes every
        /// control. With outside false, only selected controls are written and nothing else. The
        /// writer is only flushed, never closed, so the stream stays the caller's to dispose.
        /// </summary>
        public void SaveToXML(Stream stream, bool outside)
        {
            XmlTextWriter textWriter = new XmlTextWriter(stream, Encoding.UTF8);
            textWriter.Formatting = Formatting.Indented;
            // Passing true writes standalone="yes" in the XML declaration.
            textWriter.WriteStartDocument(true);
            textWriter.WriteProcessingInstruction("application", "progid=\"" + LangSelection.FTitle + "\" version=\"" + LangSelection.FVersion + "\"");
            textWriter.WriteStartElement("regions");
            if (outside)
            {
                {
                    textWriter.WriteStartElement("settings");
                    {
                        // Editable is written as "true" for every page state except ReadOnly.
                        textWriter.WriteElementString("editable", (pageState != CanvasEditStatus.ReadOnly).ToString().ToLower());
                    }
                    // Languages are visited from the last row to the first, using column 0 as the
                    // key. Metadata is written only for languages present in canvasInfo, with the
                    // key lowercased.
                    for (int x = LangSelection.Languages.GetLength(0) - 1; x >= 0; x--)
                    {
                        string langVal = LangSelection.Languages[x, 0];
                        if (canvasInfo.ContainsKey(langVal))
                        {
                            CanvasInfo canvInf = (CanvasInfo)canvasInfo[langVal];
                            textWriter.WriteStartElement("metadata");
                            textWriter.WriteAttributeString("lang", langVal.ToLower());
                            textWriter.WriteElementString("title", canvInf.Title);
                            textWriter.WriteElementString("author", canvInf.Author);
                            textWriter.WriteElementString("description", canvInf.Description);
                            textWriter.WriteElementString("company", canvInf.Company);
                            textWriter.WriteElementString("keywords", canvInf.Keywords);
                            textWriter.WriteEndElement();
                        }
                    }
                    textWriter.WriteStartElement("calculation");
                    {
                        textWriter.WriteElementString("functions", LangSelection.Type_ISO.ToString());
                        textWriter.WriteElementString("precision", LangSelection.num_ISO.ToString());
                        textWriter.WriteElementString("angle", LangSelection.corner_ISO == CornerType.Radian ? "radians" : "degrees");
                        // The global fraction mode maps All to "fraction", Auto to "auto" and
                        // anything else to "decimal".
                        textWriter.WriteElementString("fractions", LangSelection.fraction_ISO == FractionType.All ? "fraction" : LangSelection.fraction_ISO == FractionType.Auto ? "auto" : "decimal");
                        textWriter.WriteElementString("recalculation", LangSelection.autoReCalc.ToString().ToLower());
                    }
                    textWriter.WriteEndElement();
                }
                // Closes "settings"; the metadata and calculation elements are nested inside it.
                textWriter.WriteEndElement();
            }

            {
                // Full saves use the canvas origin. A selection save uses the minimum X and the
                // minimum Y of the selected controls, taken separately. For example, controls at
                // (40, 80) and (100, 20) give a start of (40, 20). An empty selection keeps (0, 0)
                // and writes no regions.
                Point start = new Point(0, 0);
                if (!outside)
                {
                    if (selected_controls.Count > 0)
                    {
                        start = new Point(int.MaxValue, int.MaxValue);
                    }
                    for (int i = 0; i < selected_controls.Count; i++)
                    {
                        if (controls[selected_controls[i]].Location.X < start.X)
                        {
                            start.X = controls[selected_controls[i]].Location.X;
                        }
                        if (controls[selected_controls[i]].Location.Y < start.Y)
                        {
                            start.Y = controls[selected_controls[i]].Location.Y;
                        }
                    }
                }
                // ind counts only written regions, so ids run 0, 1, 2… without gaps even when
                // unselected controls are skipped.
                for (int i = 0, ind = 0; i < controls.Count; i++)
                {
                    if (outside == false && controls[i].Selected == false)
                    {
                        continue;
                    }
                    CommonControl cc = controls[i];
                    textWriter.WriteStartElement("region");
                    {
                        textWriter.WriteAttributeString("id", Convert.ToString(ind++));
                        // Positions and sizes are stored in ctrlSize units using integer division.
                        // If ctrlSize were 8, X = 120 with start.X = 40 would be written as 10.
                        textWriter.WriteAttributeString("left", Convert.ToString((cc.Location.X - start.X) / ctrlSize));
                        textWriter.WriteAttributeString("top", Convert.ToString((cc.Location.Y - start.Y) / ctrlSize));
                        textWriter.WriteAttributeString("width", Convert.ToString(cc.Size.Width / ctrlSize));
                        // A plot's height excludes its embedded math control, with 5 added back.
                        // For example, a height of 300 with math height 45 is written as 260 /
                        // ctrlSize.
                        if (cc is PlotControl)
                            textWriter.WriteAttributeString("height", Convert.ToString((cc.Size.Height - ((PlotControl)cc).math.Size.Height + 5) / ctrlSize));
                        else
                            textWriter.WriteAttributeString("height", Convert.ToString(cc.Size.Height / ctrlSize));
                        textWriter.WriteAttributeString("border", cc.Border.ToString().ToLower());
                        textWriter.WriteAttributeString("color", Color2String(cc.TextColor.ToArgb()));
                        textWriter.WriteAttributeString("background-color", Color2String(cc.BackColor.ToArgb()));
                        if ((cc is MathControl) || (cc is PlotControl))
                        {
                            textWriter.WriteAttributeString("font-size", cc.FontHeight.ToString());
                            EquImage[] arr;
                            if (cc is MathControl)
                            {
                                arr = ((MathControl)cc).IMG;
                                textWriter.WriteStartElement("math");
                                // The per-element fraction mode is written only when it is not
                                // Inherit: Auto maps to "auto", All to "fraction" and others to
                                // "none". The global setting uses "decimal" instead.
                                if (((MathControl)cc).fraction_type != FractionType.Inherit)
                                {
                                    textWriter.WriteAttributeString("fraction-type",
                                                                    (((MathControl)cc).fraction_type ==
                                                                     FractionType.Auto)
                                                                        ? "auto"
                                                                        : ((MathControl)cc).fraction_type ==
                                                                          FractionType.All
                                                                              ? "fraction"
                                                                              : "none");
                                }
                                textWriter.WriteAttributeString("evaluate", ((MathControl)cc).Evaluate.ToString().ToLower());
                                // The error attribute holds the numeric errorId and is omitted
                                // when no error is set.
                                if (cc.errorId != ErrorId.NotSet) 
                                {
                                    textWriter.WriteAttributeString("error", ((int)cc.errorId).ToString());
                                }
                            }
                            else
                            {
                                arr = ((PlotControl)cc).math.IMG;
                                textWriter.WriteStartElement("plot");
                                PlotControl pc = (PlotControl)cc;
                                // Plot and render types outside the listed cases write no type or
                                // render attribute.
                                switch (pc.PType)
                                {
                                    case PlotType.Plot2D:
                                        textWriter.WriteAttributeString("type", "2d");
                                        break;
                                    case PlotType.Plot3D:
                                        textWriter.WriteAttributeString("type", "3d");
                                        break;
                                }
                                switch (pc.RType)
                                {
                                    case RenderType.Points:
                                        textWriter.WriteAttributeString("render", "points");
                                        break;
                                    case RenderType.Lines:
                                        textWriter.WriteAttributeString("render", "lines");
                                        break;
                                }

                                {
                                    // Renderer values are formatted with ToString() and the
                                    // current culture, so the decimal separator follows the
                                    // machine's settings.
                                    textWriter.WriteAttributeString("scale_x",
                                                                    ((PlotControl)cc).ren.scale_x.ToString());
                                    textWriter.WriteAttributeString("scale_y",
                                                                    ((PlotControl)cc).ren.scale_y.ToString());
                                    textWriter.WriteAttributeString("scale_z",
                                                                    ((PlotControl)cc).ren.scale_z.ToString());
                                    textWriter.WriteAttributeString("rotate_x",
                                                                    ((PlotControl)cc).ren.rotate_x.ToString());
                                    textWriter.WriteAttributeString("rotate_y",
                                                                    ((PlotControl)cc).ren.rotate_y.ToString());
                                    textWriter.WriteAttributeString("rotate_z",
                                                                    ((PlotControl)cc).ren.rotate_z.ToString());
                                    textWriter.WriteAttributeString("transpose_x",
                                                                    ((PlotControl)cc).ren.transpose_x.ToString());
                                    textWriter.WriteAttributeString("transpose_y",
                                                                    ((PlotControl)cc).ren.transpose_y.ToString());
                                    textWriter.WriteAttributeString("transpose_z",
                                                                    ((PlotControl)cc).ren.transpose_z.ToString());
                                }
                                textWriter.WriteAttributeString("evaluate", ((PlotControl)cc).Evaluate.ToString().ToLower());
                                if (cc.errorId != ErrorId.NotSet) 
                                {
                                    textWriter.WriteAttributeString("error", ((int)cc.errorId).ToString());
                                }
                            }
                            // Each token becomes one "e" element in array order, with its text as
                            // content. Operators and functions also record their child count in
                            // args, and Special tokens are written as "bracket".
                            for (int j = 0; j < arr.Length; j++)
                            {
                                textWriter.WriteStartElement("e");
                                {
                                    switch (arr[j].Type)
                                    {
                                        case EquType.Operand:
                                            textWriter.WriteAttributeString("type", "operand");
                                            break;
                                        case EquType.Operator:
                                            textWriter.WriteAttributeString("type", "operator");
                                            textWriter.WriteAttributeString("args", arr[j].ChildCount.ToString());
                                            break;
                                        case EquType.Function:
                                            textWriter.WriteAttributeString("type", "function");
                                            textWriter.WriteAttributeString("args", arr[j].ChildCount.ToString());
                                            break;
                                        case EquType.Special:
                                            textWriter.WriteAttributeString("type", "bracket");
                                            break;
                                    }
                                    textWriter.WriteString(arr[j].Text);
                                }
                                textWriter.WriteEndElement();
                            }
                            textWriter.WriteEndElement();
                        }
                        else if (cc is TextControl)
                        {
                            textWriter.WriteAttributeString("font-size", cc.FontHeight.ToString());
                            TextControl tc = (TextControl) cc;
                            // Writes one "text" element per language that has non-empty text, each
                            // holding a single "p" with the bold flag and link. A text control
                            // with no text in any language produces a region with no children.
                            for (int j = LangSelection.Languages.GetLength(0) - 1; j >= 0; j--)
                            {
                                string temp = tc.GetText(LangSelection.Languages[j, 0]);
                                if (string.IsNullOrEmpty(temp))
                                {
                                    continue;
                                }
                                textWriter.WriteStartElement("text");
                                textWriter.WriteAttributeString("lang", LangSelection.Languages[j, 0].ToLower());
                                textWriter.WriteStartElement("p");
                                {
                                    textWriter.WriteAttributeString("bold", tc.bold.ToString().ToLower());
                                    textWriter.WriteAttributeString("href", tc.link.ToString());
                                    textWriter.WriteString(temp);
                                }
                                textWriter.WriteEndElement();
                                textWriter.WriteEndElement();
                            }
                        }
                        else if (cc is AreaControl)
                        {
                            // Area regions always get the same fixed attribute values, whatever
                            // the control's state.
                            textWriter.WriteStartElement("area");
                            textWriter.WriteAttributeString("single", "true");
                            textWriter.WriteAttributeString("is-collapsed", "true");
                            textWriter.WriteAttributeString("name", "");
                            textWriter.WriteAttributeString("show-name", "false");
                            textWriter.WriteEndElement();
                        }
                        else if (cc is PictureControl)
                        {
                            textWriter.WriteStartElement("picture");
                            textWriter.WriteStartElement("raw");
                            textWriter.WriteAttributeString("format", "png");
                            MemoryStream memstr = new MemoryStream();
                            ((PictureControl)cc).ExportImage().Save(memstr, System.Drawing.Imaging.ImageFormat.Png);
                            byte[] temp = memstr.ToArray();
                            textWriter.WriteBinHex(temp, 0, temp.Length);
                            textWriter.WriteEndElement();
                            textWriter.WriteEndElement();
                        }
                    }
                    textWriter.WriteEndElement();

                }
            }
            // Closes the "regions" root element.
            textWriter.WriteEndElement();
            textWriter.Flush();
        }
        #endregion
        #region Canvas element Logic
        /// <summary>
        /// adds element to canvas
        /// </summary>
        /// <param name="control">element</param>
        /// <param name="location">location on the canvas</param>
        /// <param name="addToPage">add to list of controls</param>
        /// <param name="postProcessing">need to sort list of controls according to their index</param>
        /// <param name="makeCurrent">make element current</param>
        /// <param name="addToHistory">add item to history</param>
        /// <returns>index of the element, or -1</returns>
        private int ElementCreater(CommonControl control, Point location, bool addToPage, bool postProcessing, bool makeCurrent, bool addToHistory)
        {
            // Subscribes the canvas handlers to the element's events, which routes all element
            // activity into the methods of this class. Each call adds new subscriptions, so a
            // control passed twice would raise each handler twice.
            control.Location = location;
            control.errorprovider += v_errorprovider;
            control.CalculateMe += v_CalculateMe;
            control.repainting += v_repainting;
            control.OnResize += v_OnResize;
            control.OnLinkClick += v_OnLinkClick;
            control.historyChanged += v_history;
            control.drawCustomLine += control_drawCustomLine;
            control.onShowError += DoPrepareError;
            control.onShowResult += Evaluation_onShowResult;
            control.setControlEvaluationState += SetEvaluation_onShowResult;
            // The return value is the Add index when the control is only added. It becomes -1
            // after postProcessing, because sorting moves items. With makeCurrent, it is the
            // post-sort IndexOf, which also becomes current. The history entry records whatever
            // current is at that point, even if it was not changed here.
            int ind = -1;
            if (addToPage)
            {
                ind = controls.Add(control);
                CanvasResizer();
            }
            if (postProcessing)
            {
                controls.Sort();
                ind = -1;
            }
            if (makeCurrent)
            {
                ind = current = controls.IndexOf(control);
                DeleteRedCross();
                control.Focus();
            }
            if (addToHistory)
            {
                UndoRedoManager(control, UnReDoType.ControlAdd, current);
            }
            return ind;
        }

        /// <summary>
        /// An empty name or a missing file returns false, with a message only when outside.
        /// selfFile is set before loading, so it changes even if the load then fails. A failed load
        /// shows the exception text and leaves localpath unchanged.
        /// </summary>
        public bool OpenXML(string fileName, bool outside)
        {
            if (fileName == "" || !File.Exists(fileName))
            {
                if (outside)
                    MessageBox.Show(SSException.GetErrorText(Error.CanvasNotExist) + fileName, LangSelection.FTitle);
                return false;
            }
            selfFile = fileName;
            try
            {
                using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    OpenXML(file, outside);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, LangSelection.FTitle);
                return false;
            }
            localpath = "";
            // Rebuilds localpath from every path component except the file name, each followed by
            // the separator. For example, "C:\docs\a.xml" gives "C:\docs\", and "/home/u/a.xml"
            // gives "/home/u/" because its first split part is empty.
            string[] arSplit = fileName.Split(Path.DirectorySeparatorChar);
            for (int x = 0; x < (arSplit.Length - 1); x++)
            {
                localpath += arSplit[x] + Path.DirectorySeparatorChar;
            }
            return true;
        }
        #endregion
    }
}

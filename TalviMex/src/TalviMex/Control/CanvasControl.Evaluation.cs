/*
 * Reads math expressions from page XML into Term lists and runs re-evaluation of the page's
 * controls on one background thread. It also carries the evaluator's callbacks for results,
 * errors, evaluation state and end time back to the UI thread: each handler re-invokes itself
 * through a private delegate when InvokeRequired is true. ReCalcInThread switches the page to
 * Calculation and starts eval.ReEvaluate, and Evaluation_onEval clears evalThread and returns the
 * page to Editable. AbortReCalc calls Evaluation_onEval directly after aborting the thread. Errors
 * appear in a popup that a timer grows from 10% to full size. Copy and paste move the page as XML
 * in a MemoryStream on the clipboard.
 */
namespace TalviMex.Control {
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Resources;
using System.Threading;

using TalviMex.Manager;
using TalviMex.Math;
using TalviMex.Math.Numeric;
using TalviMex.Math.Symbolic;

public sealed partial class CanvasControl : Control {



    private delegate void XCANVASGUI(Rectangle rect);
    private delegate void YBARGUI(int max);
    private delegate void XBARGUI(int max);

    /// <summary>
    /// Invoke signatures for the handlers below; the argument order in each object array must match
    /// these parameter lists.
    /// </summary>
    private delegate void DelegateDoPrepareError(Exception e, MathControl v, Term[] ei, Definition[] param, CalculateType value);
    private delegate void DoEvaluationOnShowResult(MathControl sender, Term[] ei, Term[] tstr2, CalculateType value);
    private delegate void DoSetEvaluationOnShowResult(CommonControl sender, bool state);
    private delegate void DoVCalculateMe(CalculateType e, CommonControl sender);
    private delegate void ELERRORPROVGUI(Exception e, int Position, Term value, CommonControl sender);
    public delegate void ELHISTORYGUI(CommonControl sender);
    private delegate void ELLINKCLICKGUI(CommonControl sender);
    private delegate void ELREPAINTERGUI(CommonControl sender, Rectangle e);
    private delegate void ERRORDISPLAYGUI(string text, Point Location, bool IsNew);

    /// <summary>
    /// Static, so a single copy of this cache is shared by every CanvasControl instance.
    /// </summary>
    private static string staticDynamicAssistanceListItemsHash = string.Empty;
    private static int staticDynamicAssistanceListItemsWidth = 0;
    private static DynamicAssistanceItem[] staticDynamicAssistanceListItems = null;
    
    private enum SelectionType : byte {
        ByRectangle ,   All ,   None ,  Testing
    }

    /// <summary>
    /// Collects the sections found while reading one expression. calculateType stays Ending unless
    /// a result element names "numeric" or "symbolic".
    /// </summary>
    private class MathExpressionData {
        public List<Term> input = new List<Term>();
        public List<Term> contract = new List<Term>();
        public List<Term> result = new List<Term>();
        public CalculateType calculateType = CalculateType.Ending;
    }



    /// <summary>
    /// Reads from the reader until an end tag of math, plot, input, contract or result, and returns
    /// the terms of the top level. Each "e" element sets type, style and args, and the text node
    /// after it becomes one Term. Nested input, contract and result elements recurse: their terms
    /// go into mathData, not into the returned list. The recursive call stops at the section's own
    /// end tag, so the outer loop resumes after it. type, arg, str and unit carry over between
    /// elements.
    /// </summary>
    private List<Term> ReadMathExpressionFromXML(XmlTextReader reader, int functionTypeOpen, ref MathExpressionData  mathData) {

        string type = "";
        int arg = 0;
        bool str = false;
        bool unit = false;
        
        List<Term> outList = new List<Term>();


        while (reader.Read()) {
            reader.MoveToContent();

            if (reader.NodeType == XmlNodeType.Element && reader.Name == "e") {

                type = reader.GetAttribute("type");
                // args is read only when the element has more than one attribute; otherwise arg
                // keeps the previous element's value. A missing value converts to 0, and a
                // non-numeric one throws.
                if ( reader.AttributeCount > 1 ) arg = Convert.ToInt16(reader.GetAttribute("args"));
                str  = reader.GetAttribute("style") == "string";
                unit = reader.GetAttribute("style") == "unit";

                // An empty element has no text node, so a placeholder operand is added: "" for
                // string style, ' for unit style, # otherwise.
                if ( reader.IsEmptyElement ) {
                    if ( str      ) outList.Add(new Term("\"\"" , TermType.Operand     , 0)); else
                    if ( unit     ) outList.Add(new Term("\'"  , TermType.Operand     , 0)); else
                                outList.Add(new Term("#"   , TermType.Operand     , 0));
                }


            } else

            if (reader.NodeType == XmlNodeType.Element && reader.Name == "input") { 
                mathData.input = ReadMathExpressionFromXML(reader, functionTypeOpen, ref mathData);
            } else 

            if (reader.NodeType == XmlNodeType.Element && reader.Name == "contract") { 
                mathData.contract = ReadMathExpressionFromXML(reader, functionTypeOpen, ref mathData);
            } else 

            if (reader.NodeType == XmlNodeType.Element && reader.Name == "result") { 
                
                // A missing action gives null, which the switch sends to default, so the type
                // becomes Ending.
                string action = reader.GetAttribute("action");
                 
                switch (action) { 
                    case "numeric"  : mathData.calculateType = CalculateType.Numeric ; break;
                    case "symbolic" : mathData.calculateType = CalculateType.Symbolic; break;
                    default         : mathData.calculateType = CalculateType.Ending  ; break;
                }
                 
                mathData.result=ReadMathExpressionFromXML(reader, functionTypeOpen, ref mathData);

            } else

            if (reader.NodeType == XmlNodeType.EndElement) {

                // Names are compared in lower case; the end of an "e" element does not stop the
                // loop.
                if (
                    reader.Name.ToLower() == "math" ||
                    reader.Name.ToLower() == "plot" ||
                    reader.Name.ToLower() == "input" ||
                    reader.Name.ToLower() == "contract" ||
                    reader.Name.ToLower() == "result" 
                ) break;

            }


            // Not chained to the branches above, so every text node is converted with the type and
            // style of the last "e" element read.
            if (reader.NodeType == XmlNodeType.Text) {

                switch (type) {

                    case "operand" :

                        string st = reader.Value;
                        // Both ',' and '.' become GlobalParams.DecimalSymbol. With ',' as that
                        // symbol, "3.14" becomes "3,14", and in unit style "'3,14". String style
                        // only adds quotes and leaves the separators as written.
                        if ( str ) {
                            st = "\"" + st + "\"";
                        } else {
                            if ( unit ) st = "\'" + st.Replace(',', GlobalParams.DecimalSymbol).Replace('.', GlobalParams.DecimalSymbol);  
                                else st = st.Replace(',', GlobalParams.DecimalSymbol).Replace('.', GlobalParams.DecimalSymbol);
                        }
                        outList.Add(new Term(st, TermType.Operand, 0));
                        break;

                    case "operator" :
                        outList.Add(new Term(reader.Value, TermType.Operator, arg));
                        break;

                    case "function" :

                        string f = reader.Value;
                        if ( str ) {
                            f = "\"" + f + "\"";
                        } else {
                            if ( unit ) f = "\'" + f.Replace(',', GlobalParams.DecimalSymbol).Replace('.', GlobalParams.DecimalSymbol);
                                else f = f.Replace(',', GlobalParams.DecimalSymbol).Replace('.', GlobalParams.DecimalSymbol);
                        }

                        // When the reading's function set differs from the current one, the name
                        // is mapped by index. A functionTypeOpen of 0 looks the name up in
                        // TypeEURO and takes the TypeWORLD entry at the same index; any other
                        // value maps the opposite way. Names not found stay unchanged.
                        if (functionTypeOpen != GlobalParams.FunctionsType) {

                            string[] STYPE = functionTypeOpen == 0 ? GlobalParams.TypeEURO : GlobalParams.TypeWORLD;
                            string[] DTYPE = functionTypeOpen == 0 ? GlobalParams.TypeWORLD : GlobalParams.TypeEURO;
                            
                            for (int i = 0; i < STYPE.Length; i++) {
                                if (f == STYPE[i]) {
                                    f = DTYPE[i];
                                    break;
                                }
                            }

                        }
                        outList.Add(new Term(f, TermType.Function, arg));
                        break;

                    // A bracket is always stored as "(" with one child, whatever its text.
                    case "bracket" :
                        outList.Add(new Term("(", TermType.Bracket, 1));
                        break;

                }

            }


        }

        return outList;

    }


    /// <summary>
    /// Applies an evaluation failure to a MathControl; other senders are ignored. The control is
    /// first marked InDate and not InEvaluation. A ThreadAbortException, as raised by AbortReCalc,
    /// becomes the interrupted-by-user error. Any other error takes the exception's message and id.
    /// Except for the early return below, the control then gets the original terms with a single
    /// "#" operand as its result.
    /// </summary>
    private void DoPrepareError(Exception e, CommonControl sender, Term[] ei, Definition[] param, CalculateType value) {

        if (this.InvokeRequired) {
            DelegateDoPrepareError del = new DelegateDoPrepareError(DoPrepareError);
            this.Invoke(del, new object[] { e, sender, ei, param, value });
            return;
        }

        if (sender is MathControl) {

            MathControl mSender = (MathControl)sender;

            mSender.InDate = true;
            mSender.InEvaluation = false;
            
            if (e is ThreadAbortException) {
                mSender.ErrorText = EvaluationException.GetErrorText(Errors.ProcessingInterruptedByUser);
                mSender.errorId = Errors.ProcessingInterruptedByUser;

                if (mSender.Focused)
                    DoErrorDisplay(mSender.ErrorText, new Point(mSender.Location.X + 2, mSender.Bottom), true);
                    
            } else {

                mSender.ErrorText = e.Message;
                mSender.errorId = EvaluationException.GetErrorId(e);

                // Only a VariableNotDefinedException with an inner exception reaches this block;
                // the inner message is parsed below as an index into ei.
                if (e is VariableNotDefinedException && e.InnerException != null) {

                    if (value == CalculateType.Ending && mSender.Focused) {
                        // && binds tighter than ||: the last term is a Function, or there is
                        // exactly one term and it is an Operand.
                        if (ei[ei.Length - 1].Type == TermType.Function || ei.Length == 1 && ei[ei.Length - 1].Type == TermType.Operand) {
                            bool b=false;

                            // b starts true for an operand, or for a function that
                            // Function.Contains does not know.
                            if (ei[ei.Length - 1].Type==TermType.Function) {
                                b=!Function.Contains(ei[ei.Length - 1].Text);
                            } else {
                                b=true;
                            }

                            if (b) {
                                // Scans each enabled IPluginHandleEvaluation's TermsHandled from
                                // last to first. A function matches on text when the child counts
                                // are equal or the handled entry has ChildCount -1. An operand
                                // needs both text and child count equal. The first match clears b
                                // and ends both loops.
                                foreach (PluginInfo pi in GlobalParams.Plugins) {
                                    if (pi.Enabled && pi.Plugin is IPluginHandleEvaluation) {
                                        IPluginHandleEvaluation ip = (IPluginHandleEvaluation)pi.Plugin;
                                        for (int i=ip.TermsHandled.Length-1; i>=0;i--) { 
                                            if (ei[ei.Length - 1].Type == TermType.Function && ip.TermsHandled[i].Text==ei[ei.Length - 1].Text) {
                                                if (ip.TermsHandled[i].ChildCount==ei[ei.Length - 1].ChildCount || ip.TermsHandled[i].ChildCount==-1) {
                                                    b=false; break;
                                                }
                                            }
                                            
                                            if (ei[ei.Length - 1].Type == TermType.Operand && ip.TermsHandled[i].Text==ei[ei.Length - 1].Text && ip.TermsHandled[i].ChildCount==ei[ei.Length - 1].ChildCount) {
                                                b=false; break;
                                            }

                                        }
                                        if (!b) break;
                                    }
                                }
                            }

                            if (!eval.ParamContainsElement(param, ei[ei.Length - 1])) {

                                if (b) {

                                    // Instead of reporting the error, the terms are put back and
                                    // watch is set at the end of the last term. watch[1] is the
                                    // text length for a function and one less otherwise, so a lone
                                    // operand "abc" gives watch {0, 2}. Action("←") runs, the
                                    // error text is cleared, and the method returns without
                                    // writing a "#" result.
                                    mSender.Terms = ei;
                                    mSender.watch[0] = mSender.Terms.Length - 1;
                                    if (mSender.Terms[mSender.Terms.Length - 1].Type == TermType.Function) mSender.watch[1] = mSender.Terms[mSender.Terms.Length - 1].Text.Length;
                                                                                                      else mSender.watch[1] = mSender.Terms[mSender.Terms.Length - 1].Text.Length - 1;
                                    mSender.Action("←");
                                    mSender.ErrorText = "";

                                    return; 


                                }


                            }
                        }
                    }



                    // Convert.ToInt32 throws if the inner message is not a number. Only an index
                    // inside ei reaches dec_errorprovider_nu.
                    int errIndex = Convert.ToInt32(e.InnerException.Message);


                    if (ei != null && ei.Length > errIndex) {

                        mSender.dec_errorprovider_nu(e, errIndex, ei[errIndex]);
                    
                    }


                }


                // The popup is placed 2 pixels right of the control's left edge, just below its
                // bottom.
                if (mSender.Focused) {
                    mSender.InDate = true;
                    DoErrorDisplay(e.Message, new Point(mSender.Location.X + 2, mSender.Bottom), true);
                }

                
            }

            mSender.Action(ei, new Term[] { new Term("#", TermType.Operand, 0) }, value);
        }

    }


    /// <summary>
    /// Shows the error popup at a location given in page coordinates, shifted by xBar and yBar. For
    /// a new error the full size is saved and the popup shrinks to 10%, so 200×40 becomes 20×4. The
    /// timer then grows it back.
    /// </summary>
    private void DoErrorDisplay(string text, Point Location, bool IsNew) {

        if (this.InvokeRequired) {
            ERRORDISPLAYGUI del = new ERRORDISPLAYGUI(DoErrorDisplay);
            this.Invoke(del, new object[] { text, Location, IsNew });
            return;
        }

        Location.X -= xBar;
        Location.Y -= yBar;

        currentError.Location = Location;
        currentError.Text = text;

        if (IsNew) {

            errordisplay_timer.Enabled = true;
            errortimer_inc = 1;
            currenterror_size = new Size(currentError.Size.Width, currentError.Size.Height);
            currentError.Size = new Size((int)(currenterror_size.Width * 0.1), (int)(currenterror_size.Height * 0.1));

        }

        currentError.Visible = true;

    }



    /// <summary>
    /// Passes the result terms to the control's Action and marks it InDate. Senders that are not a
    /// MathControl are ignored.
    /// </summary>
    private void Evaluation_onShowResult(CommonControl sender, Term[] ei, Term[] tstr2, CalculateType value) {

        if (this.InvokeRequired) {
            DoEvaluationOnShowResult del = new DoEvaluationOnShowResult(Evaluation_onShowResult);
            this.Invoke(del, new object[] { sender, ei, tstr2, value });
            return;
        }

        if (sender is MathControl) {

            MathControl mSender = (MathControl)sender;
             
            mSender.Action(ei, tstr2, value);
            mSender.InDate = true;

        }

    }

    /// <summary>
    /// Takes the MathControl itself, or a PlotControl's math; any other sender is ignored.
    /// </summary>
    private void SetEvaluation_onShowResult(CommonControl sender, bool state) {

        if (this.InvokeRequired) {
            DoSetEvaluationOnShowResult del = new DoSetEvaluationOnShowResult(SetEvaluation_onShowResult);
            this.Invoke(del, new object[] { sender, state });
            return;
        }

        MathControl mSender = null;

        if (sender is MathControl) mSender = (MathControl)sender;
        else if (sender is PlotControl) mSender = ((PlotControl)sender).math;

        if (mSender != null) {
            mSender.InEvaluation = state;
        }

    }




    private delegate void DoSetEvalEndValue(DateTime end);

    /// <summary>
    /// evalEnd is written only on the UI thread; evaluation callbacks may arrive from the
    /// evaluation thread.
    /// </summary>
    private void SetEvalEndValue(DateTime end) {

        if (this.InvokeRequired) {
            DoSetEvalEndValue del = new DoSetEvalEndValue (SetEvalEndValue);
            this.Invoke(del, new object[] { end });
            return;
        }

        evalEnd = end;   
    
    }


    

    /// <summary>
    /// Each tick scales the saved size by errortimer_inc/10. DoErrorDisplay sets errortimer_inc to
    /// 1, so ticks 1 to 10 go from 10% to full size. For 200×40, the tick with errortimer_inc 5
    /// gives 100×20. After the tenth tick errortimer_inc is 11 and the timer stops.
    /// </summary>
    private void errordisplay_timer_Tick(object sender, EventArgs e) {

        currentError.Size = new Size((int)(currenterror_size.Width * ( (double)errortimer_inc / 10 ) ), (int)(currenterror_size.Height * ( (double)errortimer_inc / 10 ) ));     
        currentError.Invalidate();    
        errortimer_inc++;
        
        if (errortimer_inc == 11) {
            errordisplay_timer.Enabled = false;
        }

    }

    /// <summary>
    /// Only hides the popup; a running grow timer is left enabled.
    /// </summary>
    private void ErrorHide() {
        if (currentError.Visible) {
            currentError.Visible = false;
        }

    }

    /// <summary>
    /// One-shot handler: it unsubscribes before recalculating, so later location changes do not
    /// trigger it again. It uses the range saved by ReCalcInThread and goes through the
    /// IsAutoReCalc check in ReCalc.
    /// </summary>
    private void CommonControl_onSmoothLocationChanged() {
        
        CommonControl.onSmoothLocationChanged -= new SmoothLocationChangedEventHandler(CommonControl_onSmoothLocationChanged);

        ReCalc(reCalcFrom, reCalcTo);
    
    }




    /// <summary>
    /// These overloads evaluate only when GlobalParams.IsAutoReCalc is set; ReCalcInThread skips
    /// that check. With no controls, the end index is -1 and the bounds check rejects it.
    /// </summary>
    internal void ReCalc() {
        ReCalc(0);
    }

    private void ReCalc(int startIndex) {
        ReCalc(startIndex, this.controls.Count - 1);
    }

    private void ReCalc(int startIndex, int endIndex) {
        if (GlobalParams.IsAutoReCalc) {
            ReCalcInThread(startIndex, endIndex);
        }
    }


    /// <summary>
    /// Only one evaluation thread runs at a time; any call made while one is running, or while an
    /// aborted one has not yet ended, is dropped.
    /// Bounds accept indexes up to controls.Count, which is one past the last index.
    /// </summary>
    public void ReCalcInThread(int startIndex, int endIndex) {

        // With 5 controls, (0, 5) passes while (0, 6) and (-1, 4) are rejected. Only an Editable
        // page starts an evaluation.
        if (pageState != CanvasEditStatus.Editable || startIndex > controls.Count || startIndex < 0 || endIndex > controls.Count || endIndex < 0) return;

        if (evalThread == null && (abortedEvalThread == null || !abortedEvalThread.IsAlive)) {

            // While controls are still moving, the range is stored and evaluation is deferred to
            // the location-changed event instead of starting now.
            if (!CommonControl.ReadyToChangeLocation()) {
                reCalcFrom=startIndex;
                reCalcTo=endIndex;
                CommonControl.onSmoothLocationChanged+=new SmoothLocationChangedEventHandler(CommonControl_onSmoothLocationChanged);
                return;
            } 

            // The evaluator gets the live controls list and range before the thread starts.
            // IsBackground lets the process exit without waiting for it.
            eval.Controls = this.controls;
            eval.StartIndex = startIndex;
            eval.EndIndex = endIndex;

            evalThread = new Thread(eval.ReEvaluate);
            evalThread.Name = "Evaluation";
            evalThread.IsBackground = true;
                
            // Both timestamps start equal; SetEvalEndValue later moves evalEnd.
            evalEnd = evalStart = DateTime.Now;
                  
            // Setting Calculation before Start makes later ReCalcInThread calls return at the
            // first check until Evaluation_onEval restores Editable.
            pageState = CanvasEditStatus.Calculation;
            PageStatusManager(false);
            // Reports the range as text, for example "2,7" for indexes 2 to 7.
            ControlStatusChanged(null, UnReDoType.Control, startIndex.ToString() + "," + endIndex.ToString());
                
            evalThread.Start();
        
        }


    }

    /// <summary>
    /// Kept after an abort so that no new evaluation starts until the aborted thread is no longer
    /// alive.
    /// </summary>
    private Thread abortedEvalThread = null;

    /// <summary>
    /// Aborting raises a ThreadAbortException in the evaluation thread, which DoPrepareError turns
    /// into the interrupted-by-user error. Evaluation_onEval then runs at once, so the page is
    /// Editable again right away. Does nothing when no evaluation is running.
    /// </summary>
    public void AbortReCalc() {
   
        if (evalThread != null) {

            abortedEvalThread = evalThread;
            evalThread.Abort();
            Evaluation_onEval("abort");
        
        }
    
    }


    /// <summary>
    /// The action text is not read. It clears the thread and the pending range, stores the end time
    /// and makes the page Editable.
    /// </summary>
    private void Evaluation_onEval(string action) {

        evalThread = null;

        reCalcFrom=-1;
        reCalcTo=-1;

        SetEvalEndValue(DateTime.Now);

        pageState = CanvasEditStatus.Editable;
        PageStatusManager(false);

        
    }

    /// <summary>
    /// Reads only evalThread, which Evaluation_onEval clears.
    /// </summary>
    public bool IsEvalutionInProgress {
        get {
            return !(evalThread == null);
        }
    }


    /// <summary>
    /// A null object is ignored and leaves clipboardStatus unchanged.
    /// </summary>
    private void ClipboardSetObject(Object text) {

        if (text != null) {
            Clipboard.SetDataObject(text);
            this.clipboardStatus = ClipboardStatus.HasData;
                      
        }

    }

    /// <summary>
    /// Saves the page as XML into memory and rewinds to position 0, so that a reader of the custom
    /// "MemoryStream" format starts at the beginning.
    /// </summary>
    private void ClipboardSetData() {

        System.IO.MemoryStream ms=new System.IO.MemoryStream();
        SaveToXML(ms, false);
        ms.Position=0;

        IDataObject di=new DataObject();
        di.SetData("MemoryStream", ms);

        ClipboardSetObject(di);
        ms.Flush();

    }


    /// <summary>
    /// Returns false when the clipboard has no "MemoryStream" data or when any step throws.
    /// Otherwise it deselects the current controls from last to first, loads the XML, and runs
    /// SelectControls with Testing.
    /// </summary>
    private bool ClipboardGetData() {

        try {

            IDataObject di=Clipboard.GetDataObject();

            if (di.GetDataPresent("MemoryStream")) {
                
                if (selected_controls.Count > 0) {
                    for (int i = selected_controls.Count - 1; i >= 0; i--) selected_controls[i].Selected = false;
                }

                System.IO.MemoryStream ms=(System.IO.MemoryStream)di.GetData("MemoryStream");
                OpenXML(ms, false, false);
                ms.Flush();
                SelectControls(SelectionType.Testing);
                return true;

            } else {
                return false;
            }

        } catch {
            return false;
        }

    }

    /// <summary>
    /// Returns null when there is no Unicode text or the clipboard read throws.
    /// </summary>
    private string ClipboardGetText() {

        try {

            IDataObject di = Clipboard.GetDataObject();
            if (di.GetDataPresent(DataFormats.UnicodeText)) {
                return (string)di.GetData(DataFormats.UnicodeText);
            }
        
        } catch { }
        return null;

    }

    /// <summary>
    /// Returns null when there is no bitmap or the clipboard read throws.
    /// </summary>
    private Bitmap ClipboardGetImage() {

        try {

            IDataObject di = Clipboard.GetDataObject();
                    
            if (di.GetDataPresent(DataFormats.Bitmap)) {
                return (Bitmap)di.GetData(DataFormats.Bitmap);
            }

        } catch { }
        return null;

    }


}
}

/*
 * Marshals results, errors and state changes from the background evaluation thread onto the UI
 * thread and applies them to the MathControl that raised them, and starts, tracks and aborts that
 * thread. ReCalcInThread hands the shared controls list and an index range to eval, runs
 * eval.ReEvaluate on a background thread and switches pageState to Calculation. AbortReCalc,
 * through Evaluation_onEval, clears evalThread and returns the page to Editable, so a non-null
 * evalThread marks a run in progress. Error popups grow step by step on a timer. The remaining
 * methods move canvas contents, text and images through the Windows clipboard.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.ComponentModel;

namespace BelreRex
{
	public partial class CanvasControl : Control
	{
        #region DELEGATES
		/// <summary>
		/// These delegates mirror the handler signatures so each handler can re-run itself through
		/// Control.Invoke when it is called off the UI thread.
		/// </summary>
		public delegate void ELERRORPROVGUI(Exception e, int Position, NuLib.EquImage value, CommonControl sender);
		public delegate void ELLINKCLICKGUI(CommonControl sender);
		public delegate void ELHISTORYGUI(CommonControl sender);
		public delegate void XBARGUI(int max);
		public delegate void YBARGUI(int max);
		public delegate void ELREPAINTERGUI(CommonControl sender, Rectangle e);
		public delegate void DelegateDoPrepareError(Exception e, MathControl v, NuLib.EquImage[] ei, ParamWizard param, CalculateType value);
		public delegate void DoSetEvalEndValue( DateTime end );
		public delegate void DoVCalculateMe(CalculateType e, CommonControl sender);
		public delegate void DoEvaluationOnShowResult(
			MathControl sender, NuLib.EquImage[] ei, 
			NuLib.EquImage[] tstr2, CalculateType value
			);
		public delegate void DoSetEvaluationOnShowResult(CommonControl sender, bool state);
		public delegate void XCANVASGUI( Rectangle rect );
        #endregion

        #region Constructor
        public CanvasControl()
		{
			DoubleBuffered = true;
			Init();
		}
        #endregion

        #region Variables
		/// <summary>
		/// Testing is the mode passed to SelectControls after a clipboard paste.
		/// </summary>
		private enum SelectionType
		{
			ByRectangle,
			All,
			None,
			Testing
		}
        #endregion

        /// <summary>
        /// Puts an evaluation failure onto the MathControl that raised it: sets error text and id,
        /// shows the popup when that control has focus, and ends by calling Action with one output
        /// element "#" as the result. Senders of any other type are ignored.
        /// </summary>
        public void DoPrepareError(Exception e, CommonControl sender, NuLib.EquImage[] ei, ParamWizard param, CalculateType value)
		{
			// Called from the evaluation thread; it re-enters through Invoke and returns, so the
			// control is only touched on the UI thread.
			if (InvokeRequired)
			{
				DelegateDoPrepareError d =
					(DelegateDoPrepareError)(
					delegate(Exception e_, MathControl v, NuLib.EquImage[] ei_, ParamWizard param_, CalculateType value_)
					{ DoPrepareError(e_, v, ei_, param_, value_); }
					);
				Invoke(d, e, sender, ei, param, value);
				return;
			}
			if (sender is MathControl)
			{
				MathControl v = (MathControl)sender;
				v.InDate = true;
				v.InEvaluation = false;
				int Position;
				// A ThreadAbortException gets the fixed illegal-function-or-symbol text and id
				// instead of its own message.
				if (e is ThreadAbortException)
				{
					v.ErrorText = torronex.SSException.GetErrorText(torronex.Error.EvaluateYouUsedIllegalFunctionOrSymbol);
					v.errorId = torronex.Error.EvaluateYouUsedIllegalFunctionOrSymbol;
					if (v.Focused)
					{
						string text = v.ErrorText;
						Point point = new Point(v.Location.X + 2, v.Bottom);
						this.DoErrorDisplay(text, point, true);
					}
				}
				else
				{
					v.ErrorText = e.Message;
					v.errorId = torronex.SSException.GetErrorId(e);
					// The inner exception's Message carries the index of the failing element,
					// which is parsed further down.
					if (e.InnerException != null)
					{
						// For a result request on the focused control, if the last element is not
						// a parameter and is either an output or a mathematical element that is
						// not a known function, the control takes ei back. The caret (watch) goes
						// to the last character of the last element, e.g. three elements with last
						// text "xy" give {2, 1}. It then sends "←", clears the error and returns
						// without showing a popup.
						if (value == CalculateType.result && v.Focused)
						{
							if (ei[ei.Length - 1].Type == NuLib.EquType.methematical ||
								(ei.Length == 1 && ei[ei.Length - 1].Type == NuLib.EquType.output))
							{
								if (!eval.ParamContainsElement(param, ei[ei.Length - 1]))
								{
									if (ei[ei.Length - 1].Type == NuLib.EquType.output ||
										(ei[ei.Length - 1].Type == NuLib.EquType.methematical &&
										!torronex.Function.Contains(ei[ei.Length - 1].Text)))
									{
										v.IMG = ei;
										v.watch = new Int32[] { (((MathControl)v).IMG.Length - 1), ((MathControl)v).IMG[((MathControl)v).IMG.Length - 1].Text.Length - 1 };
										v.Action("←");
										v.ErrorText = "";
										return;
									}
								}
							}
						}
						// The position is applied only when it indexes into ei. A message that is
						// not an integer makes Convert.ToInt32 throw out of this method.
						Position = Convert.ToInt32(e.InnerException.Message);
						if (ei != null && ei.Length > Position)
						{
							v.dec_errorprovider_nu(e, Position, ei[Position]);
						}
					}
					if (v.Focused)
					{
						v.InDate = true;
						string text2 = e.Message;
						Point point2 = new Point(v.Location.X + 2, v.Bottom);
						this.DoErrorDisplay(text2, point2, true);
					}
				}
				// Every MathControl path that does not return early ends here, showing "#" as the
				// output.
				v.Action(ei, new NuLib.EquImage[]
				{
					new NuLib.EquImage("#",NuLib.EquType.output, 0)
				}, value);
			}
		}

		/// <summary>
		/// Applies a successful evaluation's elements and output to the MathControl on the UI
		/// thread, then marks it in date. Other sender types are ignored.
		/// </summary>
		private void Evaluation_onShowResult(CommonControl sender, NuLib.EquImage[] ei, NuLib.EquImage[] tstr2, CalculateType value)
		{
			if (InvokeRequired)
			{
				DoEvaluationOnShowResult d =
					(DoEvaluationOnShowResult)(
					delegate(MathControl s, NuLib.EquImage[] e, NuLib.EquImage[] 
					str, CalculateType t)
					{ Evaluation_onShowResult(s, e, str, t); }
					);
				Invoke(d, sender, ei, tstr2, value);
				return;
			}
			if (sender is MathControl)
			{
				MathControl v = (MathControl)sender;
				v.Action(ei, tstr2, value);
				v.InDate = true;
			}
		}
		/// <summary>
		/// For a PlotControl the flag goes to its embedded math control, so either kind of control
		/// can be marked in or out of evaluation.
		/// </summary>
		private void SetEvaluation_onShowResult(CommonControl sender, bool state)
		{
			if (InvokeRequired)
			{
				DoSetEvaluationOnShowResult d =
					(DoSetEvaluationOnShowResult)(
					delegate(CommonControl s, bool e)
					{ SetEvaluation_onShowResult(s, e); }
					);
				Invoke(d, sender, state);
				return;
			}
			MathControl mc = null;
			if (sender is MathControl) mc = (MathControl)sender;
			else if (sender is PlotControl) mc = ((PlotControl)sender).math;
			if (mc != null) mc.InEvaluation = state;
		}

		/// <summary>
		/// Callers off the UI thread are marshalled, so evalEnd is only ever written on the UI
		/// thread.
		/// </summary>
		void SetEvalEndValue(DateTime end)
		{
			if (InvokeRequired)
			{
				DoSetEvalEndValue d = new DoSetEvalEndValue(SetEvalEndValue);
				Invoke(d, end);
			}
			else
				evalEnd = end;
		}
		/// <summary>
		/// Grows currentError towards currenterror_size by tenths: size = currenterror_size ×
		/// errortimer_inc / 10. For example, a 200×40 target at step 5 gives 100×20. The tick at
		/// step 10 draws full size, and the timer stops once the counter reaches 11.
		/// </summary>
		private void errordisplay_timer_Tick(object sender, System.EventArgs e)
		{
			ErrorControl error = currentError;
			Size grownSize = new Size((int)((double)currenterror_size.Width * ((double)errortimer_inc / 10.0)), (int)((double)currenterror_size.Height * ((double)errortimer_inc / 10.0)));
			error.Size = grownSize;
			this.currentError.Invalidate();
			this.errortimer_inc++;
			if (this.errortimer_inc == 11)
			{
				this.errordisplay_timer.Enabled = false;
			}
		}

		void ErrorHide()
		{
			if (currentError.Visible)
				currentError.Visible = false;
		}

		private void ReCalc()
		{
			this.ReCalc(0);
		}

		private void ReCalc(int startIndex)
		{
			this.ReCalc(startIndex, this.controls.Count - 1);
		}

		/// <summary>
		/// Each ReCalc overload widens a missing range to the whole controls list and starts a
		/// thread only when autoReCalc is on. Calling ReCalcInThread directly ignores that setting.
		/// </summary>
		private void ReCalc(int startIndex, int endIndex)
		{
			if (torronex.LangSelection.autoReCalc)
			{
				ReCalcInThread(startIndex, endIndex);
			}
		}

		public void ReCalcInThread()
		{
			ReCalcInThread(0, controls.Count - 1);
		}

		/// <summary>
		/// Does nothing unless the page is Editable and no thread is running. At most one
		/// evaluation runs at a time, and a further request is dropped, not queued.
		/// </summary>
		public void ReCalcInThread(int startIndex, int endIndex)
		{
			if (this.pageState != CanvasEditStatus.Editable)
			{
				return;
			}
			if (this.evalThread == null)
			{
				// eval reads the list and the range from these fields, so they must be set before
				// the thread starts.
				this.eval.controls = this.controls;
				this.eval.startIndex = startIndex;
				this.eval.endIndex = endIndex;
				this.evalThread = new Thread(new ThreadStart(this.eval.ReEvaluate));
				this.evalThread.Name = "Evaluation";
				this.evalThread.IsBackground = true;
				// Start and end begin equal, so their difference reads zero until SetEvalEndValue
				// records the finish.
				this.evalEnd = this.evalStart = System.DateTime.Now;
				// The Calculation state is set before Start, so PageStatusManager shows it at once
				// and any further ReCalcInThread call returns early.
				this.pageState = CanvasEditStatus.Calculation;
				this.PageStatusManager();
				this.evalThread.Start();
			}
		}

		/// <summary>
		/// Resets state right after aborting, so IsReCalcInProgress is already false when this
		/// returns.
		/// </summary>
		public void AbortReCalc()
		{
			if (this.evalThread != null)
			{
				this.evalThread.Abort();
				this.Evaluation_onEval("abort");
			}
		}
		
		public bool IsReCalcInProgress()
		{
			return this.evalThread != null;
		}

		private void Evaluation_onEval(string action)
		{
			this.evalThread = null;
			SetEvalEndValue(System.DateTime.Now);
			this.pageState = CanvasEditStatus.Editable;
			this.PageStatusManager();
		}

		/// <summary>
		/// Reports the same condition as IsReCalcInProgress.
		/// </summary>
		public bool IsEvalutionInProgress
		{
			get
			{
				return this.evalThread != null;
			}
		}

		/// <summary>
		/// A null argument is ignored; otherwise clipboardStatus records that data was placed.
		/// </summary>
		public void ClipboardSetObject(object text)
		{
			if (text != null)
			{
				Clipboard.SetDataObject(text);
				this.clipboardStatus = ClipboardStatus.HasData;
			}
		}

		/// <summary>
		/// Serialises the canvas with SaveToXML into a memory stream and rewinds it so readers
		/// start at the first byte. It is stored under the custom "MemoryStream" format that
		/// ClipboardGetData checks for.
		/// </summary>
		public void ClipboardSetData()
		{
			MemoryStream ms = new MemoryStream();
			this.SaveToXML(ms, false);
			ms.Position = 0;
			IDataObject obj2 = new DataObject();
			obj2.SetData("MemoryStream", ms);
			this.ClipboardSetObject(obj2);
			ms.Flush();
		}

		/// <summary>
		/// Deselects the current selection, loads the stream through OpenXML, and selects the
		/// pasted controls with SelectionType.Testing. Returns false when the format is absent or
		/// any step throws, because every exception is caught.
		/// </summary>
		public bool ClipboardGetData()
		{
			try
			{
				IDataObject obj2 = Clipboard.GetDataObject();
				if (obj2.GetDataPresent("MemoryStream"))
				{
					int i;
					if (this.selected_controls.Count > 0)
					{
						for (i = this.selected_controls.Count - 1; i >= 0; i--)
						{
							this.controls[this.selected_controls[i]].Selected = false;
						}
					}
					MemoryStream ms = (MemoryStream)obj2.GetData("MemoryStream");
					this.OpenXML(ms, false);
					ms.Flush();
					this.SelectControls(SelectionType.Testing);
					return true;
				}
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Returns null when the clipboard has no Unicode text or reading it throws.
		/// </summary>
		public string ClipboardGetText()
		{
			try
			{
				IDataObject obj2 = Clipboard.GetDataObject();
				if (obj2.GetDataPresent(DataFormats.UnicodeText))
					return (string)obj2.GetData(DataFormats.UnicodeText);
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// Returns null when the clipboard has no bitmap or reading it throws.
		/// </summary>
		public Bitmap ClipboardGetImage()
		{
			try
			{
				IDataObject obj2 = Clipboard.GetDataObject();
				if (obj2.GetDataPresent(DataFormats.Bitmap))
					return (Bitmap)obj2.GetData(DataFormats.Bitmap);
			}
			catch
			{
			}
			return null;
		}
	}
}

using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using TalviMex.Math;
using TalviMex.Manager;
using TalviMex.Drawing;

namespace TalviMex.Control
{
	/// <summary>
	/// Base class for regions with evaluable content
	/// </summary>
	public abstract class RegionEvaluable : RegionBase
	{
		#region Fields (16)

		/// <summary>
		/// Shared by every instance; the frames drawn with them sit 2 px outside the content clip
		/// rectangle.
		/// </summary>
		private static System.Drawing.Pen outOfDateSignPen = new Pen(Color.Gray);
		private static System.Drawing.Pen inEvaluationPen = new Pen(Color.LightGreen);
		private static System.Drawing.Pen errorPen = new Pen(Color.Red);
		private static System.Drawing.Brush evaluationErrorBrush = new SolidBrush(Color.Black);

		private bool isInDate;
		private bool evaluable;
		private bool showDescription;
		private OptimizationType optimization;
		private System.Windows.Forms.Timer timer;
		private string errorText;
		private System.Drawing.Color warningColor;
		private Errors errorId;
		protected Term[] terms;

		public RegionTranslatable Description;
		private bool inEvaluationFlag;
		private System.Drawing.Size layoutSize;
		internal RegionEvaluationStateEventHandler onRegionEvaluationStateChangedBinding;
		internal EvaluateActionEventHandler onEvaluationRequestBinding;
		internal KernelMessageEventHandler onKernelMessageBinding;
		internal DisplayEventHandler onDisplayBinding;
		internal ProgressEventHandler onProgressBinding;
		internal RegionEventHandler onShowAvailableTermsListBinding;
		public ElementPosition DescriptionPosition;
		private bool isPressedOnIcon;
		private System.Drawing.Size descriptionSize;
		private List<Definition> values;
		private int[] currentTermIndexes;
		private int[] selectedTermsIndexes;
		private System.Drawing.Rectangle currentCursorLocation;
		private int errorTerm;

		#endregion Fields

		/// <summary>
		/// Evaluates the region content
		/// </summary>
		/// <param name="store">The store of resulting values</param>
		public abstract void OnEvaluation(TalviMex.Math.Store store);

		#region Constructors (2)

		/// <summary>
		/// Create a default instance of RegionEvaluable (Default constructor)
		/// </summary>
		public RegionEvaluable()
		{
			// Init runs before the defaults below because ShowDescription and ErrorId go through
			// setters that read SizeDescription and the evaluation timer.
			Init();

			// default values
			DescriptionPosition = ElementPosition.Top;
			ShowDescription = false;
			evaluable = true;
			ErrorId = Errors.Null;
			optimization = GlobalParams.DefinitionOptimization;
			// Content starts as one empty operand term, so Terms is never empty.
			terms = new Term[1] { new Term(string.Empty, TermType.Operand, 0) };
			SetValues(new List<Definition>());
		}
		/// <summary>
		/// Create an instance of RegionEvaluable as copy of another one (Copy constructor)
		/// </summary>
		/// <param name="value">Another RegionEvaluable object</param>
		public RegionEvaluable(RegionEvaluable value)
			: base(value)
		{
			Init();

			// default values
			DescriptionPosition = value.DescriptionPosition;
			ShowDescription = value.ShowDescription;
			// A description is copied when it is shown or merely holds text. The text is then
			// reassigned below so SizeDescription is recomputed for the copy.
			if (value.ShowDescription || !string.IsNullOrEmpty(value.DescriptionText))
			{
				CreateDescription();
				value.Description.CopyTranslations(Description);
				Description.SetCurrentValue();
			}

			DescriptionText = value.DescriptionText;
			evaluable = value.Evaluable;

			this.ErrorId = value.ErrorId;
			this.optimization = value.Optimization;
			// Terms are deep-copied so edits to the copy never reach the source. Values start as a
			// fresh list and are not shared.
			terms = new Term[value.terms.Length];
			for (int i = terms.Length - 1; i >= 0; --i)
			{
				terms[i] = new Term(value.terms[i]);
			}
			SetValues(new List<Definition>());
		}

		#endregion Constructors

		#region Properties (19)

		/// <summary>
		/// Gets the value indicating whether all regions are evaluated and no error occurred
		/// </summary>
		public override bool InDate
		{
			set
			{
				SetInDate(value);
			}
			get
			{
				// A region counts as in date only when its own flag is set and every evaluable
				// child region is in date as well.
				foreach (RegionBase region in Regions)
				{
					if (region is RegionEvaluable && !(region as RegionEvaluable).InDate)
						return false;
				}

				return isInDate;
			}
		}

		/// <summary>
		/// Change the value of the <see cref="InDate"/> property. This method is for internal use only
		/// </summary>
		/// <param name="value">New value for the <see cref="InDate"/> property</param>
		internal virtual void SetInDate(bool value)
		{
			// Marking out of date clears ErrorText, which also resets ErrorId to Errors.Null.
			if (!value)
				ErrorText = string.Empty;

			isInDate = value;
			// The state is pushed down to all evaluable child regions.
			foreach (RegionBase region in Regions)
			{
				if (region is RegionEvaluable)
					(region as RegionEvaluable).SetInDate(value);
			}
		}

		/// <summary>
		/// Gets or sets the color of the text which is shown when a warning message is returned
		/// </summary>
		public virtual System.Drawing.Color WarningColor
		{
			get
			{
				return warningColor;
			}

			set
			{
				if (warningColor != value)
				{ warningColor = value; }
			}
		}

		/// <summary>
		/// Gets or sets the identifier of the error which evaluating resulted in
		/// </summary>
		public virtual Errors ErrorId
		{
			get
			{
				return errorId;
			}

			set
			{
				errorId = value;
			}
		}
		/// <summary>
		/// Gets or sets the text of the error which evaluating resulted in (the worksheet sets and
		/// shows it through CommonControl.ErrorText)
		/// </summary>
		public override string ErrorText
		{
			get
			{
				return errorText;
			}
			set
			{
				// An empty or null error text always resets ErrorId, so it is set after any
				// ErrorId change that goes with it.
				if (string.IsNullOrEmpty(value))
				{
					ErrorId = Errors.Null;
				}
				errorText = value;
			}
		}
		/// <summary>
		/// Gets or sets a boolean value indicating whether the region content is evaluable or simple text
		/// </summary>
		public virtual bool Evaluable
		{
			get
			{
				return evaluable;
			}
			set
			{
				if (evaluable != value)
				{
					// Turning evaluation off discards any pending error. An undo step is recorded
					// and a repaint requested only while the region is activated.
					if (!value)
						ErrorText = string.Empty;
					evaluable = value;

					if (IsActivated)
					{
						HistoryManager(HistoryRefererCommon.Evaluate);
						Invalidate();
					}
				}
			}
		}
		/// <summary>
		/// Gets or sets how the expression must be optimized prior to evaluation
		/// </summary>
		public OptimizationType Optimization
		{
			get
			{
				return this.optimization;
			}
			set
			{
				// Unlike Evaluable, this records an undo step whether or not the region is
				// activated.
				if (optimization != value)
				{
					optimization = value;
					HistoryManager(HistoryRefererCommon.Optimization);
				}
			}
		}
		/// <summary>
		/// Gets or sets a boolean value indicating whether the evaluation is in progress
		/// </summary>
		public virtual bool InEvaluation
		{
			get
			{
				// Reports true while the 200 ms delay is still pending, even though the green
				// frame is not drawn yet.
				return inEvaluationFlag || timer.Enabled;
			}
			set
			{
				// Starting only arms the timer. The flag and the frame appear on the first tick,
				// so evaluations that finish within 200 ms never show the frame.
				if (value)
				{
					timer.Enabled = value;
				}
				else
				{
					// If the timer has not fired, the flag was never set, so stopping the timer is
					// enough and no repaint is needed.
					if (timer.Enabled)
					{
						timer.Enabled = false;
					}
					else
					{
						inEvaluationFlag = value;
						Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// Specify if the region has the focus or not
		/// </summary>
		public override bool Focused
		{
			get
			{
				return base.Focused;
			}
			set
			{
				// Losing focus also takes focus from the description. Gaining focus leaves the
				// description unchanged.
				if (!value && Description != null)
					Description.Focused = value;

				base.Focused = value;
			}
		}

		/// <summary>
		/// Gets or sets a boolean value indicating whether the element has a description region
		/// </summary>
		public bool ShowDescription
		{
			get
			{
				return showDescription;
			}
			set
			{
				showDescription = value;

				if (value)
				{
					CreateDescription();

					// CreateDescription leaves Description null when the worksheet has no
					// "RegionTranslatableBase" region, so the flag is reverted.
					if (Description == null)
					{
						showDescription = false;
						return;
					}

					// Self-assignment re-runs the setter to recompute SizeDescription.
					DescriptionText = DescriptionText;
					if (IsActivated)
					{
						if (CurrentTermIndexes != null)
							CurrentTermIndexes[0] = -1;

						Description.Focused = this.Focused;
					}

					// The region grows by the description height. Setting the flag to false
					// neither shrinks the size nor removes Description.
					base.Size = new System.Drawing.Size(System.Math.Max(base.Size.Width, SizeDescription.Width), base.Size.Height + SizeDescription.Height);
				}
			}
		}

		private System.Drawing.Size SizeDescription
		{
			get { return descriptionSize; }
			set { descriptionSize = value; }
		}

		/// <summary>
		/// Gets or sets the description text
		/// </summary>
		public string DescriptionText
		{
			get
			{
				if (Description != null)
				{ return Description.ToString(); }
				return string.Empty;
			}
			private set
			{
				if (!string.IsNullOrEmpty(value))
					CreateDescription();

				if (Description != null)
				{
					Description.PrePainter();
					// The description box is padded by 6 px in width and 2 px in height, e.g. a
					// 100x20 description gives 106x22. An empty, hidden description takes no
					// space.
					if (!string.IsNullOrEmpty(value) || showDescription)
					{
						System.Drawing.Size targetSize = Description.Size;
						SizeDescription = new System.Drawing.Size(targetSize.Width + 6, targetSize.Height + 2);
					}
					else
					{
						SizeDescription = System.Drawing.Size.Empty;
					}
					if (IsActivated)
						PrePainter();
				}
			}
		}
		/// <summary>
		/// Gets or sets the size of the element
		/// </summary>
		public override System.Drawing.Size Size
		{
			get
			{
				return base.Size;
			}
			set
			{
				// layoutSize keeps the content size alone, while base.Size includes the
				// description.
				if (showDescription)
				{
					// For Right, the widths add up and the height is the taller part above the
					// shared middle line plus the taller part below it.
					if (DescriptionPosition == ElementPosition.Right)
					{
						base.Size = new System.Drawing.Size(
							value.Width + SizeDescription.Width,
							System.Math.Max(Middle, Description.Middle) + System.Math.Max(value.Height - Middle, SizeDescription.Height - Description.Middle + 4)
						);
					}
					else
					{
						// For Top, the description sits above: e.g. content 80x30 with a 106x22
						// description gives 106x52.
						base.Size = new System.Drawing.Size(System.Math.Max(value.Width, SizeDescription.Width), value.Height + SizeDescription.Height);
					}
				}
				else
				{
					base.Size = value;
				}
				layoutSize = value;
			}
		}

		/// <summary>
		/// Gets the middle of the element
		/// </summary>
		public override int Middle
		{
			get
			{
				// Based on the content height only, e.g. a height of 40 gives 16.
				return layoutSize.Height / 2 - 4;
			}
		}

		/// <summary>
		/// Gets the list of values used to evaluate the region content. This property is for internal use only
		/// </summary>
		public virtual List<Definition> Values
		{
			get { return values; }
		}

		/// <summary>
		/// Set the list of the values used to evaluate the region content. This property is for internal use only
		/// </summary>
		/// <param name="value"></param>
		internal virtual void SetValues(List<Definition> value)
		{
			values = value;
		}

		/// <summary>
		/// Gets or sets the current position of the current term
		/// </summary>
		public virtual int[] CurrentTermIndexes
		{
			get
			{
				return currentTermIndexes;
			}
			set
			{
				currentTermIndexes = value;
			}
		}
		/// <summary>
		/// Gets or sets a list defining from and to where the selection is in the content
		/// </summary>
		public virtual int[] SelectedTermsIndexes
		{
			get
			{
				return selectedTermsIndexes;
			}
			set
			{
				selectedTermsIndexes = value;
			}
		}
		/// <summary>
		/// Gets the bounds of the current term
		/// </summary>
		public virtual System.Drawing.Rectangle CurrentCursorLocation
		{
			get
			{
				return currentCursorLocation;
			}
		}

		private void SetCurrentCursorLocation(System.Drawing.Rectangle rectangle)
		{
			this.currentCursorLocation = rectangle;
		}

		/// <summary>
		/// Gets or sets the content as a list of terms
		/// </summary>
		public virtual Term[] Terms
		{
			get
			{
				return terms;
			}
			set
			{
				terms = value;
			}
		}
		/// <summary>
		/// Gets or sets the current term in case of evaluation error
		/// </summary>
		public virtual int ErrorTerm
		{
			get
			{
				return errorTerm;
			}
			set
			{
				errorTerm = value;
			}
		}

		#endregion Properties

		#region events (4)

		/// <summary>
		/// Occurs when the evaluation state has changed
		/// </summary>
		public event RegionEvaluationStateEventHandler onRegionEvaluationStateChanged
		{
			add
			{ onRegionEvaluationStateChangedBinding = (RegionEvaluationStateEventHandler)Delegate.Combine(onRegionEvaluationStateChangedBinding, value); }
			remove
			{ onRegionEvaluationStateChangedBinding = (RegionEvaluationStateEventHandler)Delegate.Remove(onRegionEvaluationStateChangedBinding, value); }
		}

		/// <summary>
		/// Occurs when the evaluation is requested
		/// </summary>
		public event EvaluateActionEventHandler onEvaluationRequest
		{
			add
			{ onEvaluationRequestBinding = (EvaluateActionEventHandler)Delegate.Combine(onEvaluationRequestBinding, value); }
			remove
			{ onEvaluationRequestBinding = (EvaluateActionEventHandler)Delegate.Remove(onEvaluationRequestBinding, value); }
		}
		internal void AddKernelMessage(KernelMessageEventHandler evt)
		{
			onKernelMessageBinding = (KernelMessageEventHandler)Delegate.Combine(onKernelMessageBinding, evt);
		}
		internal void RemoveKernelMessage(KernelMessageEventHandler evt)
		{
			onKernelMessageBinding = (KernelMessageEventHandler)Delegate.Remove(onKernelMessageBinding, evt);
		}
		internal void AddDisplay(DisplayEventHandler evt)
		{
			onDisplayBinding = (DisplayEventHandler)Delegate.Combine(onDisplayBinding, evt);
		}
		internal void RemoveDisplay(DisplayEventHandler evt)
		{
			onDisplayBinding = (DisplayEventHandler)Delegate.Remove(onDisplayBinding, evt);
		}
		internal void AddProgress(ProgressEventHandler evt)
		{
			onProgressBinding = (ProgressEventHandler)Delegate.Combine(onProgressBinding, evt);
		}
		internal void RemoveProgress(ProgressEventHandler evt)
		{
			onProgressBinding = (ProgressEventHandler)Delegate.Remove(onProgressBinding, evt);
		}

		/// <summary>
		/// Occurs when the available terms are requested
		/// </summary>
		public event RegionEventHandler onShowAvailableTermsList
		{
			add
			{ onShowAvailableTermsListBinding = (RegionEventHandler)Delegate.Combine(onShowAvailableTermsListBinding, value); }
			remove
			{ onShowAvailableTermsListBinding = (RegionEventHandler)Delegate.Remove(onShowAvailableTermsListBinding, value); }
		}

		#endregion events

		#region Initializers (4)

		private void Init()
		{
			SizeDescription	= System.Drawing.Size.Empty;
			ErrorTerm		= -1;
			errorText		= string.Empty;
			// A new region starts out of date until it is evaluated.
			isInDate		= false;
			warningColor	= GlobalParams.ControlColors[4];

			InitEvaluation();
		}
		private void InitEvaluation()
		{
			inEvaluationFlag    = false;
			timer               = new System.Windows.Forms.Timer();
			timer.Enabled       = false;
			// Delay before the in-evaluation frame is shown. It also debounces the repaint.
			timer.Interval      = 200;
			timer.Tick          += new EventHandler(OnTimerTick);
		}

		#endregion Initializers

		#region Public methods (9)

		/// <summary>
		/// Initialize the Description region, applying current worksheet settings
		/// </summary>
		public void CreateDescription()
		{
			// Idempotent. At most one description region is attached.
			if (Description != null)
				return;

			RegionBase region;

			if (Worksheet.TryGetRegionByTagName("RegionTranslatableBase", out region) && region is RegionTranslatable)
			{
				// The description is taken from the worksheet's region tagged
				// "RegionTranslatableBase". Its paint and resize events are forwarded here so the
				// host repaints and resizes with it.
				region.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9.0f, System.Drawing.FontStyle.Regular);
				region.PaintRequested += new PaintEventHandler(OnDescriptionPaintRequested);
				region.ResizeOccured += new RegionEventHandler(OnDescriptionResize);
				region.DrawBase = false;

				Description = (RegionTranslatable)region;
			}
		}

		private void OnDescriptionResize(RegionBase sender)
		{
			// Self-assignment recomputes SizeDescription after the description resizes.
			DescriptionText = DescriptionText;
		}

		private void OnDescriptionPaintRequested(RegionBase sender, System.Drawing.Rectangle rectangle)
		{
			Invalidate();
		}
		private void OnTimerTick(object sender, EventArgs e)
		{
			// One-shot. The timer is disabled on its first tick and the repaint happens only if
			// the flag changes.
			timer.Enabled = false;
			if (!inEvaluationFlag)
			{
				inEvaluationFlag = true;
				Invalidate();
			}
		}

		internal override void SetFocused(RegionBase sender, System.Drawing.Rectangle rectangle)
		{
			base.SetFocused(sender, rectangle);
		}

		/// <summary>
		/// Check or manage the evaluability of the content
		/// </summary>
		/// <returns>True if the evaluation can be requested, false otherwise</returns>
		public virtual bool CheckEvaluability()
		{ return true; }

		/// <summary>
		/// Verify some command before sending it
		/// </summary>
		/// <param name="value">The command text to send</param>
		public override void OnCommandSend(string value)
		{
			if (Description != null && Description.Focused)
			{
				Description.OnCommandSend(value);
			}
			else
			{
				base.OnCommandSend(value);
			}
		}
		/// <summary>
		/// Verify some command before sending it
		/// </summary>
		/// <param name="value">the list of terms to send</param>
		public virtual void OnCommandSend(Term[] value)
		{ }

		/// <summary>
		/// Call when the activation of this thread must be immedeately requested
		/// </summary>
		public void RequestForEvaluation()
		{
			MarkOutOfDate();
			if (onEvaluationRequestBinding != null)
			{
				onEvaluationRequestBinding(this);
			}
		}
		/// <summary>
		/// Call when the activation of the entire region is needed
		/// </summary>
		public void MarkOutOfDate()
		{
			// Has no effect when already out of date, including when only a child region is out of
			// date.
			if (InDate)
			{
				ErrorText = string.Empty;
				ErrorTerm = -1;
				SetInDate(false);
			}
		}
		/// <summary>
		/// Open the list of available terms
		/// </summary>
		public void ShowAvailableTermsList()
		{
			if (onShowAvailableTermsListBinding != null)
			{
				onShowAvailableTermsListBinding(this);
			}
		}

		/// <summary>
		/// Call when an error has just occurred
		/// </summary>
		/// <param name="e">The exception which has occurred</param>
		public void ShowError(Exception e)
		{
			if (onProgressBinding != null)
				onProgressBinding(e, this);
		}

		/// <summary>
		/// Call when the activation of the region has been completed
		/// </summary>
		/// <param name="state">True if the content of the region is evaluated, false otherwise</param>
		public void SetEvaluationState(bool state)
		{
			// Handlers are notified before the values are cleared. On failure the values and the
			// error text are kept.
			if (onRegionEvaluationStateChangedBinding != null)
			{
				onRegionEvaluationStateChangedBinding(this, state);
			}

			if (state)
			{
				Values.Clear();
				ErrorText = string.Empty;
			}
		}
		/// <summary>
		/// Call when a property of this region which can change the content lay-out been changed
		/// </summary>
		/// <param name="store">The store of resulting values</param>
		public virtual void InitLayout(TalviMex.Math.Store store)
		{
            base.PrePainter();
		}
		/// <summary>
		/// Call when an error string has just arrived
		/// </summary>
		/// <param name="e">The exception which has occurred</param>
		/// <param name="position">The position of the error term</param>
		/// <param name="value">The error term</param>
		public void ShowError(Exception e, int position, Term value)
		{
			if (onKernelMessageBinding != null)
				onKernelMessageBinding(e, position, value, this);
		}
		/// <summary>
		/// Call when a result term has just arrived
		/// </summary>
		/// <param name="terms">The list of terms</param>
		public void ShowResult(Term[] terms)
		{
			if (onDisplayBinding != null)
				onDisplayBinding(this, terms);
		}
		/// <summary>
		/// Manage the manual-save properties of this region,
		/// while a general action is going to be taken
		/// </summary>
		/// <param name="referer">The referer, i.e. the property of this region which is causing the action</param>
		public override void HistoryManager(string referer)
		{
			this.referer = referer;
			PushHistoryStep(new HistoryStepEvaluable());
		}
		/// <summary>
		/// Changes that CommonControl records (location, colours, font, border) go through
		/// HistoryManager, so that the step holds the terms too
		/// </summary>
		/// <param name="referer">The property of this region which is causing the action</param>
		public override void UndoRedoManager(string referer)
		{
			HistoryManager(referer);
		}
		/// <summary>
		/// Undo and redo apply their step through AcceptHistoryStep, which regions override
		/// </summary>
		/// <param name="step">The step to apply</param>
		protected override void UnReDoAccept(HistoryStepBase step)
		{
			AcceptHistoryStep(step);
		}
		/// <summary>
		/// Applies a step: a copy of its terms and its evaluable flag (the reverse of
		/// PushHistoryStep), then the common part (location, colours, font, border)
		/// </summary>
		/// <param name="step">The step to apply</param>
		protected override void AcceptHistoryStep(HistoryStepBase step)
		{
			if (step is HistoryStepEvaluable)
			{
				HistoryStepEvaluable last = (HistoryStepEvaluable)step;
				Term[] value = new Term[last.value.Length];
				for (int i = value.Length - 1; i >= 0; --i)
				{
					value[i] = new Term(last.value[i]);
				}
				Terms = value;
				evaluable = last.evaluate;
			}
			base.UnReDoAccept(step);
		}
		/// <summary>
		/// Add a new step into the history steps list and update the pointer
		/// </summary>
		/// <param name="action">The step to be added to the list</param>
		protected override void PushHistoryStep(HistoryStepBase action)
		{
			// The step holds a deep copy of the terms and the evaluable flag, so later edits do
			// not alter it.
			if (action is HistoryStepEvaluable)
			{
				HistoryStepEvaluable step = (HistoryStepEvaluable)action;
				step.value = new Term[Terms.Length];
				for (int i = Terms.Length - 1; i >= 0; --i)
				{
					step.value[i] = new Term(Terms[i]);
				}
				step.evaluate = evaluable;
			}
			base.PushHistoryStep(action);
		}

		/// <summary>
		/// Copy the current selected content in the clipboard
		/// </summary>
		/// <returns>true if the copy has been done, false otherwise</returns>
		public override bool Copy()
		{
			if (Description != null && Description.Focused && Description.Copy())
				return true;
			return base.Copy();
		}

		/// <summary>
		/// Paste the current content from the clipboard
		/// </summary>
		/// <returns>true if the paste has been done, false otherwise</returns>
		public override bool Paste()
		{
			// A paste into the description can change its size, so the layout is recomputed.
			if (Description != null && Description.Focused && Description.Paste())
			{
				PrePainter();
				Invalidate();
				return true;
			}
			return base.Paste();
		}

		#endregion Public methods

		#region Methods (12)

		/// <summary>
		/// Gets the size of the element
		/// </summary>
		public override System.Drawing.Size BaseSize
		{
			get
			{
				return InnerBounds.Size;
			}
		}
		/// <summary>
		/// Gets the bounds of the element
		/// </summary>
		public override Rectangle InnerBounds
		{
			get
			{
				if (showDescription)
				{
					if (DescriptionPosition == ElementPosition.Right)
					{
						// When the content middle lies above the description middle, the offset is
						// negative and the content shifts down by the difference.
						int middleDescription;
						if (Middle > Description.Middle)
							middleDescription = 0;
						else
							middleDescription = Middle - Description.Middle;
						Point pt = Location;
						return new Rectangle(pt.X, Location.Y - middleDescription, layoutSize.Width, layoutSize.Height);
					}
					else
					{
						Point pt = Location;
						// In Top position the content starts below the description box.
						return new Rectangle(pt.X, Location.Y + SizeDescription.Height, layoutSize.Width, layoutSize.Height);
					}
				}
				else
				{
					return base.InnerBounds;
				}
			}
		}

		/// <summary>
		/// Processes mouse down events for the element
		/// </summary>
		/// <param name="e">set of information</param>
		public override void OnMouseDown(MouseEventArgs e)
		{
			if (Focused && showDescription)
			{
				// Content coordinates: negative Y is the description above, X past the content
				// width is the description to the right.
				if (e.Y < 0 || e.X > layoutSize.Width - 2)
				{
					MouseEventArgs args = RecreateArgsDescription(e);
					// The grip is a 6 px strip on the description's left edge. It is only accepted
					// while focused, matching where the grip dots are painted, and the press is
					// consumed.
					if (args.X >= -3 && args.X < 3)
					{
						isPressedOnIcon = true;
						return;
					}
				}
			}

			if (showDescription && (e.Y < 0 || e.X > layoutSize.Width))
			{
				// A click in the description removes focus from child regions. A click elsewhere
				// removes it from the description. The base still receives the event either way.
				Description.OnMouseDown(RecreateArgsDescription(e));
				foreach (RegionBase region in Regions)
					region.Focused = false;
			}
			else
			{ if (Description != null) { Description.Focused = false; } }

			base.OnMouseDown(e);
		}

		/// <summary>
		/// Processes mouse move events for the element
		/// </summary>
		/// <param name="e">set of information</param>
		public override void OnMouseMove(MouseEventArgs e)
		{
			// Any move after pressing the grip toggles Top and Right once, then ends the drag.
			if (isPressedOnIcon)
			{
				if (DescriptionPosition == ElementPosition.Top)
				{
					DescriptionPosition = ElementPosition.Right;
					PrePainter();
				}
				else if (DescriptionPosition == ElementPosition.Right)
				{
					DescriptionPosition = ElementPosition.Top;
					PrePainter();
				}
				isPressedOnIcon = false;
			}
			else
			{
				if (showDescription)
				{ if (e.Y < 0 || e.X > layoutSize.Width) { Description.OnMouseMove(RecreateArgsDescription(e)); } }

				base.OnMouseMove(e);
			}
		}

		/// <summary>
		/// Processes mouse up events for the element
		/// </summary>
		/// <param name="e">set of information</param>
		public override void OnMouseUp(MouseEventArgs e)
		{
			// A press on the grip ends here even if the mouse never moved.
			isPressedOnIcon = false;

			if (showDescription)
			{ if (e.Y < 0 || e.X > layoutSize.Width) { Description.OnMouseUp(RecreateArgsDescription(e)); } }

			base.OnMouseUp(e);
		}

		private MouseEventArgs RecreateArgsDescription(MouseEventArgs e)
		{
			// Recreate parameters to pass to the Description RegionTranslatable
			MouseEventArgs args;
			// Maps to description coordinates. In Right position X is shifted by the content width
			// and Y by the difference between middles. In Top position Y = -SizeDescription.Height
			// maps to 0, e.g. -22 becomes 0 for a 22 px box.
			if (DescriptionPosition == ElementPosition.Right)
			{
				args = new MouseEventArgs(
					e.Button,
					e.Clicks,
					e.X - layoutSize.Width,
					e.Y - (Middle - Description.Middle),
					e.Delta);
			}
			else
			{
				args = new MouseEventArgs(
					e.Button,
					e.Clicks,
					e.X,
					e.Y + SizeDescription.Height,
					e.Delta);
			}
			return args;
		}

		/// <summary>
		/// Returns the type of cursor indicated by the current position
		/// </summary>
		/// <param name="e">set of information</param>
		/// <returns>CursorType</returns>
		public override CursorType GetCursorType(MouseEventArgs e)
		{
			if (showDescription)
			{
				if (e.Y < 0 || e.X > layoutSize.Width - 2)
				{
					MouseEventArgs args = RecreateArgsDescription(e);
					// The move cursor is shown over the grip whether or not the region is focused.
					if (args.X >= -3 && args.X < 3)
					{
						return CursorType.Move;
					}
					return Description.GetCursorType(RecreateArgsDescription(e));
				}
			}
			return base.GetCursorType(e);
		}

		/// <summary>
		/// Processes the paint event for the element
		/// </summary>
		/// <param name="e">set of information</param>
		public override void OnPaint(PaintEventArgs e)
		{
			// The description is painted first. Then e is replaced by a content-only clip, so the
			// status frames below surround the content and not the description.
			if (showDescription)
			{
				int middleDescription = 0;
				if (DescriptionPosition == ElementPosition.Right)
				{
					middleDescription = Middle - Description.Middle;
					// The background is the padded box minus 9 px in width and 5 px in height,
					// with a corner radius of 4.
					System.Drawing.Drawing2D.GraphicsPath gpBack = RoundedRectangle.Create(e.ClipRectangle.Left + layoutSize.Width, e.ClipRectangle.Top + middleDescription, SizeDescription.Width - 9, SizeDescription.Height - 5, 4);
					e.Graphics.FillPath(System.Drawing.SystemBrushes.Info, gpBack);
					e.Graphics.DrawPath
						(System.Drawing.Pens.Black, gpBack);
					if (Focused)
					{
						e.Graphics.FillRectangle(System.Drawing.SystemBrushes.Info, new Rectangle(e.ClipRectangle.Left + layoutSize.Width - 2, e.ClipRectangle.Top + middleDescription + 2, 3, SizeDescription.Height - 8));
						// Grip dots are spaced 5 px apart along the left edge of the description
						// box.
						for (int i = 4; i < SizeDescription.Height - 8; i += 5)
						{ e.Graphics.FillEllipse(System.Drawing.Brushes.Black, new Rectangle(e.ClipRectangle.Left + layoutSize.Width - 2, e.ClipRectangle.Top + middleDescription + i, 3, 3)); }
					}
					PaintEventArgs e2 = new PaintEventArgs(e.Graphics, new Rectangle(e.ClipRectangle.Left + layoutSize.Width + 3, e.ClipRectangle.Top + middleDescription + 2, SizeDescription.Width - 9, SizeDescription.Height - 5));
					Description.OnPaint(e2);
					e = new PaintEventArgs(e.Graphics, new Rectangle(e.ClipRectangle.Left, e.ClipRectangle.Top, layoutSize.Width - 8, layoutSize.Height - 8));
				}
				else
				{
					System.Drawing.Drawing2D.GraphicsPath gpBack = RoundedRectangle.Create(e.ClipRectangle.Left, e.ClipRectangle.Top - SizeDescription.Height, SizeDescription.Width - 9, SizeDescription.Height - 5, 4);
					e.Graphics.FillPath(System.Drawing.SystemBrushes.Info, gpBack);
					e.Graphics.DrawPath(System.Drawing.Pens.Black, gpBack);
					if (Focused)
					{
						e.Graphics.FillRectangle(System.Drawing.SystemBrushes.Info, new Rectangle(e.ClipRectangle.Left - 2, e.ClipRectangle.Top - SizeDescription.Height + middleDescription + 2, 3, SizeDescription.Height - 8));
						for (int i = 4; i < SizeDescription.Height - 8; i += 5)
						{ e.Graphics.FillEllipse(System.Drawing.Brushes.Black, new Rectangle(e.ClipRectangle.Left - 2, e.ClipRectangle.Top - SizeDescription.Height + middleDescription + i, 3, 3)); }
					}
					PaintEventArgs e2 = new PaintEventArgs(e.Graphics, new Rectangle(e.ClipRectangle.Left + 3, e.ClipRectangle.Top - SizeDescription.Height + 2, SizeDescription.Width - 9, SizeDescription.Height - 5));
					Description.OnPaint(e2);
					e = new PaintEventArgs(e.Graphics, new Rectangle(e.ClipRectangle.Left, e.ClipRectangle.Top, layoutSize.Width - 8, e.ClipRectangle.Height - SizeDescription.Height));
				}
			}

			// The description's own DrawBase is false, so for it painting stops here.
			if (!DrawBase)
				return;

			base.OnPaint(e);

			// A small black square at the top right marks non-evaluable content.
			if (!FixedLayout && !evaluable)
			{ e.Graphics.FillRectangle(evaluationErrorBrush, e.ClipRectangle.Right - 4, e.ClipRectangle.Top - 2, 6, 6); }

			if (Focused && !showValues && !isInDate)
			{
				e.Graphics.DrawRectangle(outOfDateSignPen, e.ClipRectangle.Left - 2, e.ClipRectangle.Top - 2, e.ClipRectangle.Width + 3, e.ClipRectangle.Height + 3);
			}
			// The green in-evaluation frame takes precedence over the red error frame.
			if (inEvaluationFlag)
			{ e.Graphics.DrawRectangle(inEvaluationPen, e.ClipRectangle.X - 2, e.ClipRectangle.Y - 2, e.ClipRectangle.Width + 3, e.ClipRectangle.Height + 3); }
			else
			{
				if (!string.IsNullOrEmpty(ErrorText))
				{ e.Graphics.DrawRectangle(errorPen, e.ClipRectangle.X - 2, e.ClipRectangle.Y - 2, e.ClipRectangle.Width + 3, e.ClipRectangle.Height + 3); }
			}
		}

		#endregion Methods (12)
	}
}

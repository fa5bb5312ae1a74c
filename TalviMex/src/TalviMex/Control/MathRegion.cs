/*
 * Implements an editable math region that keeps a term list plus a separate units part, per-region
 * number-formatting overrides and mouse-driven editing. Mouse down picks a term and checks whether
 * the press landed on the resize corner of a matrix, system or line function. If so, mouse move
 * rebuilds that function's terms with a new row and column count, and mouse up records the change
 * in history. Otherwise, dragging the mouse turns the pressed term and the term under the pointer
 * into a selection range. The fields currentTermIndexes, selectedTermsIndexes and
 * currentManagerTermIndex carry this state between the three handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TalviMex.Manager;
using System.Drawing;
using NuLib;
using System.Drawing.Printing;

namespace TalviMex.Control
{
    public partial class MathRegion : RegionEvaluable, IRegionWithEditableText, IRegionWithInputData, IRegionWithTooltip
    {
        /// <summary>
        /// Terms that follow the last item separator, split off by SplitUnits; the default is a
        /// single empty number term.
        /// </summary>
        private Term[] units;
        /// <summary>
        /// Snapshot of the terms of the matrix being resized, taken on mouse down and cleared on
        /// mouse up; GetMatrixModifiedTerms reads its trailing rows, columns and function terms.
        /// </summary>
        private Term[] expressionItems;
		/// <summary>
		/// -1 means no region override, so GetDP falls back to the global setting;
		/// exponentialThreshold uses the same convention with GetET.
		/// </summary>
		private int decimalPlaces = -1;
		private int exponentialThreshold = -1;
		private int curMouseX;
		private int curMouseY;
		private int cellsPerRow;
		/// <summary>
		/// Index of the matrix function term whose corner is being dragged, or -1 when no resize
		/// drag is active.
		/// </summary>
		private int currentManagerTermIndex;
        private int[] currentTermIndexes;
        /// <summary>
        /// Pair of first and last selected term indexes; both -1 means nothing is selected.
        /// </summary>
        private int[] selectedTermsIndexes;
        private bool isMouseDown;
        private bool showInputs;
        /// <summary>
        /// Anchor point of the resize drag; OnMouseMove measures row and column steps from it.
        /// </summary>
        private Point currentManagerPosition;
        private Graphics litelGraphics;
        public DrawInfo[] finish;
        public DrawMemory[] mem;
        public Term ActiveTerm;
        private int middle;
        public bool bracket = false;
        public bool rename = false;
        public Point bracketPnt1;
        public Point bracketPnt2;
        public int Inc;
        public int curLineClr;
        public int curFontClr; 
        public int finishNum = 0;
        public List<int> termsToRename;
		public FractionsType fraction_type;
        /// <summary>
        /// Static cache shared by all regions and filled once, so plugins added to
        /// GlobalParams.Plugins after the first call are not picked up.
        /// </summary>
        private static List<PluginInfo> plugins;
        private EditInfo editInfo;
        private bool needCalculation;
        private bool useAutomaticSwapping = true;

        public MathRegion()
        {
			useAutomaticSwapping = true;
            units = new Term[] { new Term("", TermType.Number, 0) };
            decimalPlaces = -1;
			exponentialThreshold = -1;
			showInputs = false;
            fraction_type = GlobalParams.FractionsTypeNumeric;
            Init();
        }

		/// <summary>
		/// Copies each units term with the Term copy constructor, so the new region and the source
		/// do not share units entries.
		/// </summary>
		public MathRegion(MathRegion value)
			: base((RegionEvaluable)value)
		{
			this.units = new Term[value.units.Length];
			for (int i = this.units.Length - 1; i >= 0; i--)
			{
                this.units[i] = new Term(value.units[i]);
			}
			this.useAutomaticSwapping = value.useAutomaticSwapping;
			this.decimalPlaces = value.decimalPlaces;
			this.exponentialThreshold = value.exponentialThreshold;
			this.showInputs = value.showInputs;
			this.fraction_type = value.fraction_type;

			this.Init();
		}

        /// <summary>
        /// Returns the region's own decimal places, or the global value while the field still holds
        /// the -1 sentinel.
        /// </summary>
        internal int GetDP()
		{
			if(this.decimalPlaces == -1)
			{
				return GlobalParams.DecimalPlaces;
			}
			return this.decimalPlaces;
		}

        internal void SetDP(int value)
        {
            this.decimalPlaces = value;
        }

        internal int GetET()
		{
			if(this.exponentialThreshold == -1)
			{
				return GlobalParams.ExponentialThreshold;
			}
			return this.exponentialThreshold;
		}

        internal void SetET(int value)
        {
            this.exponentialThreshold = value;
        }

        internal bool GetDataInput()
		{
			return this.showInputs;
		}

        internal void SetDataInput(bool value)
        {
			this.showInputs = value; 
        }   

        public Term[] Units
		{
			get
			{
				return this.units;
			}
			set
			{
				this.units = value;
			}
		}

        public override string ErrorText
        {
            get
            {
                return base.ErrorText;
            }
            set
            {
                // Clearing the error text also clears the index of the erroneous term, so no term
                // stays marked once the error is gone.
                if (string.IsNullOrEmpty(value))
                    ErrorTerm = -1;
                base.ErrorText = value;
            }
        }

		public override bool Focused
		{
			get
			{
				return base.Focused;
			}
			set 
			{
				// Losing or gaining focus drops the active term and stops any rename in progress
				// before the base state changes.
				if (this.ActiveTerm != Term.Empty)
				{
					this.ActiveTerm = Term.Empty;
				}
                if (rename)
					EndRename();
				base.Focused = value;
			}
		}
		
		public override int Middle
        {
            get
            {
				return middle;
            }
        }

        public override int[] CurrentTermIndexes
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

        public override int[] SelectedTermsIndexes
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
        /// When the expression ends with a two-operand item separator, the terms are split at that
        /// last position and the result becomes the units; otherwise units stay as they were.
        /// </summary>
        internal void SplitUnits()
        {
            if (terms[terms.Length - 1] == new Term(Functions.ItemSeparator, TermType.Operator, 2))
            {
                units = Expression.SplitSingle(terms, terms.Length - 1, 1);
            }
            if (GlobalParams.Debug)
            {
                GlobalParams.AppendToLog("units: " + Converter.ToStringStandard(units), "units");
            }

        }
        /// <summary>
        /// Rebuilds the postfix terms of a matrix as elements in row-major order, then the row
        /// count, the column count and the function with rows*columns+2 arguments. It returns null
        /// when the original size cannot be read. Example: a 2x2 matrix resized to 3x2 keeps
        /// elements 0..3, appends two Zero cells for row 2, then "3", "2" and the function with 8
        /// arguments.
        /// </summary>
        private Term[] GetMatrixModifiedTerms(int rows, int columns)
		{
			int originalRows = -1;
			int originalColumns = -1;
			try
			{
				originalRows = Convert.ToInt32(this.expressionItems[this.expressionItems.Length - 3].Text);
				originalColumns = Convert.ToInt32(this.expressionItems[this.expressionItems.Length - 2].Text);
			}
			catch 
			{
			}
			// The sizes stay -1 when the stored texts fail to parse, which is what the empty catch
			// leaves behind.
			if (originalRows > -1 && originalColumns > -1)
			{
				List<Term> list = new List<Term>();
				Term[][] terms = Expression.Split(this.expressionItems, this.expressionItems.Length - 1);
				for (int i = 0; i < rows; i++)
				{
					for (int j = 0; j < columns; j++)
					{
						if (i < originalRows && j < originalColumns)
						{
							// A kept cell is found at i*originalColumns+j, so positions follow the
							// old layout even when the column count changes.
							for (int k = 0, len = terms[i * originalColumns + j].Length; k < len; k++)
							{
								list.Add(new Term(terms[i * originalColumns + j][k]));
							}
						}
						else
						{
							list.Add(new Term(Zero, TermType.Number, 0));
						}
					}
				}
				list.Add(new Term(rows.ToString(), TermType.Number, 0));
				list.Add(new Term(columns.ToString(), TermType.Number, 0));
				list.Add(new Term(this.expressionItems[this.expressionItems.Length - 1].Text, TermType.Function, rows * columns + 2));
				return list.ToArray();
			}
			return null;
		}
		/// <summary>
		/// Collects every term equal to the current term, stopping at the first item separator so
		/// the units part is never renamed.
		/// </summary>
		internal void BeginRename()
        {
            if (currentTermIndexes[0] == -1 || currentTermIndexes[0] >= terms.Length)
				return;
            this.rename = true;
            this.termsToRename = new List<int>();
            for (int i = 0, len = Calc().Length; i < len; i++)
            {
                if (terms[i].Text == Functions.ItemSeparator)
                    return;
                if (terms[currentTermIndexes[0]] == terms[i])
                    this.termsToRename.Add(i);
            }
        }
		internal void EndRename()
        {
            this.rename = false;
            this.termsToRename = new List<int>();
        }
		/// <summary>
		/// Clears rename and selection, then decides between starting a matrix resize, completing a
		/// double click and simply moving the current term.
		/// </summary>
		public override void OnMouseDown(MouseEventArgs e)
        {
			EndRename();
            bool IsSelected = false;
			// Records whether a selection existed, so the region repaints even when the clicked
			// term is unchanged.
			if(selectedTermsIndexes[0] != -1 || selectedTermsIndexes[1] != -1)
				IsSelected = true;
			this.isMouseDown = true;
			selectedTermsIndexes[0] = -1;
			selectedTermsIndexes[1] = -1;
			curMouseX = e.X;
			curMouseY = e.Y;
            // tmp holds the indexes of the term under the pointer; -1 in tmp[0] means no term.
            int[] tmp = GetTermIndexes(e);

            // if the found term is an editable matrix term -> create matrix change object
			if(tmp[0] > -1 && mem[tmp[0]].Type == TermType.Function
				&& (mem[tmp[0]].Text == Functions.Mat || 
					mem[tmp[0]].Text == Functions.Sys || 
					mem[tmp[0]].Text == Functions.Line) &&
				e.X <= mem[tmp[0]].Location.X + mem[tmp[0]].Size.Width &&
				e.X >= mem[tmp[0]].Location.X + mem[tmp[0]].Size.Width - GlobalParams.ScreenFactorAccept(6) &&
					e.Y <= mem[tmp[0]].Location.Y + mem[tmp[0]].Size.Height &&
				e.Y >= mem[tmp[0]].Location.Y + mem[tmp[0]].Size.Height - GlobalParams.ScreenFactorAccept(6) && 
				GetState(tmp[0]) != MatrixState.Resize)
            {
                // The resize handle is the bottom-right square of the function's bounds, 6 pixels
                // scaled by screen factor, and it is ignored while the matrix is in the Resize
                // state.
                currentManagerPosition = new Point(e.X, e.Y);
                currentManagerTermIndex = tmp[0];
                expressionItems = GetExpressionItems(GetCurrentMatrixIndex(currentManagerTermIndex), currentManagerTermIndex);
			}
			else
			{
				currentManagerTermIndex = -1;
				expressionItems = null;
			}
			// for double click
			if(this.dblclick.Enabled && currentTermIndexes[0] >= 0)
            {
				if(tmp[0] == currentTermIndexes[0] && tmp[1] == currentTermIndexes[1] && currentManagerTermIndex == -1)
				{
					IsSelected = true;
					this.dblclick.Enabled = false;
					this.selectedTermsIndexes = new int[] { tmp[0], tmp[0] };
					this.ExpressionSelectedEvaluationCall();
				}
			}
			// Re-arms the timer so the next press can be recognised as the second click.
			this.dblclick.Enabled = true;
			if(currentTermIndexes[0] != tmp[0] || currentTermIndexes[1] != tmp[1] || IsSelected)
			{
				currentTermIndexes = tmp;
				this.Invalidate();
			}
			base.OnMouseDown(e);
        }
		public override void OnMouseUp(MouseEventArgs e)
		{
			this.isMouseDown = false;
			if(currentManagerTermIndex != -1)
			{
				HistoryManager("CurrentManager");
				currentManagerTermIndex = -1;
				expressionItems = null;
			}
			base.OnMouseUp (e);
        }
		/// <summary>
		/// Chooses the cursor from the term under the pointer, using strict bounds so edge pixels
		/// fall through to the base cursor.
		/// </summary>
		public override CursorType GetCursorType(MouseEventArgs e)
		{
			// mem holds the laid-out term boxes, so layout is built on demand before hit testing.
			if (mem == null)
				PrePainter();
            for (int i = 0; i < mem.Length; i++)
            {
				if (mem[i].Location.X < e.X && mem[i].Location.X + mem[i].Size.Width > e.X &&
					mem[i].Location.Y < e.Y && mem[i].Location.Y + mem[i].Size.Height > e.Y)
				{
                    if (mem[i].Type == TermType.Number)
						return CursorType.Text;

					if (mem[i].Type == TermType.Function)
					{
						// FunctionTextBounds is relative to the term, hence the pointer is shifted
						// by the term's location before the test.
						if (mem[i].IsCommonFunction && mem[i].FunctionTextBounds.Contains(e.X - mem[i].Location.X, e.Y - mem[i].Location.Y))
							return CursorType.Text;
						if (this.currentTermIndexes[0] == i &&
							(mem[i].Text == Functions.Mat || mem[i].Text == Functions.Line || mem[i].Text == Functions.Sys))
						{
							int accept = GlobalParams.ScreenFactorAccept(6);
							if (e.X >= mem[i].Location.X + mem[i].Size.Width - accept &&
								e.Y >= mem[i].Location.Y + mem[i].Size.Height - accept &&
								GetState(i) != MatrixState.Resize)
							{
								return CursorType.SizeNWSE;
							}
						}						
					}
					
				}
			}
			return base.GetCursorType(e);
		}
		/// <summary>
		/// During a press, either resizes the matrix under the drag or extends the selection to the
		/// term under the pointer.
		/// </summary>
		public override void OnMouseMove(MouseEventArgs e)
		{
			if (this.isMouseDown)
			{
				if (currentManagerTermIndex > -1)
				{
					int matrixIndex;
					SizeF charSize;
					int rowsMoved;
					int columnsMoved;
					int rows;
					int columns;
					int newRows;
					int newColumns;
					Term[] oldTerm;
					Term[] newTerm;
					Term[] mat;
					int i;
					int j;
					using (Graphics g = Graphics.FromImage(new Bitmap(1, 1)))
					{
						charSize = g.MeasureString(Zero, this.Font);
						// Moves within one character cell of the anchor are ignored, so the size
						// changes only in whole cell steps.
						if (e.X > currentManagerPosition.X + (int)charSize.Width + 1 ||
							e.X < currentManagerPosition.X - (int)charSize.Width - 1 || 
							e.Y > currentManagerPosition.Y + (int)charSize.Height + 1 ||
							e.Y < currentManagerPosition.Y - (int)charSize.Height - 1)
						{
							// Steps are truncated toward zero. Example: a cell height of 15 gives
							// a step of 16, so a 35-pixel drag down adds 2 rows.
							rowsMoved = (e.Y - currentManagerPosition.Y) / ((int)charSize.Height + 1);
							columnsMoved = (e.X - currentManagerPosition.X) / ((int)charSize.Width + 1);
						}
						else
						{
							return;
						}
					}
					matrixIndex = GetCurrentMatrixIndex(currentManagerTermIndex);
					rows = -1;
					columns = -1;
					oldTerm = GetExpressionItems(matrixIndex, currentManagerTermIndex);
					try
					{
						rows = Convert.ToInt32(oldTerm[oldTerm.Length - 3].Text);
						columns = Convert.ToInt32(oldTerm[oldTerm.Length - 2].Text);
					}
					catch 
					{
					}
					newRows = rows + rowsMoved;
					newColumns = columns + columnsMoved;
					// Only a matrix keeps a column count; system and line always stay one column
					// wide.
					if (oldTerm[oldTerm.Length - 1].Text != Functions.Mat)
						newColumns = 1; // sys and line dont have columns
					if (rows > -1 && columns > -1 && newRows > 0 && newColumns > 0)
					{
						mat = GetMatrixModifiedTerms(newRows, newColumns);
						// The old matrix spans matrixIndex through currentManagerTermIndex, so the
						// prefix before it and the suffix after it are copied around the rebuilt
						// block.
						newTerm = new Term[terms.Length - oldTerm.Length + mat.Length];
						for (i = 0; i < matrixIndex; i++)
						{
							newTerm[i] = terms[i];
						}
						for (j = 0; j < mat.Length; j++)
						{
							newTerm[i] = mat[j];
							i++;
						}
						for (j = currentManagerTermIndex + 1; j < terms.Length; j++)
						{
							newTerm[i] = terms[j];
							i++;
						}
						terms = newTerm;
                        PrePainter();
						// The function term is last in the rebuilt block, so the drag keeps
						// pointing at it after the length changes.
						currentManagerTermIndex = matrixIndex + mat.Length - 1;
						this.currentTermIndexes = new int[] { currentManagerTermIndex, currentTermIndexes[1] };
						// Only the axis that changed moves its anchor, so a drag on the other axis
						// keeps accumulating from the old point.
						currentManagerPosition = new Point(columns != newColumns ? e.X : currentManagerPosition.X,
							rows != newRows ? e.Y : currentManagerPosition.Y);
						ExpressionEditedEvaluationCall();
						this.Invalidate();
					}
				}
				else if (currentTermIndexes[0] < terms.Length && currentTermIndexes[0] != -1)
				{
					// A 2-pixel dead zone around the press point keeps small jitter from starting
					// a selection.
					if (e.X < this.curMouseX - 2 || 
						e.X > this.curMouseX + 2 || 
						e.Y < this.curMouseY - 2 || 
						e.Y > this.curMouseY + 2 )
					{
						int[] tmp = new int[] { selectedTermsIndexes[0], selectedTermsIndexes[1] };
						int[] tmp2 = GetTermIndexes(e);
						if (tmp2[0] >= 0 && tmp2[0] < terms.Length)
						{
							// Orders the pair so selectedTermsIndexes[0] is never greater than
							// [1], whichever way the drag goes.
							if (currentTermIndexes[0] > tmp2[0])
							{
								selectedTermsIndexes[0] = tmp2[0];
								selectedTermsIndexes[1] = currentTermIndexes[0];
							}
							else
							{
								selectedTermsIndexes[0] = currentTermIndexes[0];
								selectedTermsIndexes[1] = tmp2[0];
							}
							this.ExpressionSelectedEvaluationCall();
							// if the selection has changed -> refresh
							if (selectedTermsIndexes[0] != tmp[0] || selectedTermsIndexes[1] != tmp[1])
							{
								this.Invalidate();
							}
						}
                    }
				}
			}
			base.OnMouseMove(e);
		}

        /// <summary>
        /// Filters the global plugin list down to those that implement region drawing and caches
        /// the result.
        /// </summary>
        private static IEnumerable<PluginInfo> GetDrawingPlugins()
        {
            if (plugins == null)
            {
                plugins = new List<PluginInfo>(GlobalParams.Plugins.Count);
                foreach (PluginInfo pi in GlobalParams.Plugins)
                {
                    if (pi.Plugin is IPluginRegionDrawing)
                        plugins.Add(pi);
                }
            }
            return plugins;
        }
    }
}

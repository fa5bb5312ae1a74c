/*
 * Handles selection, pointer hit-testing, scroll-range upkeep and formatting commands for the
 * canvas's list of controls. The shared state is `controls`, the `selected_controls` index list,
 * the in-edit index `current` (-1 when none) and the `Xbar`/`Ybar` scroll offsets. The hit-testing
 * and selection loops treat a collapsed top `AreaControl` as hiding every following control up to
 * the next non-top area, then shift later controls up by the hidden height. Commands that change
 * controls wrap their work in `StartCacheHistory` and `ContinueHistory`, so each command becomes
 * one undo step.
 */
namespace BelreRex
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;
	using torronex;
	using NuLib;
	using Parser;
	using Painter;
	
	/// <summary>
	/// Summary description for CanvasControl.
	/// </summary>
	public partial class CanvasControl : Control
	{
		/// <summary>
		/// Builds a status snapshot. A non-empty selection reports Selected; otherwise a control in
		/// edit reports InEdit; otherwise None. Only a valid `current` adds the in-control
		/// selection kind and the control type.
		/// </summary>
		private CanvasStatus GetPageStatus()
		{
			CanvasSelectionStatus selectionStatus = CanvasSelectionStatus.None;
			
			CtrlInSelection ctrlExpressionStatus = CtrlInSelection.None;
			
			ControlType currentControlType = ControlType.None;
			
			if(selected_controls.Count > 0)
				selectionStatus = CanvasSelectionStatus.Selected;
			else if (current != -1)
				selectionStatus = CanvasSelectionStatus.InEdit;
			
			if(current >= 0)
			{
				if(controls != null && current < controls.Count)
				{
					if(controls[current] is MathControl || controls[current] is PlotControl)
					{
						// A plot's expression lives in its `math` field, so plots and math
						// controls are inspected the same way.
						MathControl mathControl = controls[current] is MathControl ? (MathControl) controls[current] : ((PlotControl) controls[current]).math;
						
						EquImage[] items = mathControl.GetSelectedItems();
						if(items != null)
						{
							// A single selected item counts as a Number or a Variable depending on
							// its text. Any other count is reported as MathExpression, and a null
							// result leaves None.
							if(items.Length == 1)
								ctrlExpressionStatus = (MathMethods.IsNumber(items[0].Text) ? CtrlInSelection.Number : CtrlInSelection.Variable);
							else
								ctrlExpressionStatus = CtrlInSelection.MathExpression;
						}
					}
					else if(controls[current] is TextControl)
					{
						TextControl textControl = (TextControl) controls[current];
						string res = textControl.GetSelectedItems();
						if(res != null && res.Length > 0)
							ctrlExpressionStatus = CtrlInSelection.Text;
					}
					
					if(controls[current] is MathControl)
						currentControlType = ControlType.Math;
					else if(controls[current] is PlotControl)
						currentControlType = ControlType.Plot;
					else if(controls[current] is TextControl)
						currentControlType = ControlType.Text;
					else if(controls[current] is PictureControl)
						currentControlType = ControlType.Picture;
					else if(controls[current] is AreaControl)
						currentControlType = ControlType.Area;
				}
			}
			
			return new CanvasStatus(pageState, selectionStatus, ctrlExpressionStatus, clipboardStatus, unReDoStatus, GetEvalutionState(), Edited, currentControlType);
		}
		
		/// <summary>
		/// While the mouse is held down, Left-button events only switch between Move and MovingAdd
		/// and skip hit-testing. Other events find the control under the pointer and set both the
		/// cursor shape and `currentCursor.Control`.
		/// </summary>
		public CursorStatus GetCursorType(MouseEventArgs e)
		{
			// Ctrl counts as "add to selection" only while something is picked up.
			bool ctrlKeyPressed = LangSelection.ctrlKeyPressed && IsPickedUp;
			
			if(!flag && mousedown)
			{
				if(IsPickedUp || selected_controls.Count > 0)
					currentCursor.CursorType = (!ctrlKeyPressed) ? CursorType.Move : CursorType.MovingAdd;
			}
			
			if(e.Button == MouseButtons.Left)
			{
				if(ctrlKeyPressed && currentCursor.CursorType == CursorType.Move)
					currentCursor.CursorType = CursorType.MovingAdd;
				else if(!LangSelection.ctrlKeyPressed && currentCursor.CursorType == CursorType.MovingAdd)
					currentCursor.CursorType = CursorType.Move;
				
				return currentCursor;
			}

			// Past the canvas size the cursor becomes an arrow, and `currentCursor.Control` keeps
			// its previous value.
			if(e.X > CanvasSize.Width || e.Y > CanvasSize.Height)
				currentCursor.CursorType = CursorType.Arrow;
			else
			{
				currentCursor.CursorType = CursorType.Arrow;
				bool flag2 = false;
				int i = 0;
				
				// `hightAreaLine` holds the Y of an open collapsed top area, and `extraOffsetY` is
				// the total height hidden so far. Example: a collapsed top at Y=100 and its
				// closing area at Y=400 hide everything in between, and a control at Y=420 is then
				// hit-tested as if it were at Y=120.
				int hightAreaLine = -1, extraOffsetY = 0;
				for ( int max = controls.Count; i < max; i++ )
				{
					CommonControl commonControl = controls[i];
					if(commonControl is AreaControl)
					{
						AreaControl areaControl = (AreaControl) commonControl;
						
						if(hightAreaLine != -1 && !areaControl.top)
						{
							extraOffsetY += areaControl.Location.Y - hightAreaLine;
							hightAreaLine = -1;
							continue;
						}
						else if(areaControl.top && areaControl.collapsed)
						{
							hightAreaLine = areaControl.Location.Y;
						}
					}
					else if(hightAreaLine != -1)
						continue;
					
					// The early exit assumes `controls` is ordered by increasing Y. Once a control
					// starts below the pointer, no later one is checked.
					if(commonControl.Location.Y - extraOffsetY - Ybar.Value > e.Y)
						break;
					
					// Both sides of this test are in screen coordinates: scroll offsets and the
					// collapsed height are subtracted from document positions.
					if(commonControl.Location.X - Xbar.Value <= e.X && commonControl.Right - Xbar.Value >= e.X
					   && commonControl.Location.Y - extraOffsetY - Ybar.Value <= e.Y && commonControl.Bottom - extraOffsetY - Ybar.Value >= e.Y)
					{
						currentCursor.Control = i;
						flag2 = true;
						// A hit on a control that is neither focused nor selected only records its
						// index, and the loop goes on, so a later overlapping control can replace
						// it.
						if(commonControl.Focused || commonControl.Selected)
						{
							// Selected controls, and focused controls within 5 px of their edge,
							// show the crossed move cursor. Inside a focused control, the control
							// itself chooses the cursor from pointer coordinates made local with a
							// further 4 px inset. Example: Location.X=200, Xbar=40 and e.X=180
							// give a local X of 16.
							if(commonControl.Selected || !(commonControl.Location.X - Xbar.Value + 5 <= e.X && commonControl.Right - Xbar.Value - 5 >= e.X
							   && commonControl.Location.Y - extraOffsetY - Ybar.Value + 5 <= e.Y && commonControl.Bottom - extraOffsetY - Ybar.Value - 5 >= e.Y))
							{
								currentCursor.CursorType = (!ctrlKeyPressed) ? CursorType.Crossed : CursorType.MovingAdd;
							}
							else
								currentCursor.CursorType = commonControl.GetCursorType(new MouseEventArgs(e.Button, 0, e.X - commonControl.Location.X + Xbar.Value - 4, e.Y - (commonControl.Location.Y-extraOffsetY) + Ybar.Value - 4, 0));
							
							break;
						}
					}
				}
				
				if(!flag2)
					currentCursor.Control = -1;
			}
			
			return currentCursor;
		}
		
		void select2focusTimer_Tick(object sender, EventArgs e)
		{
			select2focusTimer.Enabled = false;
		}
		
		/// <summary>
		/// Rounds down to a multiple of `gridSize` by integer division, for example 37 → 30 with a
		/// grid of 10. Negative values truncate toward zero (-7 → 0), and a zero `gridSize` would
		/// throw.
		/// </summary>
		private int Grider(int value)
		{
			return value / gridSize * gridSize;
		}
		
		/// <summary>
		/// Only ever enlarges the scroll ranges so that `value` plus a 5 px margin fits. In edit
		/// mode, one view width or height of space is kept beyond it. Example: xBarMax=800,
		/// xBarWidth=300 and Right=600 give 500 &lt; 605, so the maximum becomes 905.
		/// </summary>
		private void CanvasResizer(CommonControl value)
		{
			if(pageState == CanvasEditStatus.ReadOnly)
			{
				if (xBarMax < value.Right + 5)
					DoSetXBARUpdate(value.Right + 5);

				if (yBarMax < value.Bottom + 5)
					DoSetYBARUpdate(value.Bottom + 5);
			}
			else
			{
				if (xBarMax - xBarWidth < value.Right + 5)
					DoSetXBARUpdate(value.Right + xBarWidth + 5);
				
				if (yBarMax - yBarHeight < value.Bottom + 5)
					DoSetYBARUpdate(value.Bottom + yBarHeight + 5);
			}
		}
		
		delegate void XBARGUI(int max);
		
		/// <summary>
		/// Called off the UI thread, it re-enters itself there through a blocking `Invoke`.
		/// `Xbar.Maximum` and the cached `xBarMax` are always set together.
		/// </summary>
		public void DoSetXBARUpdate(int max)
		{
			if (InvokeRequired)
			{
				XBARGUI updater = new XBARGUI(DoSetXBARUpdate);
				Invoke(updater, new object[] {max});
			}
			else
			{
				Xbar.Maximum = max;
				xBarMax = max;
			}
		}
		
		delegate void YBARGUI(int max);
		
		/// <summary>
		/// Same marshalling as the X version, keeping `Ybar.Maximum` and `yBarMax` equal.
		/// </summary>
		public void DoSetYBARUpdate(int max)
		{
			if (InvokeRequired)
			{
				YBARGUI updater = new YBARGUI(DoSetYBARUpdate);
				Invoke(updater, new object[] {max});
			}
			else
			{
				Ybar.Maximum = max;
				yBarMax = max;
			}
		}
		
		/// <summary>
		/// Recomputes the ranges from every control, so unlike the one-control overload it can also
		/// shrink them. When nothing is in edit, the mouse position is included so the insertion
		/// point stays reachable.
		/// </summary>
		private void CanvasResizer()
		{
			int maxX = 0, maxY = 0;
			for (int i = controls.Count - 1; i >= 0; i--)
			{
				if(controls[i].Right + 5 > maxX)
					maxX = controls[i].Right + 5;
				if(controls[i].Bottom + 5 > maxY)
					maxY = controls[i].Bottom + 5;
			}
			
			if(current == -1)
			{
				if(MousePlace.X > maxX)
					maxX = MousePlace.X;
				
				if(MousePlace.Y > maxY)
					maxY = MousePlace.Y;
			}
			
			DoSetXBARUpdate(maxX + ((pageState != CanvasEditStatus.ReadOnly) ? xBarWidth : 0));
			DoSetYBARUpdate(maxY + ((pageState != CanvasEditStatus.ReadOnly) ? yBarHeight : 0));
		}
		
		/// <summary>
		/// Snaps both offsets to the grid. Assigning a changed `Value` raises this handler again,
		/// and the second pass finds the values already snapped. A full repaint happens only when
		/// the offset actually moved.
		/// </summary>
		private void ScrollBars_ValueChanged(object sender, EventArgs e)
		{
			Xbar.Value = Grider(Xbar.Value);
			Ybar.Value = Grider(Ybar.Value);
			if(xBar != Xbar.Value || yBar != Ybar.Value)
			{
				curElt = new Rectangle(0,0,0,0);
				Rectangle end = new Rectangle(0,0,CanvasSize.Width,CanvasSize.Height);
				Invalidate(end);
			}
			xBar = Xbar.Value;
			yBar = Ybar.Value;
		}

		/// <summary>
		/// Without Ctrl, any selection is cleared. The one grid cell at the mouse position is then
		/// repainted to erase the insertion cross.
		/// </summary>
		private void DeleteRedCross()
		{
			if(!LangSelection.ctrlKeyPressed && selected_controls.Count > 0)
				SelectControls(SelectionType.None);
			
			if(redcrossvisible)
			{
				Rectangle end = new Rectangle(MousePlace.X - Xbar.Value, MousePlace.Y - Ybar.Value, gridSize, gridSize);
				Invalidate(end);
			}
		}

		/// <summary>
		/// Rebuilds `selected_controls` from scratch in ascending index order. Controls hidden by a
		/// collapsed area, and the area closing it, keep their flag but are never listed, even for
		/// All.
		/// </summary>
		private void SelectControls(SelectionType value)
		{
			selected_controls.Clear();
			int i = 0;
			int hightAreaLine = -1, extraOffsetY = 0;
			for(int max = controls.Count; i < max; i++)
			{
				CommonControl commonControl = controls[i];
				if(commonControl is AreaControl)
				{
					AreaControl areaControl = (AreaControl) commonControl;
					
					if(hightAreaLine != -1 && !areaControl.top)
					{
						extraOffsetY += areaControl.Location.Y - hightAreaLine;
						hightAreaLine = -1;
						continue;
					}
					else if(areaControl.top && areaControl.collapsed)
					{
						hightAreaLine = areaControl.Location.Y;
					}
				}
				else if(hightAreaLine != -1)
					continue;
				
				if(value == SelectionType.Rectangle)
				{
					// The rubber-band rectangle `rc` is in screen coordinates, so an overlap of
					// any size selects the control.
					bool flag2 = rc.Left <= commonControl.Right - Xbar.Value
					   && rc.Right >= commonControl.Location.X - Xbar.Value
					   && rc.Top <= commonControl.Bottom - extraOffsetY - Ybar.Value
					   && rc.Bottom >= commonControl.Location.Y - extraOffsetY - Ybar.Value;
					bool flag3 = false;
					// Indices in `selected_controls_ctrl` end up with the opposite of the
					// rectangle result (a Ctrl-drag toggle), while all others take the rectangle
					// result. Example: a listed control inside `rc` ends up deselected.
					if(selected_controls_ctrl.Length > 0)
					{
						int j = selected_controls_ctrl.Length - 1;
						while(j >= 0)
						{
							if(selected_controls_ctrl[j] == i)
							{
								if(commonControl.Selected == flag2)
									commonControl.Selected = !commonControl.Selected;
								flag3 = true;
								break;
							}
							else
								j--;
						}
						if(!flag3 && commonControl.Selected != flag2)
							commonControl.Selected = !commonControl.Selected;
					}
					else if(commonControl.Selected != flag2)
						commonControl.Selected = !commonControl.Selected;
				}
				else
				{
					// Any other selection type leaves the flags as they are and only collects the
					// currently selected controls.
					if(value == SelectionType.All)
						commonControl.Selected = true;
					else if(value == SelectionType.None)
						commonControl.Selected = false;
				}
				
				if(commonControl.Selected)
					selected_controls.Add(i);
			}
		}

		/// <summary>
		/// Applies the font height to every selected control and re-renders it. With no selection,
		/// the value becomes the default for new input instead.
		/// </summary>
		public void SetSize(int inc)
		{
			StartCacheHistory();
			bool flag = false;
			for(int i = selected_controls.Count - 1; i >= 0; i--)
			{
				controls[selected_controls[i]].FontHeight = inc;
				controls[selected_controls[i]].PrePainter();
				controls[selected_controls[i]].RePainter();
				flag = true;
			}
			
			if(!flag)
				LangSelection.fontsize_ISO = inc;
			ContinueHistory(UnReDoType.Control);
		}

		/// <summary>
		/// `inc` chooses the color slot: 0 text, 1 selected text, 2 background, 3 selected
		/// background, 4 warning. With no selection, the same index sets the default color in
		/// `LangSelection.clr`.
		/// </summary>
		public void SetColor(Color color, int inc)
		{
			StartCacheHistory();
			bool flag = false;
			for(int i = selected_controls.Count - 1; i >= 0; i--)
			{
				switch(inc)
				{
					case 0:
						controls[selected_controls[i]].TextColor = color;
						break;
					case 1:
						controls[selected_controls[i]].SelectedTextColor = color;
						break;
					case 2:
						controls[selected_controls[i]].BackColor = color;
						break;
					case 3:
						controls[selected_controls[i]].SelectedBackColor = color;
						break;
					case 4:
						controls[selected_controls[i]].WarningColor = color;
						break;
				}
				controls[selected_controls[i]].PrePainter();
				controls[selected_controls[i]].RePainter();
				flag = true;
			}
			if(!flag)
				LangSelection.clr[inc] = color;
			ContinueHistory(UnReDoType.Control);
		}

		/// <summary>
		/// Switches the language of selected text controls and repaints them. With no selection,
		/// only the text control in edit is switched, without a repaint. No undo history is
		/// recorded.
		/// </summary>
		public void SetLang(string lang)
		{
			for(int i = selected_controls.Count - 1; i >= 0; i--)
			{
				if(controls[selected_controls[i]] is TextControl)
				{
					((TextControl)controls[selected_controls[i]]).ShowText(lang);
					controls[selected_controls[i]].PrePainter();
					controls[selected_controls[i]].RePainter();
				}
			}
			
			if((selected_controls.Count == 0) && current != -1 && current < controls.Count)
			{
				if(controls[current] is TextControl)
				{
					((TextControl)controls[current]).ShowText(lang);
				}
			}
		}

		public void SetCurrentTextLang()
		{
			for(int i = controls.Count - 1; i >= 0; i--)
			{
				if(controls[i] is TextControl)
				{
					((TextControl)controls[i]).SetCurrentText();
				}
			}
		}

		/// <summary>
		/// Scans the selection from its end and returns at the first supported control, so the
		/// last-listed math, plot or top area control decides. Evaluate=true yields
		/// ReadyForNoEvalute, meaning the action on offer is to turn evaluation off.
		/// </summary>
		public CtrlsEvalutionState GetEvalutionState()
		{
			if(selected_controls.Count > 0)
			{
				for(int i = selected_controls.Count - 1; i >= 0; i--)
				{
					if(controls[selected_controls[i]] is MathControl)
						return ((MathControl)controls[selected_controls[i]]).Evaluate ? CtrlsEvalutionState.ReadyForNoEvalute : CtrlsEvalutionState.ReadyForEvalute;
					else if(controls[selected_controls[i]] is PlotControl)
						return ((PlotControl)controls[selected_controls[i]]).Evaluate ? CtrlsEvalutionState.ReadyForNoEvalute : CtrlsEvalutionState.ReadyForEvalute;
					else if((controls[selected_controls[i]] is AreaControl) && ((AreaControl)controls[selected_controls[i]]).top)
						return ((AreaControl)controls[selected_controls[i]]).Evaluate ? CtrlsEvalutionState.ReadyForNoEvalute : CtrlsEvalutionState.ReadyForEvalute;
				}
			}
			else if(current != -1)
			{
				if(controls[current] is MathControl)
					return ((MathControl)controls[current]).Evaluate ? CtrlsEvalutionState.ReadyForNoEvalute : CtrlsEvalutionState.ReadyForEvalute;
				else if(controls[current] is PlotControl)
					return ((PlotControl)controls[current]).Evaluate ? CtrlsEvalutionState.ReadyForNoEvalute : CtrlsEvalutionState.ReadyForEvalute;
				else if((controls[current] is AreaControl) && ((AreaControl)controls[current]).top)
					return ((AreaControl)controls[current]).Evaluate ? CtrlsEvalutionState.ReadyForNoEvalute : CtrlsEvalutionState.ReadyForEvalute;
			}
			return CtrlsEvalutionState.NotSupported;
		}

		/// <summary>
		/// Sets the evaluation flag on the same controls `GetEvalutionState` inspects, repainting
		/// only those whose flag changes.
		/// </summary>
		public void SetEvalution(bool evalute)
		{
			StartCacheHistory();
			bool gotChange = false;
			if(selected_controls.Count > 0)
			{
				
				for(int i = selected_controls.Count - 1; i >= 0; i--)
				{
					if(controls[selected_controls[i]] is MathControl)
					{
						MathControl info = (MathControl)controls[selected_controls[i]];
						if(info.Evaluate != evalute)
						{
							info.Evaluate = evalute;
							info.RePainter();
							gotChange = true;
						}
					}
					else if(controls[selected_controls[i]] is PlotControl)
					{
						PlotControl info = (PlotControl)controls[selected_controls[i]];
						if(info.Evaluate != evalute)
						{
							info.Evaluate = evalute;
							info.RePainter();
							gotChange = true;
						}
					}
					else if((controls[selected_controls[i]] is AreaControl) && ((AreaControl)controls[selected_controls[i]]).top)
					{
						AreaControl info = (AreaControl)controls[selected_controls[i]];
						if(info.Evaluate != evalute)
						{
							info.Evaluate = evalute;
							info.RePainter();
							gotChange = true;
						}
					}
				}
			}
			else if(current != -1)
			{
				if(controls[current] is MathControl)
				{
					MathControl info = (MathControl)controls[current];
					if(info.Evaluate != evalute)
					{
						info.Evaluate = evalute;
						info.RePainter();
						gotChange = true;
					}
				}
				else if(controls[current] is PlotControl)
				{
					PlotControl info = (PlotControl)controls[current];
					if(info.Evaluate != evalute)
					{
						info.Evaluate = evalute;
						info.RePainter();
						gotChange = true;
					}
				}
				else if((controls[current] is AreaControl) && ((AreaControl)controls[current]).top)
				{
					AreaControl info = (AreaControl)controls[current];
					if(info.Evaluate != evalute)
					{
						info.Evaluate = evalute;
						info.RePainter();
						gotChange = true;
					}
				}
			}
			// Recalculation starts from `selected_controls[0]`, the lowest selected index when
			// `SelectControls` built the list, or from `current`.
			if(gotChange)
				ReCalc((selected_controls.Count <= 0) ? current : selected_controls[0]);
			ContinueHistory(UnReDoType.Control);
		}

		/// <summary>
		/// Moves every control at or below `TopStart` by `Vertical` snapped to the grid, for
		/// example 23 → 20 with a grid of 10. It walks from the end and stops at the first control
		/// above `TopStart`, relying on the list being ordered by Y.
		/// </summary>
		private void ShiftY(int Vertical, int TopStart)
		{
			StartCacheHistory();
			Vertical = Grider(Vertical);
			for(int i = controls.Count - 1; i >= 0; i--)
			{
				if(controls[i].Location.Y >= TopStart)
				{
					controls[i].Location = new Point(controls[i].Location.X, controls[i].Location.Y + Vertical);
				}
				else
					break;
			}
			ContinueHistory(UnReDoType.Control);
		}
		
		/// <summary>
		/// Finds the first control containing `point` inside a half-grid inset and simulates a left
		/// click at its first or last text position to place the caret there. If the mouse handlers
		/// leave `current` at -1, the search goes on. Returns the index, or -1.
		/// </summary>
		private int SetInputInControl(Point point, bool start)
		{
			int i = 0;
			int gridSize2 = gridSize / 2;
			while(i < controls.Count)
			{
				if(controls[i].Location.X <= point.X && controls[i].Right - gridSize2 >= point.X)
				{
					if(controls[i].Location.Y + gridSize2 <= point.Y && controls[i].Bottom - gridSize2 >= point.Y)
					{
						current = i;
						int X = controls[current].Location.X - Xbar.Value + gridSize2 + 1;
						int Y = controls[current].Location.Y - Ybar.Value + gridSize2 + 1;
						int fX, fY;
						
						if(!start)
						{
							fX = controls[current].Right - Xbar.Value - gridSize2 - 1;
							fY = controls[current].Bottom - Ybar.Value - gridSize2 - 1;
						}
						else
						{
							fX = X;
							fY = Y;
						}
						
						OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, fX, fY, 0));
						OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, fX, fY, 0));

						if(current != -1)
						{
							// `X` is the control's screen offset, so adding it scrolls the control
							// to the view's left edge. Example: X=-30 moves the view 30 px left.
							if(X < 0 || X + controls[current].Size.Width > CanvasSize.Width)
								Xbar.Value += X;
							if(Y < 0 || Y + controls[current].Size.Height > CanvasSize.Height)
								Ybar.Value += Y;

							return i;
						}
					}
				}
				i++;
			}
			
			return -1;
		}
		
		/// <summary>
		/// Scrolls right or down just far enough that the control plus a grid margin fits. A
		/// control wider or taller than the view is aligned to its left or top edge instead.
		/// Example: X=900, Xbar=0, grid=10, width=200 and a canvas width of 1000 give 910+200-1000,
		/// so the view scrolls by 110.
		/// </summary>
		private void ScrollControlToScreenBoundsSmooth(CommonControl value)
		{
			int num = value.Location.X - Xbar.Value + gridSize;
			int num2 = value.Location.Y - Ybar.Value + gridSize;
			if(num + value.Size.Width >= CanvasSize.Width)
			{
				if(value.Size.Width >= CanvasSize.Width)
					Xbar.Value = value.Location.X;
				else
					Xbar.Value += num + value.Size.Width - CanvasSize.Width;
			}
			if(num2 + value.Size.Height >= CanvasSize.Height)
			{
				if(value.Size.Height >= CanvasSize.Height)
					Ybar.Value = value.Location.Y;
				else
					Ybar.Value += num2 + value.Size.Height - CanvasSize.Height;
			}
		}
		
		/// <summary>
		/// `UnDo` returning null is treated as having nothing left to undo, and the control's undo
		/// state is then reinitialised.
		/// </summary>
		private void SmartInputUnDo()
		{
			if(current != -1 && controls[current].UnDo() == null)
				controls[current].UnReInit();
		}
		
		/// <summary>
		/// Swaps a letter between Latin and Greek in either direction, keeping its case, so 'a' →
		/// 'α' and 'Α' → "A". 'J' and 'ϑ' are checked before lowercasing because lowercase 'j' maps
		/// to 'ϕ'. Unmapped characters come back lowercased, for example '1' → "1".
		/// </summary>
		private string ToGreek(char value)
		{
			bool islower = Char.IsLower(value);
			if(value == 'J')
				return "ϑ";
			else if(value == 'ϑ')
				return "J";
			value = value.ToString().ToLower()[0];
			
			char retVal;
			switch(value)
			{
				case 'α':
					retVal = 'a';
					break;
				case 'β':
					retVal = 'b';
					break;
				case 'χ':
					retVal = 'c';
					break;
				case 'δ':
					retVal = 'd';
					break;
				case 'ε':
					retVal = 'e';
					break;
				case 'φ':
					retVal = 'f';
					break;
				case 'γ':
					retVal = 'g';
					break;
				case 'η':
					retVal = 'h';
					break;
				case 'ι':
					retVal = 'i';
					break;
				case 'ϕ':
					retVal = 'j';
					break;
				case 'κ':
					retVal = 'k';
					break;
				case 'λ':
					retVal = 'l';
					break;
				case 'μ':
					retVal = 'm';
					break;
				case 'ν':
					retVal = 'n';
					break;
				case 'ο':
					retVal = 'o';
					break;
				case 'π':
					retVal = 'p';
					break;
				case 'θ':
					retVal = 'q';
					break;
				case 'ρ':
					retVal = 'r';
					break;
				case 'σ':
					retVal = 's';
					break;
				case 'τ':
					retVal = 't';
					break;
				case 'υ':
					retVal = 'u';
					break;
				case 'ϖ':
					retVal = 'v';
					break;
				case 'ω':
					retVal = 'w';
					break;
				case 'ξ':
					retVal = 'x';
					break;
				case 'ψ':
					retVal = 'y';
					break;
				case 'ζ':
					retVal = 'z';
					break;
				case 'a':
					retVal = 'α';
					break;
				case 'b':
					retVal = 'β';
					break;
				case 'c':
					retVal = 'χ';
					break;
				case 'd':
					retVal = 'δ';
					break;
				case 'e':
					retVal = 'ε';
					break;
				case 'f':
					retVal = 'φ';
					break;
				case 'g':
					retVal = 'γ';
					break;
				case 'h':
					retVal = 'η';
					break;
				case 'i':
					retVal = 'ι';
					break;
				case 'j':
					retVal = 'ϕ';
					break;
				case 'k':
					retVal = 'κ';
					break;
				case 'l':
					retVal = 'λ';
					break;
				case 'm':
					retVal = 'μ';
					break;
				case 'n':
					retVal = 'ν';
					break;
				case 'o':
					retVal = 'ο';
					break;
				case 'p':
					retVal = 'π';
					break;
				case 'q':
					retVal = 'θ';
					break;
				case 'r':
					retVal = 'ρ';
					break;
				case 's':
					retVal = 'σ';
					break;
				case 't':
					retVal = 'τ';
					break;
				case 'u':
					retVal = 'υ';
					break;
				case 'v':
					retVal = 'ϖ';
					break;
				case 'w':
					retVal = 'ω';
					break;
				case 'x':
					retVal = 'ξ';
					break;
				case 'y':
					retVal = 'ψ';
					break;
				case 'z':
					retVal = 'ζ';
					break;
				default:
					return value.ToString();
			}
			
			return (islower) ? retVal.ToString() : retVal.ToString().ToUpper();
		}
		
		/// <summary>
		/// The page status is refreshed even if parsing throws, and the exception still propagates.
		/// </summary>
		public void Insert(string value)
		{
			try
			{
				ParseInsertString(value);
			}
			finally
			{
				PageStatusManager();
			}
		}
	}
}

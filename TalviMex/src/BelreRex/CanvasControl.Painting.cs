/*
 * Handles mouse release, painting and undo/redo for a canvas of elements. OnMouseUp finishes a
 * drag in one of two ways: with Ctrl held it clones the dragged elements through ControlCopy and
 * ElementCreater, otherwise it moves them through MoveControlForMouseUp. Both ways run between
 * StartCacheHistory and ContinueHistory, so the batch is recorded as one history entry, and
 * element moves are bracketed by StartLocationChanging and StopLocationChanging so that a change
 * in list order can trigger ReCalc. OnPaint draws into the off-screen _bmp, skipping elements
 * hidden inside collapsed areas, and then copies the clip region to the screen. UnDo and ReDo move
 * UnReDoPoint through the UnReDO list, and PageStatusManager calls f only when the page status
 * changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using torronex;

namespace BelreRex
{
	public partial class CanvasControl : Control
	{
		/// <summary>
		/// Only left and middle releases change any state, and every release ends in
		/// PageStatusManager. There are three cases: a drag was in progress (IsPickedUp), a
		/// rubber-band selection was being drawn (flag), or there was a plain click on the element
		/// at index current.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
        {			
			if(e.Button == MouseButtons.Left || e.Button == MouseButtons.Middle) {
				mousedown = false;
				
				if (IsPickedUp) {
					int length = selected_controls.Count;

					// A release at the exact press point while select2focusTimer is still running
					// counts as a click, not a drag. The multi-selection is dropped and a
					// synthetic press and release at (xPos, yPos), shifted into view coordinates,
					// replays the click on the element underneath. IsPickedUp is cleared first so
					// that the nested OnMouseUp does not come back into this branch.
					if (select2focusTimer.Enabled && e.X == pt.X && e.Y == pt.Y) {
						select2focusTimer.Enabled = false;
						for (int i = selected_controls.Count-1; i >= 0; i--) {
							controls[selected_controls[i]].Selected = false;
						}
						selected_controls.Clear();
						IsPickedUp = false;
						OnMouseDown(new MouseEventArgs(e.Button, 1, xPos - Xbar.Value, yPos - Ybar.Value, 0));
						OnMouseUp(new MouseEventArgs(e.Button, 1, xPos - Xbar.Value, yPos - Ybar.Value, 0));
						DeleteRedCross();						
					} else if (length != 0) {
						// From here until ContinueHistory, history calls only collect elements
						// into cacheControls, so the whole drop becomes a single undo step.
						StartCacheHistory();
						if (torronex.LangSelection.ctrlKeyPressed) {
							bool needCalc = false;
							CommonControl copy = null;
							// The loop runs from the last selected element down to the first, so
							// afterwards copy holds the clone of selected_controls[0]. Each clone
							// goes to its drag rectangle selected[j], converted to canvas
							// coordinates by adding the scroll values and passed through Grider.
							// The clone takes over the selection from its original.
							for (int j = length - 1; j >= 0; j--) {
								copy = ControlCopy(this.controls[selected_controls[j]]);
								copy.Selected = true;
								this.controls[selected_controls[j]].Selected = false;

								ElementCreater(copy,
									new Point(Grider(selected[j].Left + Xbar.Value + 2), 
										Grider(selected[j].Top + Ybar.Value + 2)), true, false, false, true);
								
								Rectangle shiftedRect = 
									new Rectangle(selected[j].Left, selected[j].Top, selected[j].Right - selected[j].Left, selected[j].Bottom - selected[j].Top);
								Invalidate(shiftedRect);
	
								copy.RePainter();

								// Once needCalc is true, DoINeedToBeRecalculated is not called
								// again for the remaining copies.
								if (!needCalc && Evaluation.DoINeedToBeRecalculated(copy, Evaluation.EquCheckType.EqualsAndDefinitions))
									needCalc = true;
							}

							// Sorting can reorder the list, so the recalculation start is looked
							// up afterwards, at the index of the last clone made.
							controls.Sort();
							if (needCalc)
								ReCalc(controls.IndexOf(copy));
							SelectControls(SelectionType.Testing);
							ContinueHistory(UnReDoType.ControlAdd);
						
						} else {
							// Moves the selected elements to their drop rectangles. Rectangles are
							// consumed in selcounter order while the list is walked in order, so
							// each rectangle gets the collapsed-area offset that applies at its
							// place in the list.
							StartLocationChanging();
							bool needCalc = false;
							
							int selcounter = 0,
								delta = 0,
								collapsedAreaTopLocation = -1;
							// JClone and selected_controls[0] give StopLocationChanging an element
							// and its index from before the move.
							CommonControl JClone = this.controls[selected_controls[0]];
							// The list walk accumulates delta from collapsed areas. For example, a
							// collapsed top marker at Y=100 followed by its bottom marker at Y=400
							// adds 300, and the elements between the two markers are skipped.
							for (int i = 0, len = controls.Count; i < len && selcounter < length; i++) {
								CommonControl current = controls[i];
								if (current is AreaControl) {
									AreaControl area = (AreaControl)current;
									if(collapsedAreaTopLocation != -1 && !area.top) {
										delta += area.Location.Y - collapsedAreaTopLocation;
										collapsedAreaTopLocation = -1;
										continue;
									} else if(area.top && area.collapsed) {
										collapsedAreaTopLocation = area.Location.Y;
									}
								} else if(collapsedAreaTopLocation != -1) {
									continue;
								}
								
								if(current.Selected) 
									continue;
								// A rectangle is placed before the current unselected element when
								// its adjusted top is higher, or equal with its left further left.
								// Otherwise the walk continues. After a placement, i is
								// decremented so the same element is compared with the next
								// rectangle.
								if (Grider(selected[selcounter].Top) >= (current.Location.Y - delta - Ybar.Value)) {
									if (Grider(selected[selcounter].Top) != (current.Location.Y - delta - Ybar.Value) || 
										Grider(selected[selcounter].Left) >= (current.Location.X - Xbar.Value))
											continue;
								}
								MoveControlForMouseUp(selcounter++, delta, ref needCalc);
								i--;
							}
							
							// Any rectangles still left lie after every visible element and take
							// the final delta.
							while (selcounter < length) {
								MoveControlForMouseUp(selcounter++, delta, ref needCalc);
							}

							CanvasResizer(controls[selected_controls[length - 1]]);
							StopLocationChanging(needCalc, JClone, selected_controls[0]);
							SelectControls(SelectionType.Testing);
							ContinueHistory(UnReDoType.Control);

							Invalidate();
						}
						// After a multi-element drop, no element keeps focus.
						current = -1;
					} else {
						// Single-element drop: with Ctrl the focused element is cloned at the drop
						// point and loses focus, and ReCalc starts from the original's index if
						// the clone needs it.
						if (torronex.LangSelection.ctrlKeyPressed) {
							var copy = ControlCopy(this.controls[current]);
							this.controls[current].Focused = false;
							this.controls[current].RePainter();

							ElementCreater(copy,
								new Point(Grider(selected[0].Left + Xbar.Value + 2), 
									Grider(selected[0].Top + Ybar.Value + 2)), true, true, true, true);

							Rectangle shiftedRect = 
								new Rectangle(selected[0].Left, selected[0].Top, selected[0].Right - selected[0].Left, selected[0].Bottom - selected[0].Top);
							Invalidate(shiftedRect);

							copy.RePainter();

							if (Evaluation.DoINeedToBeRecalculated(copy, Evaluation.EquCheckType.EqualsAndDefinitions))
								ReCalc(current);
						} else {
							// currentDelta is subtracted when comparing and added when placing,
							// because selected[0] is in displayed coordinates, which omit
							// collapsed content. If the position is unchanged, nothing is moved,
							// recorded or recalculated. Areas keep X at Xbar.Value, matching
							// OnPaint.
							StartLocationChanging();
							CommonControl cc = this.controls[current];
							if (cc.Location.X != Grider(selected[0].Left + Xbar.Value + 2) ||
								cc.Location.Y - currentDelta != Grider(selected[0].Top + Ybar.Value + 2))
							{
								if(cc is AreaControl)
									cc.Location = new Point(Xbar.Value, Grider(selected[0].Top + currentDelta + Ybar.Value + 2));
								else
									cc.Location = new Point(Grider(selected[0].Left + Xbar.Value + 2), Grider(selected[0].Top + currentDelta + Ybar.Value + 2));

								StopLocationChanging(Evaluation.DoINeedToBeRecalculated(cc, Evaluation.EquCheckType.EqualsAndDefinitions), cc, current);
								// Sorting in StopLocationChanging can change the element's index,
								// so current is refreshed.
								current = controls.IndexOf(cc);
								CanvasResizer(controls[current]);
							}
							

							// The invalidated rectangle is stretched upward by currentDelta.
							Rectangle shiftedRect = 
								new Rectangle(selected[0].Left, selected[0].Top - currentDelta, selected[0].Right - selected[0].Left, selected[0].Bottom - selected[0].Top + currentDelta);
							Invalidate(shiftedRect);
						}
					}
					IsPickedUp = false;
				}
				else if (flag) {
					// Ending a rubber-band selection: the area under rc is repainted to erase the
					// band.
					flag = false;

					Rectangle shiftedRect = 
						new Rectangle(rc.Left, rc.Top, rc.Right - rc.Left, rc.Bottom - rc.Top);
					Invalidate(shiftedRect);
				} 
				else
				{
					if (current != -1)
					{
						// A Ctrl-click toggles the clicked element's selection, clears focus and
						// repaints the one-cell red cross area at MousePlace. A click without Ctrl
						// is forwarded to the element itself.
						if (torronex.LangSelection.ctrlKeyPressed)
						{
							bool selected = this.controls[current].Selected;
							this.controls[current].Selected = !selected;

							SelectControls(SelectionType.Testing);
							
							current = -1;

							Rectangle shiftedRect = 
								new Rectangle(MousePlace.X - Xbar.Value, MousePlace.Y - Ybar.Value, gridSize, gridSize);
							Invalidate(shiftedRect);

						} else {
							this.controls[current].OnMouseUp(e);
						}
					}
				}
			}

			PageStatusManager();
        }
		
		/// <summary>
		/// j indexes both selected_controls and the selected rectangles, so the two must stay in
		/// parallel order. commonDelta is added to Y only, and areas are pinned to X = Xbar.Value.
		/// </summary>
		private void MoveControlForMouseUp(int j, int commonDelta, ref bool NeedFullReCalc) {
			CommonControl ctrl = this.controls[selected_controls[j]];
			if (!NeedFullReCalc && Evaluation.DoINeedToBeRecalculated(ctrl, Evaluation.EquCheckType.EqualsAndDefinitions))
				NeedFullReCalc = true;

			if(ctrl is AreaControl)
				ctrl.Location = new Point(Xbar.Value, Grider(selected[j].Top + commonDelta + Ybar.Value + 2));
			else
				ctrl.Location = new Point(Grider(selected[j].Left + Xbar.Value + 2),
					Grider(selected[j].Top + commonDelta + Ybar.Value + 2));
		}

		/// <summary>
		/// Builds a copy through the matching type's copy constructor. Any other type yields a
		/// blank CommonControl.
		/// </summary>
		private CommonControl ControlCopy(CommonControl value) {
			if (value is MathControl)
				return new MathControl((MathControl)value);
			else if (value is TextControl)
				return new TextControl((TextControl)value);
			else if (value is PlotControl)
				return new PlotControl((PlotControl)value);
			else if (value is AreaControl)
				return new AreaControl((AreaControl)value);
			else if (value is PictureControl)
				return new PictureControl((PictureControl)value);
			else
				return new CommonControl();			
		}

		/// <summary>
		/// Each tick invalidates one grid-row band across the canvas and advances sur_y by one row.
		/// sur_y goes back to 0 once it passes the canvas height. While sur_timer is enabled,
		/// OnPaint hands painting over to sur_paint.
		/// </summary>
		private void sur_timer_Tick(object sender, EventArgs e)
		{
			if (sur_y > this.CanvasSize.Height) sur_y = 0;
			{
				var shiftedRect = new Rectangle(0, this.sur_y, CanvasSize.Width, this.gridSize);
				Invalidate(shiftedRect);
				this.sur_y += this.gridSize;
			}
		}

		private void sur_paint(PaintEventArgs e)
		{
			// Brushes and the random source are created on first use, which is detected by
			// sur_random being null.
			if (sur_random == null)
			{
				this.sur_brush = null;
				this.sur_brushG = new System.Drawing.SolidBrush(System.Drawing.Color.DarkGreen);
				this.sur_brushB = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
				this.sur_brushR = new System.Drawing.SolidBrush(System.Drawing.Color.Red);
				this.sur_brushY = new System.Drawing.SolidBrush(System.Drawing.Color.Yellow);
				this.sur_random = new System.Random();
			}
			// Colours each grid cell in the current row. Cells in the fixed coordinate list are
			// red. Cells inside columns 2 to 10 and rows 3 to 11, apart from the four corner
			// cells, are yellow. All others are randomly green or black.
			for (int sur_x = 0; sur_x < CanvasSize.Width + gridSize; sur_x += gridSize)
			{
				if (
					(sur_y == gridSize * 4 && sur_x == gridSize * 4) ||
					(sur_y == gridSize * 4 && sur_x == gridSize * 8) ||
					(sur_y == gridSize * 5 && sur_x == gridSize * 3) ||
					(sur_y == gridSize * 5 && sur_x == gridSize * 5) ||
					(sur_y == gridSize * 5 && sur_x == gridSize * 7) ||
					(sur_y == gridSize * 5 && sur_x == gridSize * 9) ||
					(sur_y == gridSize * 6 && sur_x == gridSize * 4) ||
					(sur_y == gridSize * 6 && sur_x == gridSize * 8) ||
					(sur_y == gridSize * 8 && sur_x == gridSize * 3) ||
					(sur_y == gridSize * 8 && sur_x == gridSize * 9) ||
					(sur_y == gridSize * 9 && sur_x == gridSize * 4) ||
					(sur_y == gridSize * 9 && sur_x == gridSize * 8) ||
					(sur_y == gridSize * 10 && sur_x == gridSize * 5) ||
					(sur_y == gridSize * 10 && sur_x == gridSize * 6) ||
					(sur_y == gridSize * 10 && sur_x == gridSize * 7)
				   )
				{
					sur_brush = sur_brushR;
				}
				else
				{
					if (
						!(sur_y == gridSize * 3 && (sur_x == gridSize * 2 || sur_x == gridSize * 10)) &&
						!(sur_y == gridSize * 11 && (sur_x == gridSize * 2 || sur_x == gridSize * 10)) &&
						(sur_y >= gridSize * 3 && sur_y <= gridSize * 11 && sur_x >= gridSize * 2 && sur_x <= gridSize * 10)
					   )
					{
						sur_brush = sur_brushY;
					}
					else
					{
						if (sur_random.Next(2) == 0)
						{
							sur_brush = sur_brushG;
						}
						else
						{
							sur_brush = sur_brushB;
						}
					}
				}
				// Each fill spans the clip rectangle's vertical extent.
				e.Graphics.FillRectangle(sur_brush, new Rectangle(
					sur_x, e.ClipRectangle.Y, sur_x + gridSize, e.ClipRectangle.Height
					));
			}
		}

		/// <summary>
		/// If an element throws while painting, the message is shown, the element is removed from
		/// the list, focus is cleared and a full repaint is queued. Afterwards the caller's index
		/// may refer to a different element.
		/// </summary>
		private void ControlPaint(CommonControl control, PaintEventArgs args) {
			try {
				control.OnPaint(args);
			} catch(Exception error) {
				MessageBox.Show(torronex.Error.Paint + "\n" + error.Message + "\n" + torronex.Error.PaintEnd);
				controls.RemoveAt(controls.IndexOf(control));
				current = -1;
				Invalidate();
			}
		}
		
		protected override void OnPaint(PaintEventArgs e) {
			// Nothing is painted until the off-screen bitmap and its Graphics exist.
			if (_bmp == null || _graphics == null)
				return;
			
			if (sur_timer.Enabled)
			{
				sur_paint(e); return;
			}
			
			Rectangle clip = e.ClipRectangle;
			if (clip.Left > CanvasSize.Width || clip.Top > CanvasSize.Height)
				return;
			//клипы полосы прокрутки
			if (clip.Right > CanvasSize.Width)
				e = new PaintEventArgs(e.Graphics, new Rectangle(clip.X, clip.Y, CanvasSize.Width, clip.Height));
			if (clip.Bottom > CanvasSize.Height)
				e = new PaintEventArgs(e.Graphics, new Rectangle(clip.X, clip.Y, clip.Width, CanvasSize.Height));
			if (clip.Width == 0 ||
				clip.Height == 0) {
				return;
			}

			// selCtrls and linesToDraw are rebuilt on every paint. control_drawCustomLine appends
			// to linesToDraw.
			selCtrls.Clear();
			linesToDraw.Clear();
			this._graphics.FillRectangle(whiteBrush, clip);
			// Fast path: when only the focused element is focused, nothing is multi-selected, and
			// the clip lies inside curElt, which must equal the element's inner frame (Location+2,
			// Size-4), only that element, its frame, border and error popup are redrawn. The grid
			// and the other elements are skipped.
			if (current != -1 && controls[current].Focused && selected_controls.Count == 0
				&& curElt.X <= (clip.X + Xbar.Value) && curElt.Y <= (clip.Y + currentDelta + Ybar.Value) && 
				curElt.Right >= (clip.Right + Xbar.Value) && curElt.Bottom >= (clip.Bottom + currentDelta + Ybar.Value)
				&& clip.Width <= controls[current].Size.Width && clip.Height <= controls[current].Size.Height
				&& curElt.X == controls[current].Location.X + 2 && curElt.Y == controls[current].Location.Y + 2
				&& curElt.Width == (controls[current].Size.Width - 4) && curElt.Height == (controls[current].Size.Height - 4))
			{
				CommonControl cc = this.controls[current];
				
				ControlPaint(cc, new PaintEventArgs(this._graphics, 
					new Rectangle(cc.Location.X - Xbar.Value + 4, cc.Location.Y - currentDelta - Ybar.Value + 4, cc.Size.Width,cc.Size.Height)));
			
				// The frame is black when InDate is set and gray otherwise.
				this._graphics.DrawRectangle(new Pen(cc.InDate ? Color.Black : Color.Gray),
					cc.Location.X - Xbar.Value + 2, cc.Location.Y - currentDelta - Ybar.Value + 2, cc.Size.Width - 5, cc.Size.Height - 5);

				if (cc.Border)
					this._graphics.DrawRectangle(this.pen_black,
						cc.Location.X - Xbar.Value + 3, cc.Location.Y - currentDelta - Ybar.Value + 3, cc.Size.Width - 7, cc.Size.Height - 7);
				
				if (cc.ErrorText != "" & cc.InDate)
					this.DoErrorDisplay(cc.ErrorText,
						new Point(cc.Location.X + 2, cc.Bottom - currentDelta), false);
				else
					this.ErrorHide();
				goto EndControlPaint;
			}

			if (this.drawGrid)
				this.GridPainting(ref _graphics, clip);

			// size keeps the element's size from before painting so that a size change made while
			// painting triggers CanvasResizer.
			Size size = new Size();
			bool flagIfArea = false;
			int collapsedAreaTopLocation = -1,
				delta = 0;
			
			// Same collapsed-area walk as in OnMouseUp: delta shifts later elements up, and
			// elements between a collapsed top marker and its bottom marker are not drawn.
			for (int i = 0, len = controls.Count; i < len; i++) {
				CommonControl current = this.controls[i];

				flagIfArea = current is AreaControl;

				size = current.Size;
				if (flagIfArea)
				{
					AreaControl area = (AreaControl)current;
					if (collapsedAreaTopLocation != -1 && !area.top) {						
						delta += area.Location.Y - collapsedAreaTopLocation;
						collapsedAreaTopLocation = -1;
						continue;
					} else if (area.top && area.collapsed) {
						collapsedAreaTopLocation = area.Location.Y;
					}
				} else if(collapsedAreaTopLocation != -1) {
					continue;
				}

				// Visibility test with a 2-pixel inset. Areas skip the horizontal part because
				// they span the full width.
				if (clip.Left <= (((current.Right - Xbar.Value ) - 2)) && clip.Right >= ((current.Location.X - Xbar.Value ) + 2) || flagIfArea)
					if (clip.Top <= ((current.Bottom  - delta) - Ybar.Value - 2) && clip.Bottom >= ((current.Location.Y - delta) - Ybar.Value + 2)) {
						// Areas are pinned to the left edge and the canvas width on every paint.
						// StopHistory nulls the cache, so this adjustment adds no undo entry.
						if (flagIfArea)
						{
							StopHistory();
							current.Location = new Point(Xbar.Value, current.Location.Y);
							current.Size = new System.Drawing.Size(CanvasSize.Width, current.Size.Height);
							ContinueHistory(UnReDoType.Control);
						}
						
						this.ControlPaint(current,
						new PaintEventArgs(this._graphics,
						new Rectangle(((current.Location.X - Xbar.Value ) + 4), (((current.Location.Y    - delta) - Ybar.Value ) + 4), (current.Size.Width), (current.Size.Height))));
						// A failed element is removed from the list and a full repaint is queued.
						if (i >= controls.Count || controls[i] != current)
							break;

						if (current.Border)
							this._graphics.DrawRectangle(this.pen_black,
								current.Location.X - Xbar.Value + 3, (current.Location.Y - delta) - Ybar.Value + 3, current.Size.Width - 7, current.Size.Height - 7);

						// A focused element gets a frame and its error popup. A selected element
						// is queued in selCtrls for the translucent fill later and gets an
						// outline.
						if (current.Focused) {
							this._graphics.DrawRectangle(!current.InDate ? this.pen_gray : this.pen_black,
								current.Location.X
								- Xbar.Value + 2, (current.Location.Y - delta) - Ybar.Value + 2, current.Size.Width - 5, current.Size.Height - 5);


							if (current.ErrorText != "" && current.InDate)
								this.DoErrorDisplay(current.ErrorText,
									new Point(current.Location.X + 2, current.Bottom - delta), false);
							else
								this.ErrorHide();
						} else if (current.Selected) {
							selCtrls.Add(new Rectangle(current.Location.X - Xbar.Value + 3, (current.Location.Y - delta) - Ybar.Value + 3, current.Size.Width - 6, current.Size.Height - 6));
							RectangleDrawing(this._graphics, new Rectangle(current.Location.X - Xbar.Value + 2, (current.Location.Y - delta) - Ybar.Value + 2, current.Size.Width - 5, current.Size.Height - 5));
						}

						if (current.Size != size)
							CanvasResizer(controls[i]);
					}
				// When the focused element lies beyond the visible canvas by these edge tests, its
				// error popup is hidden unless errordisplay_timer is running.
				if (this.current == i && (
					(current.Bottom - delta) - Ybar.Value - 2 < 0 ||
					((current.Right - Xbar.Value) - 2) < 0 ||
					((current.Bottom - delta) - Ybar.Value) - 2 > CanvasSize.Height ||
					(current.Location.X - Xbar.Value) + 2 > CanvasSize.Width
					)
				   ) {
					if (!this.errordisplay_timer.Enabled)
						this.ErrorHide();
				}
			}

			// A one-grid-cell plus sign is drawn at MousePlace when nothing is focused or a
			// multi-selection exists. For example, with gridSize 9 each arm is 8 pixels long and
			// they cross 4 pixels in. redcrossvisible records whether it is shown, for
			// UnReRemoveControls.
			if (current == -1 || selected_controls.Count>0) {
				this._graphics.DrawLine(pen_redcross, MousePlace.X - Xbar.Value, MousePlace.Y - Ybar.Value + (gridSize - 1) / 2, MousePlace.X - Xbar.Value + (gridSize - 1), MousePlace.Y - Ybar.Value + (gridSize - 1) / 2);
				this._graphics.DrawLine(pen_redcross, MousePlace.X - Xbar.Value + (gridSize - 1) / 2, MousePlace.Y - Ybar.Value, MousePlace.X - Xbar.Value + (gridSize - 1) / 2, MousePlace.Y - Ybar.Value + (gridSize - 1));
				redcrossvisible = true;
			} else {
				redcrossvisible = false;
			}
			// Fills the corner square where the two scroll bars meet, directly on the screen.
			e.Graphics.FillRectangle(brush_control, CanvasSize.Width, CanvasSize.Height, torronex.LangSelection.ScrollBarWidth, torronex.LangSelection.ScrollBarWidth);
			
			// Custom lines and the translucent fills (alpha 60) for the rubber band and the
			// selected elements are drawn through EnhancedGraphics on _bmp. The rubber-band
			// outline goes on top afterwards.
			EndControlPaint:
			if (flag || linesToDraw.Count != 0 || selCtrls.Count != 0) {//если флаг истинный, то значит выбирается область
				using (EnhancedGraphics eg = new EnhancedGraphics(ref _bmp)) {
					for (int i = 0, len = linesToDraw.Count; i < len; i++) {
						eg.SetColor(linesToDraw[i].color, 255);
						eg.DrawLine(linesToDraw[i].stroke, linesToDraw[i].x1, linesToDraw[i].y1, linesToDraw[i].x2, linesToDraw[i].y2);
					}

					eg.SetColor(selColor, 60);
					if (flag)
						eg.FillRectangle(new System.Drawing.Rectangle(rc.Left + 1, rc.Top + 1, rc.Right - rc.Left - 2, rc.Bottom - rc.Top - 2));

					for (int i = 0, len = selCtrls.Count; i < len; i++) {
						eg.FillRectangle(selCtrls[i]);
					}
				}
				if(flag) {
					RectangleDrawing(this._graphics, new Rectangle(rc.Left, rc.Top, rc.Right - rc.Left - 1, rc.Bottom - rc.Top - 1));
				}
			}

			// While dragging, each drag rectangle is outlined.
			if (IsPickedUp)
            {
				for (int i = selected.Length - 1; i >= 0; i--)
					RectangleDrawing(this._graphics, new Rectangle(selected[i].Left, selected[i].Top, selected[i].Right - selected[i].Left - 1, selected[i].Bottom - selected[i].Top - 1));
			}	

			// Copies the clip region from the off-screen bitmap to the screen.
			e.Graphics.DrawImage((Image)_bmp, clip, clip, GraphicsUnit.Pixel);
			base.OnPaint(e);
		}

		private void control_drawCustomLine(PaintEventArgs e, Pen pen, int x1, int y1, int x2, int y2) {
            // Stores the pen's colour with a stroke of 1.
            linesToDraw.Add(new BelreRex.CanvasControl.CustomLine(pen.Color, 1, x1, y1, x2, y2));
        }

		/// <summary>
		/// Draws lines every two grid cells. The lines are phase-shifted by the scroll offset so
		/// they stay fixed to the canvas. For example, with gridSize 10, Ybar.Value 30, e.Y 45 and
		/// height 30: hshift is 10, h is 40, and rows 50 and 70 are drawn, while 90 lies beyond
		/// e.Bottom 75.
		/// </summary>
		private void GridPainting(ref Graphics _graphics, Rectangle e)
		{
			int BigGridSize = gridSize * 2;
			
			int hshift = Ybar.Value / gridSize % 2 * gridSize;
			int wshift = Xbar.Value / gridSize % 2 * gridSize;
			
			int h1 = ((int)((double)e.Height / BigGridSize) + 1) * (BigGridSize);
			int w1 = ((int)((double)e.Width / BigGridSize) + 1) * (BigGridSize);			
			
			int h = (e.Y / BigGridSize) * BigGridSize;
			int w = (e.X / BigGridSize) * BigGridSize;
			
			int i = h + hshift;
			h1 += i;
			
			while (i <= h1) {
				if (i >= 0 && e.Bottom >= i)
					_graphics.DrawLine(pen_grid, e.X, i, e.Right, i);
				i += BigGridSize;
			}

			i = w + wshift;
			w1 += i;
			
			while (i <= w1) {
				if (i >= 0 && e.Right >= i)
					_graphics.DrawLine(pen_grid, i, e.Y, i, e.Bottom); 
				i += BigGridSize;
			}
		}

		private void RectangleDrawing(Graphics g, Rectangle rect)
		{
			g.DrawRectangle(new System.Drawing.Pen(Color.FromArgb(51, 153, 255)), rect.X, rect.Y, rect.Width, rect.Height);
		}
		
		private void StartCacheHistory() {
			// An existing cache is kept. cacheStatus switches UndoRedoManager into collecting
			// mode.
			if (cacheControls == null)
				cacheControls = new Collection<CommonControl>();
			cacheStatus = true;
		}
		
		private void StopHistory() {
			// Discards the collection and stays in collecting mode, so history calls record
			// nothing until ContinueHistory.
			cacheControls = null;
			cacheStatus = true;
		}
		
		private void ContinueHistory(UnReDoType type) {
			// Commits the collected elements as one entry with focus index -1, then leaves
			// collecting mode.
			cacheStatus = false;
			if(cacheControls != null && cacheControls.Count > 0)
				UndoRedoManager(cacheControls.ToArray(), type, -1);
			cacheControls = null;
		}
		
		private void UndoRedoManager(CommonControl control, UnReDoType type, int current) {
			UndoRedoManager(new CommonControl[]{control}, type, current);
		}
		
		/// <summary>
		/// In collecting mode, each element is added to cacheControls unless the same reference is
		/// already there, and no entry is made. Otherwise the redo tail is cut and a new entry is
		/// appended. For example, with 5 entries, UnReDoPoint 2 and UnReDoMaximum 4, entries 3 and
		/// 4 are removed and the new entry becomes index 3.
		/// </summary>
		private void UndoRedoManager(CommonControl[] control, UnReDoType type, int current) {
			
			if(cacheStatus) {
				if(cacheControls != null) {
					for (int i = control.Length - 1; i >= 0; i--) {
						int j = cacheControls.Count - 1;
						while (j >= 0 && cacheControls[j] != control[i])
							j--;
						if (j == -1)
							cacheControls.Add(control[i]);
					}
				}
				return;
			}
			
			if(UnReDoMaximum != UnReDoPoint) {
				UnReDO.RemoveRange(UnReDoPoint + 1, UnReDO.Count - UnReDoPoint - 1);
			}
			UnReDoPoint++;
			UnReDoMaximum = UnReDoPoint;
			UnReDO.Add(new UnReDO_Canvas(control, current, type));
		}

		public void UnDo()			
		{
			// Applies the entry at UnReDoPoint and then steps back, so -1 means there is nothing
			// to undo. Focus is restored before the entry is applied. Adds are undone by removing,
			// and removals by adding.
			if (UnReDoPoint >= 0 && UnReDO.Count > UnReDoPoint){
				UnReFocusSetter(UnReDO[UnReDoPoint].current);
				if(UnReDO[UnReDoPoint].type == UnReDoType.Control) {
					UnReStateControl(true);
				}
				else if (UnReDO[UnReDoPoint].type == UnReDoType.ControlAdd) {
					UnReRemoveControls();
				}
				else if (UnReDO[UnReDoPoint].type == UnReDoType.ControlRemove) {
					UnReAddControls();
				}
				UnReDoPoint--;
			}
		}

		public void ReDo()			
		{			
			// Steps forward first and then applies. Focus is set after the entry is applied.
			if (this.UnReDO.Count > this.UnReDoPoint + 1 && UnReDoMaximum > UnReDoPoint){
				UnReDoPoint++;
				if(UnReDO[UnReDoPoint].type == UnReDoType.Control) {
					UnReStateControl(false);
				}
				else if (UnReDO[UnReDoPoint].type == UnReDoType.ControlAdd) {
					UnReAddControls();
				}
				else if (UnReDO[UnReDoPoint].type == UnReDoType.ControlRemove) {
					UnReRemoveControls();
				}
				UnReFocusSetter(UnReDO[UnReDoPoint].current);
			}
		}
		
		/// <summary>
		/// Each control steps its own history. A control counts toward recalculation only if it
		/// returned a change, is not a PlotControl, and either changed memory or moved.
		/// </summary>
		private void UnReStateControl(bool undo) {
			StartLocationChanging();
			bool NeedFullReCalc = false;
			
			CommonControl cc = null;
			for(int i = UnReDO[UnReDoPoint].controls.Length-1; i >= 0; i--) {
				cc = UnReDO[UnReDoPoint].controls[i];
				
				Point Pt = cc.Location;
				UnReDO_Common UnRe = !undo ? cc.ReDo() : cc.UnDo();
				if(UnRe == null || cc is PlotControl || (!(UnRe is UnReDO_MathMemory) && Pt == cc.Location))
					continue;
				
				if (!NeedFullReCalc && Evaluation.DoINeedToBeRecalculated(cc, Evaluation.EquCheckType.EqualsAndDefinitions))
					NeedFullReCalc = true;
			}
			
			// cc is the entry's first control at this point. If the resort did not trigger ReCalc,
			// a needed recalculation starts from cc's index.
			int place = controls.IndexOf(cc);
			if(!StopLocationChanging(NeedFullReCalc, cc, place)) {
				if(NeedFullReCalc)
					ReCalc(place);
			}
		}
		
		private void UnReAddControls() {
			bool NeedFullReCalc = false;
			// Controls are appended, then have their flags cleared. After sorting, ReCalc starts
			// from the index of the entry's first control.
			controls.AddRange(UnReDO[UnReDoPoint].controls);

			CommonControl cc = null;
			for (int i = UnReDO[UnReDoPoint].controls.Length - 1; i >= 0; i--) {
				cc = UnReDO[UnReDoPoint].controls[i];
				cc.Focused = false;
				cc.Selected = false;
				cc.RePainter();
				
				if (!NeedFullReCalc && Evaluation.DoINeedToBeRecalculated(cc, Evaluation.EquCheckType.EqualsAndDefinitions))
					NeedFullReCalc = true;
				
			}

			controls.Sort();
			if(cc != null) {
				int place = controls.IndexOf(cc);
				if (NeedFullReCalc && place != -1)
					ReCalc(place);
			}
		}
		
		/// <summary>
		/// Removal checks only definitions (OnlyDefinitions), unlike the other history paths.
		/// </summary>
		private void UnReRemoveControls() {
			bool NeedFullReCalc = false;
			Rectangle rec = new Rectangle();
			
			int place = -1;
			CommonControl cc = null;
			for (int i = UnReDO[UnReDoPoint].controls.Length - 1; i >= 0; i--) {
				cc = UnReDO[UnReDoPoint].controls[i];
				Point p = cc.Location;
				rec = new Rectangle(p.X - Xbar.Value, cc.Location.Y - Ybar.Value, cc.Size.Width, cc.Size.Height);
				
				if (!NeedFullReCalc && Evaluation.DoINeedToBeRecalculated(cc, Evaluation.EquCheckType.OnlyDefinitions))
					NeedFullReCalc = true;
				
				place = this.controls.Remove(cc);				
				Invalidate(rec);
			}
			this.controls.Sort();

			current = -1;
			// If the red cross is hidden, it moves to the last removed element's position. rec is
			// in view coordinates, so the scroll values are added back.
			if (!redcrossvisible) {
				var pt = new Point(rec.X + Xbar.Value, rec.Y + Ybar.Value);
				this.MousePlace = pt;
				var shiftedRect = new Rectangle(MousePlace.X, MousePlace.Y, gridSize, gridSize);
				Invalidate(shiftedRect);
			}

			SelectControls(SelectionType.Testing);
			if (NeedFullReCalc && place != -1)
				ReCalc(place);

			this.CanvasResizer();
		}
		
		private void UnReFocusSetter(int index){
			// An index outside the list means no focus.
			if(index >= controls.Count)
				index = -1;

			//focus
			if (current == -1) {
				DeleteRedCross();
			} else {
				var shiftedRect = new Rectangle(MousePlace.X, MousePlace.Y, gridSize, gridSize);
				Invalidate(shiftedRect);
			}

			current = index;
			// Every other focused element is unfocused and repainted. A newly focused element is
			// scrolled into view by its offset. For example, with Location.X 500, Xbar 0, width
			// 300 and canvas width 600, Xlen is 501 and the horizontal scroll value becomes 501.
			for (int i = controls.Count - 1; i >= 0; i--) {
				if (current == i) {
					if (!controls[i].Focused)
					{
						controls[i].Focused = true;
						int Xlen = controls[current].Location.X - Xbar.Value + 1;
						int Ylen = controls[current].Location.Y - Ybar.Value + 1;
						if (Xlen < 0 || Xlen + controls[current].Size.Width > CanvasSize.Width)
							Xbar.Value += Xlen;
						if (Ylen < 0 || Ylen + controls[current].Size.Height > CanvasSize.Height)
							Ybar.Value += Ylen;
                    }
                } else if (controls[i].Focused) {
					controls[i].Focused = false;
					controls[i].RePainter();
				}
			}
			if (current != -1)
				controls[current].RePainter();
		}

		private void v_history(CommonControl sender) {
			// Calls from other threads are marshalled to the UI thread with Invoke, then recorded
			// as a Control entry with the current focus index.
			if (InvokeRequired) {
				ELHISTORYGUI ELHISTORY = new ELHISTORYGUI(v_history);
				this.Invoke(ELHISTORY, new object[] { sender });
			} else
				UndoRedoManager(sender, UnReDoType.Control, current);
		}
		
		private void StartLocationChanging() {
			// Snapshot of the list order, compared in StopLocationChanging.
			hash = controls.GetHash();
		}
		
		/// <summary>
		/// Resorts the list. If recalculation is requested and the order hash changed, ReCalc
		/// starts from the earlier of the old and new index, and the method returns true. The
		/// snapshot is always cleared.
		/// </summary>
		private bool StopLocationChanging(bool recalc, CommonControl start, int prevIndex) {
			controls.Sort();
			bool result = false;
			if (recalc && hash != controls.GetHash()) {
				ReCalc(Math.Min(prevIndex, controls.IndexOf(start)));
				result = true;
			}
			hash = null;
			return result;
		}
		
		public void PageStatusManager() {
			if (f != null) {
				var nps = GetPageStatus();

				// Only a change in one of these six fields notifies f, which avoids repeated
				// callbacks on every mouse release.
				if (fullPageStatus == null
					|| nps.inCtrlSelection != fullPageStatus.inCtrlSelection
					|| nps.pageSelection != fullPageStatus.pageSelection
					|| nps.pageStatus != fullPageStatus.pageStatus
					|| nps.clipboardStatus != fullPageStatus.clipboardStatus
					|| nps.unReDoStatus != fullPageStatus.unReDoStatus
					|| nps.controlType != fullPageStatus.controlType) {
					fullPageStatus = nps;					
					f(this, nps);
				}
			}
		}
	}
}

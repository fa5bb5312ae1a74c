/*
 * Renders the page's controls into an off-screen bitmap and copies the clipped part to the screen.
 * It also keeps the undo/redo history, the page status, the cursor state, the scrollbar ranges and
 * the control selection. OnPaint either takes a fast path that redraws only the focused control
 * when it covers the clip, or walks the control list in order. During that walk, controls inside a
 * collapsed area are skipped and later ones are shifted up by the hidden height. GetCursorType and
 * SelectControls repeat the same walk, so hit tests match what is drawn. UndoRedoManager either
 * appends an entry at UnReDoPoint or, between StartCacheHistory and ContinueHistory, gathers
 * distinct controls so a batch becomes one entry; UnDo and ReDo move UnReDoPoint and replay
 * entries, recalculating dependants when needed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using TalviMex.Manager;

namespace TalviMex.Control
{
	/// <summary>
	/// General control for viewing results, comments, graphs, images
	/// </summary>
	public sealed partial class CanvasControl : System.Windows.Forms.Control
	{
		protected override void OnPaint(PaintEventArgs e)
		{
			// Every draw below targets _graphics, and the final copy reads from _bmp, so nothing
			// is painted until both exist.
			if (_bmp == null || _graphics == null) return;

			// While sur_timer runs, painting is handed entirely to sur_paint and the normal pass
			// below is skipped.
			if (this.sur_timer.Enabled) //If the change does during the execution of the physical engine.
			{
				sur_paint(e);
				return;
			}

			Rectangle clip_rect = e.ClipRectangle;
			#region checker, i think it's unnecessary
			// A clip that starts past the canvas size lies under the scrollbars or their corner,
			// where nothing from the bitmap is shown.
			if (clip_rect.Left > this.CanvasSize.Width || clip_rect.Top > this.CanvasSize.Height) return;
			if (clip_rect.Right > this.CanvasSize.Width)
				e = new PaintEventArgs(e.Graphics, new Rectangle(clip_rect.X, clip_rect.Y, CanvasSize.Width, clip_rect.Height));
			if (clip_rect.Bottom > this.CanvasSize.Height)
				e = new PaintEventArgs(e.Graphics, new Rectangle(clip_rect.X, clip_rect.Y, clip_rect.Width, CanvasSize.Height));

			if (clip_rect.Width == 0 || clip_rect.Height == 0) return;
			#endregion

			// очищаем предыдущие результаты
			selCtrls.Clear();
			remoteCtrls.Clear();
			this.linesToDraw.Clear();

			// закрашиваем фон
			_graphics.FillRectangle(whiteBrush, clip_rect);

			// если текущий элемент не покрывает всю область страницы, то нарисуем рамку на текущем элементе
			CommonControl common_control;
			// Fast path: a focused current control with no group selection, whose cached curElt
			// (its bounds inset by 2, e.g. a control at 100,50 sized 200x80 needs curElt
			// 102,52,196,76) covers the whole clip in document coordinates. Only that control is
			// then redrawn, using currentDelta instead of walking collapsed areas.
			if (
				current != -1 &&
				controls[current].Focused &&
				selected_controls.Count == 0 &&
				curElt.X <= (clip_rect.X + Xbar.Value) &&
				curElt.Y <= (clip_rect.Y + currentDelta + Ybar.Value) &&
				curElt.Right >= (clip_rect.Right + Xbar.Value) &&
				curElt.Bottom >= (clip_rect.Bottom + currentDelta + Ybar.Value) &&
				clip_rect.Width <= controls[current].Size.Width &&
				clip_rect.Height <= controls[current].Size.Height &&
				curElt.Location.X == controls[current].Location.X + 2 &&
				curElt.Location.Y == controls[current].Location.Y + 2 &&
				curElt.Width == controls[current].Size.Width - 4 &&
				curElt.Height == controls[current].Size.Height - 4
				)
			{
				common_control = controls[current];
				// Content is painted 4px inside the control's screen position; the focus frame
				// sits at 2px and the border at 3px, so the three layers never overlap.
				ControlPaint(common_control,
							new PaintEventArgs(_graphics,
							new Rectangle(
							(common_control.Location.X - Xbar.Value) + 4,
							(common_control.Location.Y - currentDelta - Ybar.Value) + 4,
							common_control.Size.Width,
							common_control.Size.Height)));

				_graphics.DrawRectangle(
										new Pen(common_control.InDate ? Color.Black : Color.Gray), // смотрим - выч. ли
										(common_control.Location.X - Xbar.Value) + 2,
										(common_control.Location.Y - currentDelta - Ybar.Value) + 2,
										common_control.Size.Width - 5,
										common_control.Size.Height - 5);

				if (common_control.Border)
					_graphics.DrawRectangle(pen_black,
											(common_control.Location.X - Xbar.Value) + 3,
											(common_control.Location.Y - currentDelta - Ybar.Value) + 3,
											common_control.Size.Width - 7,
											common_control.Size.Height - 7);
				// The error text appears just below the control, and only while the control is in
				// date; otherwise any shown error is hidden.
				if (common_control.ErrorText != "" && common_control.InDate)
				{
					DoErrorDisplay(common_control.ErrorText,
						new Point(common_control.Location.X + 2,
						common_control.Bottom - currentDelta), false);
				}
				else this.ErrorHide();
			}
			else
			{
				// если включен показ сетки, то показываем её
				if (drawGrid) GridPainting(ref _graphics, clip_rect);

				// прорисовка всех контролов на странице
				Size sz = new Size();
				bool isArea;
				// area_top_pos holds the Y of a collapsed area's top marker while its contents are
				// being skipped (-1 when not inside one); y_changed_height is the total hidden
				// height subtracted from every later control's Y.
				int area_top_pos = -1, y_changed_height = 0;
				int control_count = controls.Count;
				for (int i = 0; i < control_count; i++)
				{
					CommonControl ctrl = controls[i];
					isArea = (ctrl is AreaControl);

					sz = ctrl.Size;

					// A separator (Single) opens and closes no area: like any region, it is
					// hidden inside a collapsed one.
					if (isArea && !((AreaControl)ctrl).Single)
					{
						AreaControl AreaCtrl = (AreaControl)ctrl;
						// Reaching a closing marker while inside a collapsed area ends the skip.
						// For example, a collapsed top at Y=200 and its bottom at Y=500 add 300,
						// so later controls are drawn 300px higher; the closing marker itself is
						// not drawn.
						if ((area_top_pos != -1) && !AreaCtrl.top)
						{
							y_changed_height += (AreaCtrl.Location.Y - area_top_pos);
							area_top_pos = -1;
							continue;
						}
						else if (AreaCtrl.top && AreaCtrl.collapsed)
							area_top_pos = ctrl.Location.Y;
					}
					else if (area_top_pos != -1)
						continue;

					// рисуем контроллы на странице - должны быть в области отображения
					if ((clip_rect.Left <= (ctrl.Right - Xbar.Value - 2) &&
						clip_rect.Right >= (ctrl.Location.X - Xbar.Value + 2))
						|| isArea)
					{
						if (clip_rect.Top <= (ctrl.Bottom - y_changed_height - Ybar.Value - 2) &&
							clip_rect.Bottom >= (ctrl.Location.Y - y_changed_height - Ybar.Value + 2))
						{
							if (isArea)
							{
								// Each area is forced to span the canvas width from the current
								// horizontal scroll position. StopHistory leaves no cache and
								// keeps caching on, so any history this resize produces is
								// dropped, and ContinueHistory then restores normal recording.
								StopHistory();
								ctrl.Location = new Point(Xbar.Value, ctrl.Location.Y);
								ctrl.Size = new Size(CanvasSize.Width, ctrl.Size.Height);
								ContinueHistory(UnReDoType.Control);
							}

							// если элемент не готов к прорисовке, то пропускаем его
							if (!ctrl.ReadyToPaint()) continue;

							// непосредственная прорисовка контролла
							ControlPaint(ctrl,
								new PaintEventArgs(_graphics, new Rectangle(
													(ctrl.Location.X - Xbar.Value) + 4,
													(ctrl.Location.Y - y_changed_height - Ybar.Value) + 4,
													ctrl.Size.Width,
													ctrl.Size.Height)));
							// A region that failed to paint was removed and a full repaint queued.
							if (i >= controls.Count || controls[i] != ctrl) break;

							if (ctrl.Border)
								_graphics.DrawRectangle(pen_black,
														(ctrl.Location.X - Xbar.Value) + 3,
														(ctrl.Location.Y - y_changed_height - Ybar.Value) + 3,
														ctrl.Size.Width - 7,
														ctrl.Size.Height - 7);

							// Controls that carry a remoteControl value get a rectangle queued for
							// the green overlay drawn after all controls.
							if (!string.IsNullOrEmpty(ctrl.remoteControl))
								remoteCtrls.Add(new Rectangle((ctrl.Location.X - Xbar.Value) + 3,
									(ctrl.Location.Y - y_changed_height - Ybar.Value) + 3,
									ctrl.Size.Width - 6, ctrl.Size.Height - 6));

							// если данный контролл нужно перерисовать
							if (ctrl.Focused)
							{
								// для текущего контролла рисуем рамку вокруг него
								_graphics.DrawRectangle(ctrl.InDate ? pen_black : pen_gray,
										(ctrl.Location.X - Xbar.Value) + 2,
										(ctrl.Location.Y - y_changed_height - Ybar.Value) + 2,
										ctrl.Size.Width - 5,
										ctrl.Size.Height - 5);
								if (ctrl.ErrorText != "" && ctrl.InDate)
								{
									this.DoErrorDisplay(ctrl.ErrorText,
										new Point(ctrl.Location.X + 2,
										ctrl.Bottom - y_changed_height), false);
								}
								else this.ErrorHide();
							}
							else if (ctrl.Selected)
							{
								// если контроллы используются при выделении группы контроллов
								RectangleDrawing(_graphics, new Rectangle((ctrl.Location.X - Xbar.Value) + 2,
										(ctrl.Location.Y - y_changed_height - Ybar.Value) + 2,
										ctrl.Size.Width - 5,
										ctrl.Size.Height - 5));
							}
							// Painting may have changed the control's size, so the scrollbar range
							// is grown to cover its new bounds.
							if (ctrl.Size != sz) CanvasResizer(controls[i]);
						}
					}
					// When the current control is scrolled wholly out of view and the error timer
					// is not running, its error display is hidden.
					if (current == i)
						if (((ctrl.Bottom - y_changed_height - Ybar.Value - 2) < 0) ||
							((ctrl.Right - Xbar.Value - 2) < 0) ||
							((ctrl.Bottom - y_changed_height - Ybar.Value - 2) > this.CanvasSize.Height) ||
							((ctrl.Location.X - Xbar.Value + 2) > this.CanvasSize.Width))
							if (!errordisplay_timer.Enabled)
								this.ErrorHide();
				}

				// With no current control, or with a group selection, a red cross marks the
				// insertion point. Its two lines are gridSize-1 long and cross at the middle; for
				// example, gridSize=9 gives 8px lines crossing at offset 4.
				if (current == -1 || selected_controls.Count > 0)
				{
					//.. если текущий контрол не выделен, то рисуем крест курсора.
					_graphics.DrawLine(pen_redcross, MousePlace.X - Xbar.Value, MousePlace.Y - Ybar.Value + (this.gridSize - 1) / 2,
						MousePlace.X - Xbar.Value + (this.gridSize - 1), MousePlace.Y - Ybar.Value + (this.gridSize - 1) / 2);
					_graphics.DrawLine(pen_redcross, MousePlace.X - Xbar.Value + (this.gridSize - 1) / 2, MousePlace.Y - Ybar.Value,
						MousePlace.X - Xbar.Value + (this.gridSize - 1) / 2, MousePlace.Y - Ybar.Value + (this.gridSize - 1));
				}
				// The square corner between the two scrollbars is filled on the screen Graphics
				// directly, outside the bitmap.
				e.Graphics.FillRectangle(brush_control, this.CanvasSize.Width, this.CanvasSize.Height,  GlobalParams.ScrollBarWidth, GlobalParams.ScrollBarWidth);
			}

			/// рисуем выделенные текстовые области или области для re-make
			if (flag || this.linesToDraw.Count > 0 || this.selCtrls.Count > 0 || this.remoteCtrls.Count > 0)
			{
				// Overlays are blended onto the bitmap after all controls: custom lines fully
				// opaque, the rubber-band rectangle rc (inset by 1) and the selCtrls rectangles at
				// alpha 60 in selColor, and remote-control rectangles at alpha 50 in green.
				using (TalviMex.Drawing.EnhancedGraphics g = new TalviMex.Drawing.EnhancedGraphics(ref _bmp))
				{
					for (int i = 0, n = this.linesToDraw.Count; i < n; i++)
					{
						g.SetColor(this.linesToDraw[i].color, 255);
						g.DrawLine(this.linesToDraw[i].stroke, this.linesToDraw[i].x1, this.linesToDraw[i].y1, this.linesToDraw[i].x2, this.linesToDraw[i].y2);
					}
					g.SetColor(this.selColor, 60);
					if (flag)
					{
						g.FillRectangle(new Rectangle(rc.Left + 1, rc.Top + 1, rc.Right - rc.Left - 2, rc.Bottom - rc.Top - 2));
					}
					for (int i = 0, n = this.selCtrls.Count; i < n; i++)
						g.FillRectangle(this.selCtrls[i]);

					g.SetColor(Color.Green, 50);
					for (int i = 0, n = this.remoteCtrls.Count; i < n; i++)
						g.FillRectangle(this.remoteCtrls[i]);
				}
				if (flag)
				{
					// The rubber-band outline is drawn after the EnhancedGraphics is disposed, so
					// it sits on top of the translucent fill.
					RectangleDrawing(_graphics, new Rectangle(rc.Left, rc.Top, rc.Right - rc.Left - 1, rc.Bottom - rc.Top - 1));
				}
			}
			if (this.IsPickedUp)
			{
				// While controls are picked up for moving, each rectangle in selected gets a
				// light-blue outline.
				for (int i = this.selected.Length - 1; i >= 0; i--)
				{
					RectangleDrawing(_graphics, new Rectangle(this.selected[i].Left, this.selected[i].Top, this.selected[i].Right - this.selected[i].Left - 1, this.selected[i].Bottom - this.selected[i].Top - 1));
				}
			}

			// The bitmap is kept in screen coordinates, so the same rectangle serves as both
			// source and destination.
			e.Graphics.DrawImage(_bmp, clip_rect, clip_rect, GraphicsUnit.Pixel);

			base.OnPaint(e);
		}

		private void control_drawCustomLine(PaintEventArgs e,
			Pen pen, int x1, int y1, int x2, int y2)
		{
			// Only the pen's colour is kept; the stroke is always 1, and the line is drawn later
			// in OnPaint's overlay step rather than immediately.
			this.linesToDraw.Add(new CustomLine(pen.Color, 1, x1, y1, x2, y2));
		}

		/// <summary>
		/// Grid painting
		/// </summary>
		/// <param name="_graphics"></param>
		/// <param name="e"></param>
		private void GridPainting(ref Graphics _graphics, Rectangle e)
		{
			// Grid lines are spaced two cells apart. stY and stX add one cell when the view is
			// scrolled by an odd number of cells, so the grid moves with the content; for example,
			// gridSize=10 and Ybar=30 give 30/10%2=1, so stY=10.
			int diffGS = gridSize * 2;
			int stY = (this.Ybar.Value / this.gridSize % 2) * this.gridSize; // to align the grid
			int stX = (this.Xbar.Value / this.gridSize % 2) * this.gridSize; // to align the grid

			// maxY and maxX round the clip size up past the next multiple of the spacing (height
			// 45, spacing 20 gives 60). stLX is the clip's Y and stLY its X, each snapped down to
			// that spacing.
			int maxY = (((int)(e.Height / (double)diffGS)) + 1) * diffGS;// to calculate the painted grid
			int maxX = (((int)(e.Width / (double)diffGS)) + 1) * diffGS;
			int stLX = (e.Y / diffGS) * diffGS;
			int stLY = (e.X / diffGS) * diffGS;

			int tmpY = stLX + stY;
			maxY += tmpY;
			while (tmpY <= maxY)
			{
				// Lines that fall before 0 or past the clip's far edge are skipped rather than
				// clipped.
				if (tmpY >= 0 && tmpY <= e.Bottom)
					_graphics.DrawLine(this.pen_grid, e.X, tmpY, e.Right, tmpY);
				tmpY += diffGS;
			}
			int tmpX = stLY + stX;
			maxX += tmpX;
			while (tmpX <= maxX)
			{
				if (tmpX >= 0 && tmpX <= e.Right)
					_graphics.DrawLine(this.pen_grid, tmpX, e.Y, tmpX, e.Bottom);
				tmpX += diffGS;
			}
		}

		private void RectangleDrawing(Graphics g, Rectangle rect)
		{
			// A 1px light-blue outline, used for selected and picked-up controls and for the
			// rubber band.
			g.DrawRectangle(new Pen(Color.FromArgb(51, 153, 255)), rect.X, rect.Y, rect.Width, rect.Height);
		}

		/// <summary>
		/// Caching of common controls, using for historying
		/// </summary>
		internal void StartCacheHistory()
		{
			// An existing cache list is kept, so repeated starts before ContinueHistory merge into
			// one batch; cacheStatus true routes UndoRedoManager into the cache.
			if (this.cacheControls == null)
			{
				this.cacheControls = new List<CommonControl>();
			}
			this.cacheStatus = true;
		}

		/// <summary>
		/// Stop control historting
		/// </summary>
		internal void StopHistory()
		{
			// With the cache set to null but cacheStatus still true, UndoRedoManager records
			// nothing until ContinueHistory is called.
			this.cacheControls = null;
			this.cacheStatus = true;
		}

		/// <summary>
		/// Continue historting of cached controls
		/// </summary>
		internal void ContinueHistory(UnReDoType type)
		{
			// cacheStatus is cleared before the call below so that UndoRedoManager takes its
			// recording branch and turns the whole cache into a single entry.
			this.cacheStatus = false;
			if (this.cacheControls != null && this.cacheControls.Count > 0)
			{
				this.UndoRedoManager(this.cacheControls.ToArray(), type, -1);
			}
			this.cacheControls = null;
		}

		/// <summary>
		/// UnReDO history for CommonControl.
		/// </summary>
		/// <param name="control">History item</param>
		/// <param name="type">ore used UnReDoType</param>
		private void UndoRedoManager(CommonControl control, UnReDoType type, int current)
		{
			this.UndoRedoManager(new CommonControl[1] { control }, type, current);
		}

		/// <summary>
		/// UnReDO history for CommonControl[]. It don't need to historying different CommonControl.
		/// </summary>
		/// <param name="control">History items</param>
		/// <param name="type">ore used UnReDoType</param>
		/// <remarks>if history caching doesn't owerated, then we'll create new history item, else add item to cache</remarks>
		private void UndoRedoManager(CommonControl[] control, UnReDoType type, int current)
		{
			// Recording branch. Any redo tail past UnReDoPoint is dropped before appending; for
			// example, with entries 0..4, UnReDoPoint=2 and UnReDoMaximum=4, RemoveRange(3,2) runs
			// and the new entry lands at index 3.
			if (this.cacheStatus == false)
			{
				// устанавливаем текущее состояние для вышестоящего контрола
				for (int i = control.Length - 1; i >= 0; i--)
				{
					this.ControlStatusChanged(control[i],  type, string.Empty);
				}
				if (this.UnReDoMaximum != this.UnReDoPoint)
					UnReDO.RemoveRange(this.UnReDoPoint + 1, UnReDO.Count - this.UnReDoPoint - 1);
				++this.UnReDoPoint;
				this.UnReDoMaximum = UnReDoPoint;
				this.UnReDO.Add(new UnReDO_Canvas(control, current, type));
			}
			else
			{
				// Caching branch: each control is added at most once, found by a backward linear
				// search, so repeated changes to one control in a batch give one history item.
				if (this.cacheControls != null)
				{
					for (int i = control.Length - 1; i >= 0; i--)
					{
						int cacheCtrlIndex = this.cacheControls.Count - 1;
						while (cacheCtrlIndex >= 0 &&
							this.cacheControls[cacheCtrlIndex] != control[i])
						{
							--cacheCtrlIndex;
						}
						if (cacheCtrlIndex == -1)
						this.cacheControls.Add(control[i]);
					}
				}
			}
		}

		#region Redo/Undo

		/// <summary>
		/// Processing unredo events
		/// </summary>
		public void UnDo()
		{
			// Focus is restored to the index recorded in the entry before the entry is reversed;
			// UnReDoPoint is decremented afterwards, so it always points at the last applied
			// entry.
			if (this.UnReDoPoint >= 0 && this.UnReDO.Count > this.UnReDoPoint)
			{
				this.UnReFocusSetter(UnReDO[this.UnReDoPoint].current);
				if (this.UnReDO[this.UnReDoPoint].type == UnReDoType.Control)
				{
					this.UnReStateControl(true);
				}
                else if (this.UnReDO[this.UnReDoPoint].type == UnReDoType.ControlAdd)
				{
					// Undoing an addition removes the controls, and undoing a removal re-adds
					// them; ReDo maps these the other way round.
					this.UnReRemoveControls();
				}
                else if (this.UnReDO[this.UnReDoPoint].type == UnReDoType.ControlRemove)
				{
					this.UnReAddControls();
				}
				--this.UnReDoPoint;
			}
		}

		/// <summary>
		/// Processing unredo events
		/// </summary>
		public void ReDo()
		{
			// The point is advanced before applying, and focus is set after the change, the
			// reverse of UnDo's order.
			if (UnReDO.Count > this.UnReDoPoint + 1 && this.UnReDoMaximum > this.UnReDoPoint)
			{
				++this.UnReDoPoint;
				if (this.UnReDO[this.UnReDoPoint].type == UnReDoType.Control)
				{
					this.UnReStateControl(false);
				}
                else if (this.UnReDO[this.UnReDoPoint].type == UnReDoType.ControlAdd)
				{
					UnReAddControls();
				}
                else if (this.UnReDO[this.UnReDoPoint].type == UnReDoType.ControlRemove)
				{
					UnReRemoveControls();
				}
				UnReFocusSetter(UnReDO[this.UnReDoPoint].current);
			}
		}

		/// <summary>
		/// "unReDo" Edited state of control
		/// </summary>
		/// <param name="undo">Direction</param>
		private void UnReStateControl(bool undo)
		{
			// The arrangement hash is taken before any control changes, so StopLocationChanging
			// can tell whether the order shifted.
			this.StartLocationChanging();
			bool recalc = false;
			CommonControl control = null;
			for (int i = UnReDO[this.UnReDoPoint].controls.Length - 1; i >= 0; i--)
			{
				control = UnReDO[this.UnReDoPoint].controls[i];
				System.Drawing.Point curLocation = control.Location;
				UnReDO_Common undoObject = undo ? control.UnDo() : control.ReDo();

				// Only the first qualifying control sets recalc: a non-plot control whose math
				// memory changed or that moved, and whose equations or definitions affect later
				// results.
				if (undoObject != null && !(control is PlotControl) && 
					(undoObject is MathControl.UnReDO_MathMemory || curLocation != control.Location) &&
					!recalc && TalviMex.Math.Evaluation.DoINeedToBeRecalculated(control, TalviMex.Math.Evaluation.EquCheckType.EqualsAndDefinitions))
				{
					recalc = true;
				}
			}
			// control is the entry's first control, the last one processed by the downward loop;
			// its index is taken before StopLocationChanging sorts the list.
			int cIndex = controls.IndexOf(control);
			// If the order changed, StopLocationChanging has already recalculated from the earlier
			// of the old and new positions; otherwise the recalculation starts at cIndex.
			if (!this.StopLocationChanging(recalc, control, cIndex) && 
				recalc)
			{
				this.ReCalc(cIndex);
			}
		}

		/// <summary>
		/// "unReDo" remove control
		/// </summary>
		private void UnReRemoveControls()
		{
			bool currentExists = current != -1;
			bool recalc = false;
			Rectangle rect = new Rectangle();
			// The first control's index is read before anything is removed, so after removal it
			// points at whatever follows the removed block, which is where recalculation starts.
			int cIndex = UnReDO[this.UnReDoPoint].controls.Length > 0 ? 
				controls.IndexOf(UnReDO[this.UnReDoPoint].controls[0]) : -1;
			CommonControl control = null;
			for (int i = UnReDO[this.UnReDoPoint].controls.Length - 1; i >= 0; i--)
			{
				control = UnReDO[this.UnReDoPoint].controls[i];
				System.Drawing.Point loc = control.Location;
				rect = new Rectangle(loc.X - Xbar.Value,
						control.Location.Y - Ybar.Value,
						control.Size.Width,
						control.Size.Height);
				if (cIndex != -1 && !recalc && 
					TalviMex.Math.Evaluation.DoINeedToBeRecalculated(control, TalviMex.Math.Evaluation.EquCheckType.OnlyDefinitions))
				{
					recalc = true;
				}
				// удаляем предыдущий контролл
				controls.Remove(control);
				// Each removed control's old screen area is invalidated, using scroll offsets
				// only.
				Invalidate(rect);
			}
			this.controls.Sort();
			if (!currentExists)
			{
				// With nothing focused, the insertion cursor moves to the position of the last
				// control removed, the entry's first.
				this.MousePlace = new Point(rect.X + Xbar.Value, rect.Y + Ybar.Value);
				Invalidate(new Rectangle(MousePlace.X, MousePlace.Y, gridSize, gridSize));
			}
			current = -1;
			// Testing leaves every Selected flag unchanged and only rebuilds selected_controls
			// without the removed controls.
			SelectControls(SelectionType.Testing);
			if (recalc && cIndex != -1)
				ReCalc(cIndex);
			CanvasResizer();
		}
		/// <summary>
		/// "unReDo" Add control
		/// </summary>
		private void UnReAddControls()
		{
			bool recalc = false;
			// Re-added controls lose any focus or selection they held when recorded; sorting
			// afterwards restores list order before the recalculation index is looked up.
			controls.AddRange(UnReDO[UnReDoPoint].controls);
			CommonControl control = null;
			for (int i = UnReDO[this.UnReDoPoint].controls.Length - 1; i >= 0; i--)
			{
				control = UnReDO[this.UnReDoPoint].controls[i];
				control.Focused = false;
				control.Selected = false;
				control.RePainter();
				if (!recalc && TalviMex.Math.Evaluation.DoINeedToBeRecalculated(control, TalviMex.Math.Evaluation.EquCheckType.EqualsAndDefinitions))
				{
					recalc = true;
				}
			}
			this.controls.Sort();
			if (control != null)
			{
				int cIndex = controls.IndexOf(control);
				if (recalc && cIndex != -1)
					ReCalc(cIndex);
			}
		}
		/// <summary>
		/// "Редо/Андо" фокуса
		/// </summary>
		/// <param name="index"></param>
		private void UnReFocusSetter(int index)
		{
			// An index past the end of the list means no current control.
			if (index >= controls.Count) index = -1;
			if (this.current == -1)
			{
				this.DeleteRedCross();
			}
			else this.Invalidate(new Rectangle(this.MousePlace.X, this.MousePlace.Y, this.gridSize, this.gridSize));

			this.current = index;
			for (int i = controls.Count - 1; i >= 0; i--)
			{
				// установка фокуса на текущий контрол
				if (this.current == i)
				{
					if (!controls[i].Focused)
					{
						controls[i].Focused = true;
						// If the control is off screen, the view scrolls so its left or top edge
						// lands at screen -1. For example, a control at X=500 with Xbar=0 gives
						// vsp=501, and Xbar becomes 501.
						int vsp = controls[current].Location.X - this.Xbar.Value + 1;
						int gsp = controls[current].Location.Y - this.Ybar.Value + 1;
						if (vsp < 0 || (vsp + controls[current].Size.Width) > this.CanvasSize.Width)
						{
							this.Xbar.Value += vsp;
						}
						if (gsp < 0 || (gsp + controls[current].Size.Height) > this.CanvasSize.Height)
						{
							this.Ybar.Value += gsp;
						}
					}
				}
				else if (controls[i].Focused)
				{
					controls[i].Focused = false;
					controls[i].RePainter();
				}
			}

			// The newly focused control is repainted last, after every other control has been
			// unfocused.
			if (current != -1)
			{
				controls[current].RePainter();
			}
		}

		/// <summary>
		/// Обработчик события из контролов
		/// </summary>
		/// <param name="sender"></param>
		private void v_history(CommonControl sender)
		{
			// Controls may report changes from other threads, so the call is marshalled onto the
			// UI thread before the history is touched.
			if (this.InvokeRequired)
			{
				ELHISTORYGUI el = new ELHISTORYGUI(this.v_history);
				Invoke(el, new object[] { sender });
				return;
			}
			// A single control change is recorded with the current focus index, or cached if a
			// batch is open.
			this.UndoRedoManager(sender, UnReDoType.Control, current);
		}
		private void StartLocationChanging()
		{
			hash = GetCanvasControlsHash();
		}

		private bool StopLocationChanging(bool recalc, CommonControl start, int prevIndex)
		{
			this.controls.Sort();
			bool needRecalc = false;
			if (recalc && 
				hash != GetCanvasControlsHash())
			{
				// Recalculation starts at the earlier of the control's old and new positions, so
				// every control that may read it is covered.
				ReCalc(System.Math.Min(prevIndex, controls.IndexOf(start)));
				needRecalc = true;
			}
			// The hash is cleared so that a later comparison cannot reuse a stale snapshot.
			hash = null;
			return needRecalc;
		}

		#endregion

		#region events processing, mostly custom

		/// <summary>
		/// Status bar refresh function
		/// </summary>
		/// <param name="forced">If status is not changed, funcion will not take any actions</param>
		private void PageStatusManager(bool forced)
		{
			if (this.onPageStatusChanged != null)
			{
				CanvasStatus pgStat = this.GetPageStatus();

				// The event is raised only when one of these seven fields differs from the last
				// one sent, or when forced.
				if (!forced && fullPageStatus != null &&
					pgStat.inCtrlSelection == fullPageStatus.inCtrlSelection &&
					pgStat.pageSelection == fullPageStatus.pageSelection &&
					pgStat.pageStatus == fullPageStatus.pageStatus &&
					pgStat.clipboardStatus == fullPageStatus.clipboardStatus &&
					pgStat.unReDoStatus == fullPageStatus.unReDoStatus &&
					pgStat.controlType == fullPageStatus.controlType &&
                    pgStat.ctrlsOptimization == fullPageStatus.ctrlsOptimization)
					return;
				else
				{
					fullPageStatus = pgStat;
					this.onPageStatusChanged(this, pgStat);
				}
			}
		}

		/// <summary>
		/// Notifying for status of control
		/// </summary>
		/// <param name="sender">Canvas control</param>
		/// <param name="type">Event type</param>
		/// <param name="value">Changed value for control</param>
		private void ControlStatusChanged(CommonControl sender,UnReDoType type, string value)
		{
			if (this.onPageControlMajorChange != null)
			{
				this.onPageControlMajorChange(sender, type, value);
			}
		}

		/// <summary>
		/// Выдаем состояние страницы: состояние выделения контролов, выделений внутри контролов, будет ли создан новый контрол и т.д.
		/// </summary>
		/// <returns></returns>
		private CanvasStatus GetPageStatus()
		{
			CanvasSelectionStatus sel = CanvasSelectionStatus.None;
			CtrlInSelection selection = CtrlInSelection.None;
			ControlType ctrlType = ControlType.None;
			// A group selection takes precedence over editing a single control.
			if (this.selected_controls.Count > 0)
				sel = CanvasSelectionStatus.Selected;
			else if (this.current != -1)
				sel = CanvasSelectionStatus.InEdit;
			if (current >= 0 && controls != null && current < controls.Count)
			{
				if (this.controls[current] is MathControl ||
					this.controls[current] is PlotControl)
				{
					MathControl mathControl = this.controls[current] is MathControl ? 
						(MathControl)this.controls[current] : ((PlotControl)this.controls[current]).math ;
					Term[] sItems = mathControl.GetSelectedItems();
					if (sItems != null)
					{
						// One selected term counts as a constant if its text is a number, and as a
						// variable otherwise; any other count gives MathExpression.
						if (sItems.Length == 1)
							selection = MathMethods.IsNumber(sItems[0].Text) ? CtrlInSelection.Constant : CtrlInSelection.Variable;
						else
							selection = CtrlInSelection.MathExpression;
					}
				}
				else if (this.controls[current] is TextControl)
				{
					TextControl textControl = (TextControl)this.controls[current];
					string sItems = textControl.GetSelectedItems();
					if (sItems != null && sItems.Length > 0)
					{
						selection = CtrlInSelection.Text;
					}
				}

				if (this.controls[current] is MathControl)
					ctrlType = ControlType.Math;
				else if (this.controls[current] is PlotControl)
					ctrlType = ControlType.Plot;
				else if (this.controls[current] is TextControl)
					ctrlType = ControlType.Text;
				else if (this.controls[current] is PictureControl)
					ctrlType = ControlType.Picture;
				else if (this.controls[current] is AreaControl)
					ctrlType = ControlType.Area;
			}
			return new CanvasStatus(pageState, sel, selection, clipboardStatus,
				unReDoStatus, GetEvalutionState(), this.Edited, ctrlType,
                GetOptimizationState());
		}

		/// <summary>
		/// Refresh hotkey list and numeric hotkeys, depends form mouse position, mouse down, selected controls
		/// </summary>
		/// <param name="e">Current mouse state</param>
		/// <returns></returns>
		public CursorStatus GetCursorType(MouseEventArgs e)
		{

            // Ctrl is treated as pressed only while controls are picked up.
            bool isCtrlPressed = GlobalParams.IsCtrlKeyPressed && this.IsPickedUp;

			// While the button is held and no rubber band is being dragged, picked-up or selected
			// controls show a moving cursor.
			if (!flag && mousedown)
			{
				if (this.IsPickedUp || this.selected_controls.Count > 0)
					currentCursor.CursorType = isCtrlPressed ? CursorType.MovingAdd : CursorType.Moving;
			}

			// With the left button down, only the Move/MovingAdd choice follows Ctrl, and the hit
			// test is skipped.
			if (e.Button == MouseButtons.Left)
			{
                if (isCtrlPressed && currentCursor.CursorType == CursorType.Move)
					currentCursor.CursorType = CursorType.MovingAdd;
                else if (!GlobalParams.IsCtrlKeyPressed && currentCursor.CursorType == CursorType.MovingAdd)
                    currentCursor.CursorType = CursorType.Move;
				return currentCursor;
			}

			if (e.X > this.CanvasSize.Width || e.Y > this.CanvasSize.Height)
			{
				currentCursor.CursorType = CursorType.Arrow;
				return currentCursor;
			}

			currentCursor.CursorType = CursorType.Arrow;
			// х/з - нужно ли красить мышь как рамку
			bool inControl = false;
			int i = 0, areaTopPos = -1,
				yHeightChange = 0, 
				control_count = controls.Count;
			// внимание - большая ошибка игнорировать z-index, поэтому будем проверять ВСЕ контроллы

			// коммонконтроллы
			for (; i < control_count; i++)
			{
				CommonControl ctrl = this.controls[i];

				if (ctrl is AreaControl && !((AreaControl)ctrl).Single)
				{
					AreaControl AreaCtrl = (AreaControl)ctrl;
					if ((areaTopPos != -1) && !AreaCtrl.top)
					{
						yHeightChange += (AreaCtrl.Location.Y - areaTopPos);
						areaTopPos = -1;
						continue;
					}
					else if (AreaCtrl.top && AreaCtrl.collapsed)
						areaTopPos = ctrl.Location.Y;
				}
				else if (areaTopPos != -1)
					continue;

				// проверка на тот, что этот контрол просто выше места
				// положения мышиного указателя
				if ((ctrl.Location.Y - yHeightChange - Ybar.Value) > e.Y) break;

				// проверка же горизонтали и вертикали
				if (ctrl.Location.X - Xbar.Value <= e.X &&
					ctrl.Right - Xbar.Value >= e.X &&
					ctrl.Location.Y - yHeightChange - Ybar.Value <= e.Y &&
					ctrl.Bottom - yHeightChange - Ybar.Value >= e.Y)
				{
					/// если удовлетворяет, то запоминаем его в качестве кандидата
					// х/з - нужно ли стрелке превращаться в рамку
					currentCursor.Control = i;
					// Hits on controls that are neither focused nor selected do not stop the loop,
					// so a later overlapping hit replaces currentCursor.Control.
					inControl = true;
					// если контрол - текущий и он не выделен и на него навели то передаём координаты мыши ',
					// чтобы узнать, - не изменится ли курсор.
					if (controls[i].Focused || controls[i].Selected)
					{
						// A selected control, or the 5px edge band of a focused one, gives a move
						// cursor. A control spanning screen X 0..100 has its band at 0..4 and
						// 96..100.
						if (controls[i].Selected ||
							!(ctrl.Location.X - Xbar.Value + 5 <= e.X &&
							ctrl.Right - Xbar.Value - 5 >= e.X &&
							ctrl.Location.Y - yHeightChange - Ybar.Value + 5 <= e.Y &&
							ctrl.Bottom - yHeightChange - Ybar.Value - 5 >= e.Y))
						{
							currentCursor.CursorType = isCtrlPressed ? CursorType.MovingAdd : CursorType.Move;
							break;
						}
						else
						{
							// Inside the band, the control decides the cursor, given coordinates
							// relative to its content origin, which lies 4px inside it.
							currentCursor.CursorType = controls[i].GetCursorType(new MouseEventArgs(
								e.Button, 0,
								e.X - controls[i].Location.X +
								Xbar.Value - 4,
								e.Y - (controls[i].Location.Y - yHeightChange)
								+ Ybar.Value - 4, 0));
							break;
						}
					}
				}
			}
			/// иначе - на это место не навели:
			if (!inControl)
				currentCursor.Control = -1;
			return currentCursor;
		}

		private void select2focusTimer_Tick(object sender, EventArgs e)
		{
			// The timer stops itself after its first tick.
			this.select2focusTimer.Enabled = false;
		}
		#endregion

		private void CanvasResizer(CommonControl value)
		{
			// A read-only page only needs the range to reach 5px past the control. An editable
			// page keeps a spare scrollbar width beyond it; for example, with xBarMax=800,
			// xBarWidth=300 and Right=600, 500<605 raises the maximum to 905.
			if (this.pageState == CanvasEditStatus.ReadOnly)
			{
				if (xBarMax < value.Right + 5)
					this.DoSetXBARUpdate(value.Right + 5);
				if (yBarMax < value.Bottom + 5)
					this.DoSetYBARUpdate(value.Bottom + 5);
			}
			else
			{
				if (xBarMax - xBarWidth < value.Right + 5)
					this.DoSetXBARUpdate(value.Right + xBarWidth + 5);
				if (yBarMax - yBarHeight < value.Bottom + 5)
					this.DoSetYBARUpdate(value.Bottom + yBarHeight + 5);
			}
		}
		#region resize cache

		/// <summary>
		/// Delegate SetXBARUpdate
		/// </summary>
		/// <param name="max">value for maximum</param>
		private void DoSetXBARUpdate(int max)
		{
			// The scrollbar may only be changed on the UI thread; xBarMax mirrors the maximum that
			// was set, for later comparisons.
			if (this.InvokeRequired)
			{
				XBARGUI xg = new XBARGUI(this.DoSetXBARUpdate);
				this.Invoke(xg, new object[] { max });
				return;
			}
			this.Xbar.Maximum = max;
			this.xBarMax = max;
		}

		/// <summary>
		/// Delegate SetYBARUpdate
		/// </summary>
		/// <param name="max">value for maximum</param>
		private void DoSetYBARUpdate(int max)
		{
			if (this.InvokeRequired)
			{
				YBARGUI xg = new YBARGUI(this.DoSetYBARUpdate);
				this.Invoke(xg, new object[] { max });
				return;
			}
			this.Ybar.Maximum = max;
			this.yBarMax = max;
		}

		/// <summary>
		/// Change canvas size, using bounds of controls on canvas and cursor position
		/// </summary>
		internal void CanvasResizer()
		{
			// Unlike the single-control overload, this recomputes from every control and can
			// shrink the range to 5px past the farthest edges.
			int newX = 0, newY = 0;
			for (int i = controls.Count - 1; i >= 0; i--)
			{
				if (this.controls[i].Right + 5 > newX)
					newX = controls[i].Right + 5;
				if (this.controls[i].Bottom + 5 > newY)
					newY = controls[i].Bottom + 5;
			}

			// With no current control, the insertion cursor must stay within range too.
			if (current == -1)
			{
				if (MousePlace.X > newX)
					newX = MousePlace.X;
				if (MousePlace.Y > newY)
					newY = MousePlace.Y;
			}
			this.DoSetXBARUpdate(newX + (pageState == CanvasEditStatus.ReadOnly ? 0 : this.xBarWidth));
			this.DoSetYBARUpdate(newY + (pageState == CanvasEditStatus.ReadOnly ? 0 : this.yBarHeight));
		}
		#endregion

		private void ScrollBars_ValueChanged(object sender, EventArgs e)
		{
			// Both values are snapped by Grider before being compared with the last applied
			// offsets in xBar and yBar.
			this.Xbar.Value = GlobalParams.Grider(Xbar.Value);
			this.Ybar.Value = GlobalParams.Grider(Ybar.Value);
			if (xBar != Xbar.Value || yBar != Ybar.Value)
			{
                // Floating editors are moved by the scroll delta so that they stay over the same
                // content.
                if (((System.Windows.Forms.Control)this.vl).Visible)
                {
                    ((System.Windows.Forms.Control)this.vl).Location = new Point(((System.Windows.Forms.Control)this.vl).Location.X +
						xBar - Xbar.Value, ((System.Windows.Forms.Control)this.vl).Location.Y + yBar - Ybar.Value);
                }
                if (this.vlDesc.Visible)
                {
                    this.vlDesc.Location = new Point(this.vlDesc.Location.X +
                        xBar- this.Xbar.Value, this.vlDesc.Location.Y + this.yBar - this.Ybar.Value);
                }
				// curElt is reset so OnPaint's fast path cannot match against bounds computed for
				// the old scroll position.
				this.curElt = new Rectangle();
				this.Invalidate(new Rectangle(0, 0, this.CanvasSize.Width, this.CanvasSize.Height));
			}
			xBar = Xbar.Value;
			yBar = Ybar.Value;
		}

		private void DeleteRedCross()
		{

            // Without Ctrl, leaving cursor mode also drops any group selection.
            if (!GlobalParams.IsCtrlKeyPressed && this.selected_controls.Count > 0)
            {
				this.SelectControls(SelectionType.None);
			}
			this.Invalidate(new Rectangle(MousePlace.X - this.Xbar.Value, MousePlace.Y - this.Ybar.Value, this.gridSize, this.gridSize));
		}

		/// <summary>
		/// Fill selected_controls using selection type
		/// </summary>
		/// <param name="value">Selection</param>
		private void SelectControls(SelectionType value)
		{
			// The collapsed-area walk matches OnPaint, so controls hidden in a collapsed area keep
			// their flags and are never collected.
			selected_controls.Clear();
			int i = 0;
			int areaTopPos = -1,
				yHeightChange = 0, control_count = controls.Count;
			for (; i < control_count; i++)
			{
				CommonControl ctrl = this.controls[i];
				bool isArea = ctrl is AreaControl;
				if (isArea && !((AreaControl)ctrl).Single)
				{
					AreaControl areaCtrl = (AreaControl)ctrl;
					if ((areaTopPos != -1) && !areaCtrl.top)
					{
						yHeightChange += (areaCtrl.Location.Y - areaTopPos);
						areaTopPos = -1;
						continue;
					}
					else if (areaCtrl.top && areaCtrl.collapsed)
						areaTopPos = ctrl.Location.Y;
				}
				else if (areaTopPos != -1)
					continue;

				// Rubber-band test against rc using the same collapsed-area offsets as painting.
				// Regions listed in selected_controls_ctrl end in the opposite state of the hit
				// test. The other regions follow it. Testing changes no region: it only collects
				// the selected ones.
				if (value == SelectionType.ByRectangle)
				{
					// The overlap test is inclusive and has no 2px inset, unlike the test used for
					// painting.
					bool needSelect =
						rc.Left <= (ctrl.Right - Xbar.Value) &&
						rc.Right >= (ctrl.Location.X - Xbar.Value) &&
						rc.Top <= (ctrl.Bottom - yHeightChange - Ybar.Value) &&
						rc.Bottom >= (ctrl.Location.Y - yHeightChange - Ybar.Value);
					bool used = false; int j;
					if (this.selected_controls_ctrl.Length > 0)
					{
						for (j = this.selected_controls_ctrl.Length - 1; j >= 0; j--)
						{
							if (this.selected_controls_ctrl[j] == this.controls[i])
							{
								if (ctrl.Selected == needSelect)
									ctrl.Selected = !ctrl.Selected;
								used = true;
								break;
							}
						}
						if (!used && ctrl.Selected != needSelect)
							ctrl.Selected = !ctrl.Selected;
					}
					else if (ctrl.Selected != needSelect)
						ctrl.Selected = !ctrl.Selected;
				}
				else if (value == SelectionType.All)
				{
					ctrl.Selected = true;
				}
				else if (value == SelectionType.None)
				{
					ctrl.Selected = false;
				}
				if (ctrl.Selected)
					this.selected_controls.Add(ctrl);
			}
		}

		/// <summary>
		/// Set font size for selected controls
		/// </summary>
		/// <param name="inc">new size</param>
		public void SetSize(int inc)
		{
			// Any history the controls report inside this loop is cached and recorded as one entry
			// by ContinueHistory.
			StartCacheHistory();
			bool selection = false;
			for (int i = selected_controls.Count - 1; i >= 0; i--)
			{
				selection = true;
				selected_controls[i].FontHeight = inc;
				selected_controls[i].PrePainter();
				selected_controls[i].RePainter();
			}
			// With nothing selected, the value becomes the default font height for new content.
			if (!selection)
				GlobalParams.FontHeight = inc;

			ContinueHistory(UnReDoType.Control);
		}

		/// <summary>
		/// Set color for selected controls
		/// </summary>
        /// <param name="color">new color</param>
		/// <param name="inc">Index of change color</param>
		public void SetColor(Color color, int inc)
		{
			StartCacheHistory();
			bool selection = false;
			for (int i = selected_controls.Count - 1; i >= 0; i--)
			{
				selection = true;
				// inc selects the colour: 0 text, 1 selected text, 2 back, 3 selected back, 4
				// warning; any other value changes no control, but the controls are still
				// repainted.
				switch (inc)
				{
					case 0:
						selected_controls[i].TextColor = color;
						break;
					case 1:
						selected_controls[i].SelectedTextColor = color;
						break;
					case 2:
						selected_controls[i].BackColor = color;
						break;
					case 3:
						selected_controls[i].SelectedBackColor = color;
						break;
					case 4:
						selected_controls[i].WarningColor = color;
						break;
				}
				selected_controls[i].PrePainter();
				selected_controls[i].RePainter();
			}
			// With nothing selected, the colour becomes the global default at slot inc.
			if (!selection)
				GlobalParams.ControlColors[inc] = color;

			ContinueHistory(UnReDoType.Control);
		}
	}
}

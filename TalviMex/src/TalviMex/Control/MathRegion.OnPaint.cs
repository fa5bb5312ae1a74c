/*
 * Paints a math region: it draws every laid-out term in `mem`, then the caret and underline marks
 * on top. It first works out `ActiveTerm`, the type, text and argument count of another term
 * matching the one under the cursor, so that every matching term gets a pale background. It then
 * walks `mem` from the last index down, picking colours from the selection and error state. Each
 * term goes first to enabled plugins, and otherwise to a built-in branch by term type and operator
 * or function name. Bracket geometry, colours, `Font` and `Inc` are fields shared across these
 * steps and reset per term.
 */
using s = TalviMex.Resources.Strings;
using rm = TalviMex.Resources.ResourceManager;

namespace TalviMex.Control
{
	using Drawing;
	using Manager;

	using System;
	using System.Drawing;
	using System.Drawing.Text;
	using System.Windows.Forms;
	using System.Collections.Generic;

	public partial class MathRegion : RegionEvaluable, IRegionWithEditableText, IRegionWithInputData, IRegionWithTooltip 
	{
		/// <summary>
		/// Выполняется перерисовка визуального представления терма.
		/// </summary>
		/// <param name="e">Аргумент описывает графические ресурсы и прямоугольную область для перерисовки.</param>
		public override void OnPaint(PaintEventArgs e)
		{
			// The base paint runs first, so everything below is drawn over whatever it produces.
			base.OnPaint(e);

			// `mem` is created lazily, so the first paint builds it through `PrePainter` before
			// any index into it is used.
			if (mem == null)
				PrePainter();
				
			// Cleared on every paint, so a match highlight only lasts while the cursor stays on a
			// term that still has a twin.
			ActiveTerm = Term.Empty;
			if (Focused)
			{
				// Matching terms are looked up only when nothing is selected; a negative bound in
				// `select` means there is no selection.
				if (select[0] < 0 || select[1] < 0)
				{
					if (position[0] != -1)
					{
						// Only named variables (not starting with a digit and not the empty
						// placeholder) or terms where `IsUnitChild` holds take part. `Text[0]`
						// needs the cursor term's text to be non-empty.
						if ((mem[position[0]].Type == TermType.Variable && 
                              !char.IsDigit(mem[position[0]].Text[0]) && mem[position[0]].Text != s.EmptyUnit) 
                            || IsUnitChild(position[0]))
						{
							// Scans from the end of `mem` for a different index with the same type
							// and text. The first such hit is taken, so one twin is enough to
							// light up every occurrence.
							Inc = mem.Length - 1;
							while (Inc >= 0)
							{
								if ((position[0] != Inc) && 
                                    mem[position[0]].Type == mem[Inc].Type && 
                                    mem[position[0]].Text == mem[Inc].Text)
								{
									// Argument counts must agree: both have no `pm`, or both have
									// `pm` arrays of equal length. For example, a one-argument
									// call `f(x)` is not matched with a two-argument call
									// `f(x,y)`.
									if ((mem[position[0]].pm == null && mem[Inc].pm == null) || (mem[position[0]].pm != null && mem[Inc].pm != null && mem[position[0]].pm.Length == mem[Inc].pm.Length))
									{
										// Only the signature (text, type, child count) is kept,
										// not an index. The drawing loop compares against it, so
										// the cursor term itself is highlighted too.
										ActiveTerm = new Term(mem[position[0]].Text, mem[position[0]].Type, mem[position[0]].pm != null ? mem[position[0]].pm.Length : 0);
										break;
									}
								}
								// `Inc` is a shared field; the drawing loop below reassigns it, so
								// its value after this scan is not used.
								Inc--;
							}
						}
					}
				}
			}
			// `DefinAB` runs when there is no cursor (short-circuit keeps `mem[-1]` from being
			// read). It also runs when no twin was found and the cursor term is neither the empty
			// placeholder nor numeric, unless it is a `Definition` with `position[1] == -1`.
			if ((position[0]) == -1 || (ActiveTerm == Term.Empty && mem[position[0]].Text != s.EmptyUnit && !char.IsDigit(mem[position[0]].Text[0]) 
                && (mem[position[0]].Type != TermType.Definition || position[1] != -1)))
			{
				DefinAB();
			}

			// `LineClr` picks the pen for the caret marks drawn after the loop. It starts at 0 and
			// is overwritten by each cursor or rename term met in the loop.
			LineClr = 0;
			// Caret and underline segments are collected here and drawn only after every term.
			// That keeps them from being painted over by later fills.
			List<Point[]> marks = new List<Point[]>();
			// Terms are visited from the highest index down. Because arguments sit before their
			// function in `mem` (Sqrt reads its argument at `mem[Inc - 1]`), a function's
			// background fill is painted before its arguments are drawn over it.
			Inc = mem.Length - 1;
			for (; (Inc >= 0); Inc--)
			{
				// Bracket state is per term. It is reset here so a bracket set by the previous
				// term is never drawn for this one.
				bracket = false;
				bracketPnt1 = new Point(0, 0);
				bracketPnt2 = new Point(0, 0);

				// A visible term inside the inclusive index range `select[0]..select[1]` of a
				// focused region is drawn as selected. It gets `brush[2]` behind it and colour
				// indices 1 for lines and 3 for text.
				if (!mem[Inc].IsHidden && Inc >= select[0] && Inc <= select[1] && Focused)
				{
					curLineClr = 1;
					curFontClr = 3; 
					// Direct `Graphics` calls need absolute coordinates, so the clip rectangle
					// origin is added to the term's `Location` here.
					e.Graphics.FillRectangle(brush[2], e.ClipRectangle.X + mem[Inc].Location.X, e.ClipRectangle.Y + mem[Inc].Location.Y, mem[Inc].Size.Width, mem[Inc].Size.Height);
				}
				else
				{
					// A term with the same type, text and argument count as `ActiveTerm` gets a
					// pale fill. For common functions only the name area (`FunctionTextBounds`, 2
					// px shorter) is filled, so the arguments keep their own background.
					if (ActiveTerm.Type == mem[Inc].Type && ActiveTerm.Text == mem[Inc].Text)
					{
						if ((mem[Inc].pm != null && ActiveTerm.ChildCount == mem[Inc].pm.Length) || (mem[Inc].pm == null && ActiveTerm.ChildCount == 0))
						{
							if (mem[Inc].Type == TermType.CommonFunction)
								e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(236, 240, 224)), e.ClipRectangle.X + mem[Inc].Location.X + mem[Inc].FunctionTextBounds.X, e.ClipRectangle.Y + mem[Inc].Location.Y + mem[Inc].FunctionTextBounds.Y, mem[Inc].FunctionTextBounds.Width, mem[Inc].FunctionTextBounds.Height-2);
							else
								e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(236, 240, 224)), e.ClipRectangle.X + mem[Inc].Location.X, e.ClipRectangle.Y + mem[Inc].Location.Y, mem[Inc].Size.Width, mem[Inc].Size.Height);
						}
					}
					
					// Colour indices 0 are the normal line and text colours used by the `Custom*`
					// helpers through these fields.
					curLineClr = 0;
					curFontClr = 0;
				}

				// The term at `ErrorTerm` keeps its background but switches its text to colour
				// index 4, even when it is selected.
				if (Inc == ErrorTerm)
					curFontClr = 4;
					
				// Plugins get the first chance at each term. The first enabled plugin whose
				// `ProceedDrawing` returns true stops the search and the built-in drawing.
				// Brackets and caret marks below still run.
				bool proceededByPlugins = false;
				if (GlobalParams.Plugins.Count != 0)
				{
					foreach (var pluginInfo in GetActivePlugins())
                    {
						// The cast assumes every plugin returned by `GetActivePlugins` implements
						// `IPluginRegionDrawing`.
						if   (pluginInfo.Enabled 
                           && ((IPluginRegionDrawing)pluginInfo.Plugin).ProceedDrawing(this, e))
                        {
                            proceededByPlugins = true;
                            // `Dependences` records each plugin that drew something in this
                            // region, added once per plugin. Both branches end the plugin search.
                            if (Dependences.Contains(pluginInfo.Info))
								break;
                            else
                            {
                                Dependences.Add(pluginInfo.Info);
                                break;
                            }
                        }
                    }
				}

				if (!proceededByPlugins)
				{
					// Hidden terms skip not only their glyph but also the bracket and caret code,
					// because `continue` jumps to the next index.
					if (mem[Inc].IsHidden) 
						continue;
	
					if (mem[Inc].Type == TermType.Variable)
					{
						// A non-unit variable holding the empty placeholder is drawn as a small
						// filled box. With width 12 and height 18 the box starts at x 5, y 6 and
						// is 4 wide and 8 high.
						if (!mem[Inc].IsUnit && mem[Inc].Text == s.EmptyUnit)
						{
							// The box is left out when the next term in `mem` is the point symbol
							// and the region is unfocused. When focused it is always shown so the
							// empty slot can be found.
							if (!(mem.Length - 1 > Inc && mem[Inc + 1].Text == s.Point) || Focused)
							{
								CustomFillRectangle(e, this.curFontClr, 1 + mem[Inc].Size.Width / 3, mem[Inc].Size.Height * 2 / 9 + 2, mem[Inc].Size.Width / 3, mem[Inc].Size.Height / 2 - 1, Inc);
							}
						}
						else
						{
							// Text is split at the first decimal symbol unless `IsString` says it
							// is a string literal. With `.` as the symbol, "3.14" becomes {"3",
							// "14"}.
							int decSymbolPos = IsString(mem[Inc].Text) ? -1 : mem[Inc].Text.IndexOf(GlobalParams.DecimalSymbol);

							string[] strings = decSymbolPos != -1 ? new string[2] { mem[Inc].Text.Substring(0, decSymbolPos), mem[Inc].Text.Substring(decSymbolPos + 1) } : new string[1] { mem[Inc].Text };
							if (mem[Inc].IsUnit)
							{
								if (strings[0] == s.EmptyUnit)
								{
									// An empty unit is shown as a filled ellipse sized from the
									// term width, not as text.
									CustomFillEllipse(e, curFontClr, 2, 4 , mem[Inc].Size.Width - 7, mem[Inc].Size.Width - 5, Inc); 
								}
								else
								{
									// Units are drawn in italics one pixel higher, absolute values
									// in bold. `Font` is the control's own property, so it must be
									// reset afterwards.
									Font = new Font(Font.Name, Font.Size, FontStyle.Italic);
									CustomStringDrawing(e, strings[0], curFontClr, 0, -1, Inc);
								}
							}
							else if (mem[Inc].IsAbsolute)
							{
								Font = new Font(Font.Name, Font.Size, FontStyle.Bold);
								CustomStringDrawing(e, strings[0], curFontClr, 0, 0, Inc);
							}
							else
							{
								CustomStringDrawing(e, strings[0], curFontClr, 0, 0, Inc);
							}

							if (strings.Length == 2)
							{
								// The fractional part starts 3 px before the end of the integer
								// part's measured width. It is drawn 8 px lower, or 7 px for
								// units, rather than on the same line.
								CustomStringDrawing(e, strings[1], curFontClr, (int)e.Graphics.MeasureString(strings[0], Font).Width - 3, 8 - (mem[Inc].IsUnit ? 1 : 0), Inc);
							}

							if (mem[Inc].IsUnit || mem[Inc].IsAbsolute)
							{
								// Resets to Regular, not to the style the font had before, so any
								// other style on the control's font is lost here.
								Font = new Font(Font.Name, Font.Size, FontStyle.Regular);
							}
						}
					}
					else if (mem[Inc].Type == TermType.Operator)
					{
						// A binary operator's box spans both operands. Each glyph is placed just
						// past the left operand's width (`mem[pm[0]].Size.Width`) and centred on
						// `Center`. Coordinates are relative to the term, as the `Location`
						// subtractions in the Lim branch show.
						if (mem[Inc].pm.Length == 2)
						{
							if (mem[Inc].Text == s.Plus)
							{
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width + 1, mem[Inc].Center, mem[mem[Inc].pm[0]].Size.Width + 7, mem[Inc].Center, Inc); 
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width + 4, mem[Inc].Center - 3, mem[mem[Inc].pm[0]].Size.Width + 4, mem[Inc].Center + 3, Inc); 
							}
							else if (mem[Inc].Text == s.Minus)
							{
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width + 1, mem[Inc].Center, mem[mem[Inc].pm[0]].Size.Width + 7, mem[Inc].Center, Inc);
							}
							else if (mem[Inc].Text == s.LowerTriangle)
							{
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width + 1, mem[Inc].Center - 1, mem[mem[Inc].pm[0]].Size.Width + 7, mem[Inc].Center - 1, Inc); 
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width + 4, mem[Inc].Center - 4, mem[mem[Inc].pm[0]].Size.Width + 4, mem[Inc].Center + 2, Inc); 
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width + 1, mem[Inc].Center + 4, mem[mem[Inc].pm[0]].Size.Width + 7, mem[Inc].Center + 4, Inc); 
							}
							else if (mem[Inc].Text == s.UpperTriangle)
							{
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width + 1, mem[Inc].Center - 4, mem[mem[Inc].pm[0]].Size.Width + 7, mem[Inc].Center - 4, Inc); 
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width + 4, mem[Inc].Center - 2, mem[mem[Inc].pm[0]].Size.Width + 4, mem[Inc].Center + 4, Inc); 
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width + 1, mem[Inc].Center + 1, mem[mem[Inc].pm[0]].Size.Width + 7, mem[Inc].Center + 1, Inc); 
							}
							else if (mem[Inc].Text == s.Asterisk)
							{
								CustomDrawRectangle(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width + 2, mem[Inc].Center - 4, 4, 7, Inc); 
							}
							else if (mem[Inc].Text == s.Division)
							{
								// Division draws a dot (a zero-width, one-pixel-high ellipse).
								// Unit division draws no glyph at all.
								if (!mem[Inc].IsUnit)
                                {
                                    CustomDrawEllipse(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width + 1, mem[Inc].Center - 1, 0, 1, Inc);
                                }
							}
							else if (mem[Inc].Text == s.Power)
							{
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width + 2, mem[Inc].Center - 2, mem[mem[Inc].pm[0]].Size.Width + 6, mem[Inc].Center + 2, Inc);
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width + 2, mem[Inc].Center + 2, mem[mem[Inc].pm[0]].Size.Width + 6, mem[Inc].Center - 2, Inc);
							}
							else if (mem[Inc].Text == s.Equal)
							{
								// This glyph is different: a horizontal bar across the whole term,
								// from x 2 to width − 3, at the left operand's height.
								CustomLineDrawing(e, curLineClr, 2, mem[mem[Inc].pm[0]].Size.Height, mem[Inc].Size.Width - 3, mem[mem[Inc].pm[0]].Size.Height, Inc); 
							}
							else if (mem[Inc].Text == s.Assignment)
							{
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width + 1, mem[Inc].Center - 1, mem[mem[Inc].pm[0]].Size.Width + 7, mem[Inc].Center - 1, Inc); 
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width + 1, mem[Inc].Center + 1, mem[mem[Inc].pm[0]].Size.Width + 7, mem[Inc].Center + 1, Inc); 
							}
							else if (mem[Inc].Text == s.ApproxEqual)
							{
								CustomDrawEllipse(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width + 1, mem[Inc].Center - 2, 0, 1, Inc); 
								CustomDrawEllipse(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width + 1, mem[Inc].Center + 1, 0, 1, Inc); 
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width + 3, mem[Inc].Center - 1, mem[mem[Inc].pm[0]].Size.Width + 9, mem[Inc].Center - 1, Inc); 
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width + 3, mem[Inc].Center + 1, mem[mem[Inc].pm[0]].Size.Width + 9, mem[Inc].Center + 1, Inc); 
							}
							else if (mem[Inc].Text == s.BoolEqual)
							{
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width + 1, mem[Inc].Center - 2, mem[mem[Inc].pm[0]].Size.Width + 7, mem[Inc].Center - 2, Inc);
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width + 1, mem[Inc].Center - 1, mem[mem[Inc].pm[0]].Size.Width + 7, mem[Inc].Center - 1, Inc);
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width + 1, mem[Inc].Center + 1, mem[mem[Inc].pm[0]].Size.Width + 7, mem[Inc].Center + 1, Inc);
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width + 1, mem[Inc].Center + 2, mem[mem[Inc].pm[0]].Size.Width + 7, mem[Inc].Center + 2, Inc);
							}
							else if (mem[Inc].Text == s.GreatEqual)
							{
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width+1, mem[Inc].Center - 1, mem[mem[Inc].pm[0]].Size.Width+7, mem[Inc].Center - 1, Inc); 
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width+1, mem[Inc].Center + 1, mem[mem[Inc].pm[0]].Size.Width+7, mem[Inc].Center + 1, Inc); 
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width+2, mem[Inc].Center + 3, mem[mem[Inc].pm[0]].Size.Width+6, mem[Inc].Center - 3, Inc); 
							}
							else if (mem[Inc].Text == s.Great)
							{
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width+1, mem[Inc].Center, mem[mem[Inc].pm[0]].Size.Width+7, mem[Inc].Center - 3, Inc); 
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width+1, mem[Inc].Center, mem[mem[Inc].pm[0]].Size.Width+7, mem[Inc].Center + 3, Inc); 
							}
							else if (mem[Inc].Text == s.LessEqual)
							{
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width+1, mem[Inc].Center - 3, mem[mem[Inc].pm[0]].Size.Width+7, mem[Inc].Center, Inc); 
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width+1, mem[Inc].Center + 3, mem[mem[Inc].pm[0]].Size.Width+7, mem[Inc].Center, Inc); 
							}
							else if (mem[Inc].Text == s.Less)
							{
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width+1, mem[Inc].Center - 1, mem[mem[Inc].pm[0]].Size.Width+7, mem[Inc].Center - 4, Inc); 
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width+1, mem[Inc].Center - 1, mem[mem[Inc].pm[0]].Size.Width+7, mem[Inc].Center + 2, Inc); 
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width+1, mem[Inc].Center + 4, mem[mem[Inc].pm[0]].Size.Width+7, mem[Inc].Center + 4, Inc); 
							}
							else if (mem[Inc].Text == s.NotEqual)
							{
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width+1, mem[Inc].Center - 4, mem[mem[Inc].pm[0]].Size.Width+7, mem[Inc].Center - 1, Inc); 
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width+1, mem[Inc].Center + 2, mem[mem[Inc].pm[0]].Size.Width+7, mem[Inc].Center - 1, Inc); 
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width+1, mem[Inc].Center + 4, mem[mem[Inc].pm[0]].Size.Width+7, mem[Inc].Center + 4, Inc); 
							}
							else if (mem[Inc].Text == s.Defined)
							{
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width+1, mem[Inc].Center + 4, mem[mem[Inc].pm[0]].Size.Width+4, mem[Inc].Center - 4, Inc); 
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width+4, mem[Inc].Center - 4, mem[mem[Inc].pm[0]].Size.Width+7, mem[Inc].Center + 4, Inc); 
							}
							else if (mem[Inc].Text == s.UnDefined)
							{
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width+1, mem[Inc].Center - 4, mem[mem[Inc].pm[0]].Size.Width+4, mem[Inc].Center + 4, Inc); 
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width+4, mem[Inc].Center + 4, mem[mem[Inc].pm[0]].Size.Width+7, mem[Inc].Center - 4, Inc); 
							}
							else if (mem[Inc].Text == s.Range)
							{
								// An 8×8 circle with a small plus inside, placed after the left
								// operand.
								CustomDrawEllipse(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width, mem[Inc].Center - 4, 8, 8, Inc);
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width+2, mem[Inc].Center, mem[mem[Inc].pm[0]].Size.Width+6, mem[Inc].Center, Inc); 
								CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[0]].Size.Width+4, mem[Inc].Center - 2, mem[mem[Inc].pm[0]].Size.Width+4, mem[Inc].Center + 2, Inc); 
							}
						}
						else if (mem[Inc].pm.Length == 1)
						{
							// Unary operators precede their operand, so their glyphs use fixed x
							// 1–7 from the term's left edge instead of an operand width.
							if (mem[Inc].Text == s.Plus)
							{
								CustomLineDrawing(e, curLineClr, 1, mem[Inc].Center, 7, mem[Inc].Center, Inc); 
								CustomLineDrawing(e, curLineClr, 4, mem[Inc].Center - 3, 4, mem[Inc].Center + 3, Inc); 
							}
							else if (mem[Inc].Text == s.Minus)
							{
								CustomLineDrawing(e, curLineClr, 1, mem[Inc].Center, 7, mem[Inc].Center, Inc);
							}
							else if (mem[Inc].Text == s.LowerTriangle)
							{
                                CustomLineDrawing(e, curLineClr, 1, mem[Inc].Center - 1, 7, mem[Inc].Center - 1, Inc);
								CustomLineDrawing(e, curLineClr, 4, mem[Inc].Center - 4, 4, mem[Inc].Center + 2, Inc);
								CustomLineDrawing(e, curLineClr, 1, mem[Inc].Center + 4, 7, mem[Inc].Center + 4, Inc);
							}
							else if (mem[Inc].Text == s.UpperTriangle)
							{
								CustomLineDrawing(e, curLineClr, 1, mem[Inc].Center - 4, 7, mem[Inc].Center - 4, Inc);
								CustomLineDrawing(e, curLineClr, 4, mem[Inc].Center - 2, 4, mem[Inc].Center + 4, Inc);
								CustomLineDrawing(e, curLineClr, 1, mem[Inc].Center + 1, 7, mem[Inc].Center + 1, Inc);
							}
							else if (mem[Inc].Text == s.Factorial)
							{
								// Factorial is the exception: it follows its operand, 2 px inside
								// the operand's right edge. It is drawn as text centred on the
								// term's `Center`.
								CustomStringDrawing(e, mem[Inc].Text, curFontClr, mem[mem[Inc].pm[0]].Size.Width - 2, mem[Inc].Center - (int)e.Graphics.MeasureString(mem[Inc].Text, this.Font).Height / 2, Inc); 
							}
							else if (mem[Inc].Text == s.Element)
							{
								CustomLineDrawing(e, curLineClr, 1, mem[Inc].Center - 2, 7, mem[Inc].Center - 2, Inc); 
								CustomLineDrawing(e, curLineClr, 7, mem[Inc].Center + 1, 7, mem[Inc].Center - 2, Inc); 
							}
						}
					}
					else if (mem[Inc].Type == TermType.CommonFunction)
					{
						// The radical is five segments: a short tick, a stroke down to the bottom,
						// a rise to the top at the start of the argument, a bar over the argument,
						// and a small hook down. The argument width is read from `mem[Inc - 1]`,
						// the term just before the function.
						if (mem[Inc].Text == Functions.Sqrt && mem[Inc].pm.Length == 1)
						{
							CustomLineDrawing(e, curLineClr, 1, mem[Inc].Size.Height / 2 + 4, 5, mem[Inc].Size.Height / 2 + 2, Inc); 
							CustomLineDrawing(e, curLineClr, 5, mem[Inc].Size.Height / 2 + 2, 6, mem[Inc].Size.Height - 3, Inc); 
							CustomLineDrawing(e, curLineClr, 6, mem[Inc].Size.Height - 3, mem[Inc].Size.Width - mem[Inc - 1].Size.Width - 4, 1, Inc); 
							CustomLineDrawing(e, curLineClr, mem[Inc].Size.Width - mem[Inc - 1].Size.Width - 4, 1, mem[Inc].Size.Width - 3, 1, Inc); 
							CustomLineDrawing(e, curLineClr, mem[Inc].Size.Width - 3, 1, mem[Inc].Size.Width - 3, 4, Inc); 
						}
						else if (mem[Inc].Text == Functions.Nthroot && mem[Inc].pm.Length == 2)
						{
							// For the nth root, `pm[1]` is the small index drawn first and `pm[0]`
							// the radicand. The tick starts at the index's right edge, and the top
							// bar sits one pixel above the radicand's height from the bottom.
							CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[1]].Size.Width - 5, mem[Inc].Size.Height - mem[mem[Inc].pm[0]].Size.Height / 2 + 3, mem[mem[Inc].pm[1]].Size.Width - 1, mem[Inc].Size.Height - mem[mem[Inc].pm[0]].Size.Height / 2 + 1, Inc); 
							CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[1]].Size.Width - 1, mem[Inc].Size.Height - mem[mem[Inc].pm[0]].Size.Height / 2 + 1, mem[mem[Inc].pm[1]].Size.Width, mem[Inc].Size.Height - 3, Inc); 
							CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[1]].Size.Width, mem[Inc].Size.Height - 3, mem[mem[Inc].pm[1]].Size.Width + 4, mem[Inc].Size.Height - mem[mem[Inc].pm[0]].Size.Height - 1, Inc); 
							CustomLineDrawing(e, curLineClr, mem[mem[Inc].pm[1]].Size.Width + 4, mem[Inc].Size.Height - mem[mem[Inc].pm[0]].Size.Height - 1, mem[Inc].Size.Width - 3, mem[Inc].Size.Height - mem[mem[Inc].pm[0]].Size.Height - 1, Inc); 
							CustomLineDrawing(e, curLineClr, mem[Inc].Size.Width - 3, mem[Inc].Size.Height - mem[mem[Inc].pm[0]].Size.Height - 1, mem[Inc].Size.Width - 3, mem[Inc].Size.Height - mem[mem[Inc].pm[0]].Size.Height + 2, Inc); 
						}
						else if ((mem[Inc].Text == Functions.Line || mem[Inc].Text == Functions.Sys || mem[Inc].Text == Functions.Mat)
							&& mem[Inc].pm.Length >= 3 && MathMethods.IsNumber(mem[Inc - 2].Text) && MathMethods.IsNumber(mem[Inc - 1].Text) && Convert.ToInt16(mem[Inc - 2].Text) * Convert.ToInt16(mem[Inc - 1].Text) + 2 == mem[Inc].pm.Length)
						{
							if (mem[Inc].Text == Functions.Mat)
							{
								// A matrix gets brackets over its whole box, drawn by the shared
								// bracket code further down.
								bracketPnt2 = new Point(mem[Inc].Size.Width, mem[Inc].Size.Height); 
								bracket = true;
							}
							else if (mem[Inc].Text == Functions.Sys)
							{
								// Eight segments form a left curly brace: bent out at the top,
								// pinched in to x 2 at mid-height, and bent back at the bottom.
								CustomLineDrawing(e, curLineClr, 6, 1, 5, 2, Inc); 
								CustomLineDrawing(e, curLineClr, 5, 2, 4, 5, Inc); 
								CustomLineDrawing(e, curLineClr, 4, 5, 5, mem[Inc].Size.Height / 2 - 2, Inc); 
								CustomLineDrawing(e, curLineClr, 5, mem[Inc].Size.Height / 2 - 2, 2, mem[Inc].Size.Height / 2, Inc); 
								CustomLineDrawing(e, curLineClr, 2, mem[Inc].Size.Height / 2, 5, mem[Inc].Size.Height / 2 + 2, Inc); 
								CustomLineDrawing(e, curLineClr, 5, mem[Inc].Size.Height / 2 + 2, 4, mem[Inc].Size.Height - 6, Inc); 
								CustomLineDrawing(e, curLineClr, 4, mem[Inc].Size.Height - 6, 5, mem[Inc].Size.Height - 3, Inc); 
								CustomLineDrawing(e, curLineClr, 5, mem[Inc].Size.Height - 3, 6, mem[Inc].Size.Height - 2, Inc); 
							}
							else if (mem[Inc].Text == Functions.Line)
							{
								// A double vertical line at x 2 and 3 spans the full height.
								CustomLineDrawing(e, curLineClr, 2, 2, 2, mem[Inc].Size.Height - 2, Inc); 
								CustomLineDrawing(e, curLineClr, 3, 2, 3, mem[Inc].Size.Height - 2, Inc); 
							}
						}
						else if (mem[Inc].Text == Functions.Log && mem[Inc].pm.Length == 2)
						{
							CustomStringDrawing(e, mem[Inc].Text, curFontClr, 0, mem[Inc].Center - (int)e.Graphics.MeasureString(mem[Inc].Text, this.Font).Height / 2, Inc); 
							// The log bracket starts after the measured name plus the base
							// argument `pm[1]`, so the base stays outside. Its height is the value
							// argument `pm[0]` plus 2.
							bracketPnt1 = new Point((int)e.Graphics.MeasureString(mem[Inc].Text, this.Font).Width + mem[mem[Inc].pm[1]].Size.Width, 0);
							bracketPnt2 = new Point(mem[Inc].Size.Width, mem[mem[Inc].pm[0]].Size.Height + 2);
							bracket = true;
						}
						else if (mem[Inc].Text == Functions.Lim && mem[Inc].pm.Length == 3)
						{
							// The name is centred over the span from the term's left edge to the
							// right edge of `pm[2]`, then moved 2 px left.
							CustomStringDrawing(e, mem[Inc].Text, curFontClr, (mem[mem[Inc].pm[2]].Location.X - mem[Inc].Location.X + mem[mem[Inc].pm[2]].Size.Width) / 2 - (int)e.Graphics.MeasureString(mem[Inc].Text, Font).Width / 2 - 2, mem[Inc].Center - (int)e.Graphics.MeasureString(mem[Inc].Text, Font).Height / 2, Inc); 
                            // `bx`, `by` turn the right-middle point of `pm[1]` into term-relative
                            // coordinates. The arrow after it is an 8 px shaft with two 3 px head
                            // strokes.
                            int by = mem[mem[Inc].pm[1]].Location.Y + mem[mem[Inc].pm[1]].Center - mem[Inc].Location.Y,
                                bx = mem[mem[Inc].pm[1]].Location.X + mem[mem[Inc].pm[1]].Size.Width - mem[Inc].Location.X;
                            CustomLineDrawing(e, curLineClr, bx + 1, by    , bx + 9, by, Inc); 
                            CustomLineDrawing(e, curLineClr, bx + 6, by + 3, bx + 9, by, Inc); 
                            CustomLineDrawing(e, curLineClr, bx + 6, by - 3, bx + 9, by, Inc); 
						}
						else if (mem[Inc].Text == Functions.Transpose && mem[Inc].pm.Length == 1)
						{
							// The transpose mark is drawn as text at the top, just past the
							// operand's right edge.
							CustomStringDrawing(e, s.Transpose, curFontClr, mem[mem[Inc].pm[0]].Size.Width, 0, Inc);
						}
						else if ((mem[Inc].Text == Functions.Alg || mem[Inc].Text == Functions.Minor || mem[Inc].Text == Functions.Vminor) 
                            && mem[Inc].pm.Length == 3)
						{
							// Vminor is labelled with `s.Det` and the other two with `s.Alg`. The
							// vertical offset is still measured from the function's own text, not
							// from the label.
							CustomStringDrawing(e, mem[Inc].Text == Functions.Vminor ? s.Det : s.Alg, curFontClr, 0, mem[Inc].Center - (int)e.Graphics.MeasureString(mem[Inc].Text, this.Font).Height / 2, Inc); 
							// The bracket start always uses the width of `s.Alg`, even for the Det
							// label, plus the widths of `pm[2]` and `pm[1]` and 1 px. Its height
							// is `pm[0]` plus 2.
							bracketPnt1 = new Point((int)e.Graphics.MeasureString(s.Alg, this.Font).Width + mem[mem[Inc].pm[2]].Size.Width + mem[mem[Inc].pm[1]].Size.Width + 1, 0);
							bracketPnt2 = new Point(mem[Inc].Size.Width, mem[mem[Inc].pm[0]].Size.Height + 2);
							bracket = true;
						}
						else if (mem[Inc].Text != Functions.El || (mem[Inc].pm.Length != 3 && mem[Inc].pm.Length != 2))
						{
							if ((mem[Inc].Text == Functions.Abs || mem[Inc].Text == Functions.Det) 
                                && mem[Inc].pm.Length == 1)
							{
								// A one-argument Abs or Det is drawn as two vertical bars, 2 px
								// inside each edge, with no name.
								CustomLineDrawing(e, curLineClr, 2, 1, 2, mem[Inc].Size.Height - 2, Inc); 
								CustomLineDrawing(e, curLineClr, mem[Inc].Size.Width - 3, 1, mem[Inc].Size.Width - 3, mem[Inc].Size.Height - 2, Inc); 
							}
							else
							{
								int decSymbolPos = IsString(mem[Inc].Text) ? -1 : mem[Inc].Text.IndexOf(GlobalParams.DecimalSymbol);
								string[] strings = decSymbolPos != -1 ? new string[2] { mem[Inc].Text.Substring(0, decSymbolPos), mem[Inc].Text.Substring(decSymbolPos + 1) } : new string[1] { mem[Inc].Text };

								SizeF size = e.Graphics.MeasureString(strings[0], Font);
								int height = (int)size.Height;
								// `num` is the y that centres the measured name on the term's
								// `Center`. All name-part drawing below is offset by it.
								int num = mem[Inc].Center - height / 2;

								if (mem[Inc].IsUnit)
								{
									if (strings[0] == s.EmptyUnit)
									{
										// Empty-unit, bold and placeholder handling mirrors the
										// variable branch, but sized from `FunctionTextBounds` and
										// shifted down by `num`.
										CustomFillEllipse(e, curFontClr, 2, num + 4, mem[Inc].FunctionTextBounds.Width - 7, mem[Inc].FunctionTextBounds.Width - 5, Inc); 
									}
									else
									{
										Font = new Font(Font.Name, Font.Size, FontStyle.Italic);
										CustomStringDrawing(e, strings[0], curFontClr, 0, num - 1, Inc);
									}
								}
								else if (mem[Inc].IsAbsolute)
								{
									if (strings[0] == s.EmptyUnit)
									{
										CustomFillRectangle(e, curFontClr, 1 + mem[Inc].FunctionTextBounds.Width / 3, num + mem[Inc].FunctionTextBounds.Height * 2 / 9 + 2, mem[Inc].FunctionTextBounds.Width / 3, mem[Inc].FunctionTextBounds.Height / 2 - 1, Inc); 
									}
									else
									{
										Font = new Font(Font.Name, Font.Size, FontStyle.Bold);
										CustomStringDrawing(e, strings[0], curFontClr, 0, num, Inc);
									}
								}
								else
								{
									if (strings[0] == s.EmptyUnit)
	                                {
										CustomFillRectangle(e, curFontClr, 1 + mem[Inc].FunctionTextBounds.Width / 3, num + mem[Inc].FunctionTextBounds.Height * 2 / 9 + 2, mem[Inc].FunctionTextBounds.Width / 3, mem[Inc].FunctionTextBounds.Height / 2 - 1, Inc);
	                                }
									else
									{
	                                    CustomStringDrawing(e, strings[0], curFontClr, 0, num, Inc);
									}
								}

								if (strings.Length == 2)
								{
									CustomStringDrawing(e, strings[1], curFontClr, (int)e.Graphics.MeasureString(strings[0], Font).Width - 3, mem[Inc].Center - height / 2 + 8 - (mem[Inc].IsUnit ? 1 : 0), Inc);
								}

								if (mem[Inc].IsUnit || mem[Inc].IsAbsolute)
								{
									// As in the variable branch, the font is set back to Regular
									// after a unit or absolute name.
									Font = new Font(Font.Name, Font.Size, FontStyle.Regular);
								}

								// `y` becomes the bracket's bottom: the larger of the name's
								// bottom and each argument's descent below its centre, added to
								// this term's `Center`. With Center 10 and name height 16, y
								// starts at 18. An argument of height 30 and centre 12 raises it
								// to 30 − 12 + 10 = 28.
								int y = mem[Inc].Center + height / 2;
								for (int j = 0; j < mem[Inc].pm.Length; j++)
								{
									if (y < mem[mem[Inc].pm[j]].Size.Height - mem[mem[Inc].pm[j]].Center + mem[Inc].Center)
									{
										y = mem[mem[Inc].pm[j]].Size.Height - mem[mem[Inc].pm[j]].Center + mem[Inc].Center;
									}
								}

								// One separator goes before each argument except the first. Each
								// sits right before the argument's left edge, converted to
								// term-relative x, and is centred vertically with a 1 px drop.
								for (int i = 1; i < mem[Inc].pm.Length; i++)
								{
									CustomStringDrawing(e, GlobalParams.ArgumentsSeparator.ToString(), curFontClr, mem[mem[Inc].pm[i]].Location.X - (int)e.Graphics.MeasureString(GlobalParams.ArgumentsSeparator.ToString(), Font).Width - mem[Inc].Location.X, mem[Inc].Center - (int)e.Graphics.MeasureString(GlobalParams.ArgumentsSeparator.ToString(), Font).Height / 2 + 1, Inc);
								}

								// координаты и размер разметки скобок
								bracketPnt1 = new Point((int)e.Graphics.MeasureString(strings[0] + (strings.Length == 2 ? strings[1] : string.Empty), Font).Width + (mem[Inc].IsUnit ? 2 : 0), 0);
								// The bracket runs from just after the name (2 px more for units)
								// to the full term width.
								bracketPnt2 = new Point(mem[Inc].Size.Width, y);
								bracket = true;
							}
						}
					}
					else if (mem[Inc].Type == TermType.Definition)
					{
						// A Braces definition is bracketed over its whole box.
						if (mem[Inc].Text == s.Braces)
						{
							bracketPnt2 = new Point(mem[Inc].Size.Width, mem[Inc].Size.Height); 
							bracket = true;
						}
					}
				}
				if (bracket)
				{
					// When the cursor is on this term the bracket pair is drawn twice, the second
					// copy 1 px to the right, making it look bolder. The loop runs at most twice.
					bool hasFocus = position[0] == Inc && Focused; // проверяем курсор

					while (true)
					{
						// Each bracket is five segments: a short curve at the top, a vertical run
						// from 5 px below `bracketPnt1.Y` to 6 px above `bracketPnt2.Y`, and a
						// curve at the bottom. The right bracket mirrors this inside
						// `bracketPnt2.X`.
						CustomLineDrawing(e, curLineClr, bracketPnt1.X + 4, bracketPnt1.Y + 1, bracketPnt1.X + 3, bracketPnt1.Y + 2, Inc);// рисуем левую скобку
						CustomLineDrawing(e, curLineClr, bracketPnt1.X + 3, bracketPnt1.Y + 2, bracketPnt1.X + 2, bracketPnt1.Y + 5, Inc);
						CustomLineDrawing(e, curLineClr, bracketPnt1.X + 2, bracketPnt1.Y + 5, bracketPnt1.X + 2, bracketPnt2.Y - 6, Inc);
						CustomLineDrawing(e, curLineClr, bracketPnt1.X + 2, bracketPnt2.Y - 6, bracketPnt1.X + 3, bracketPnt2.Y - 3, Inc);
						CustomLineDrawing(e, curLineClr, bracketPnt1.X + 3, bracketPnt2.Y - 3, bracketPnt1.X + 4, bracketPnt2.Y - 2, Inc);

						CustomLineDrawing(e, curLineClr, bracketPnt2.X - 5, bracketPnt1.Y + 1, bracketPnt2.X - 4, bracketPnt1.Y + 2, Inc);// рисуем правую скобку
						CustomLineDrawing(e, curLineClr, bracketPnt2.X - 4, bracketPnt1.Y + 2, bracketPnt2.X - 3, bracketPnt1.Y + 5, Inc);
						CustomLineDrawing(e, curLineClr, bracketPnt2.X - 3, bracketPnt1.Y + 5, bracketPnt2.X - 3, bracketPnt2.Y - 6, Inc);
						CustomLineDrawing(e, curLineClr, bracketPnt2.X - 3, bracketPnt2.Y - 6, bracketPnt2.X - 4, bracketPnt2.Y - 3, Inc);
						CustomLineDrawing(e, curLineClr, bracketPnt2.X - 4, bracketPnt2.Y - 3, bracketPnt2.X - 5, bracketPnt2.Y - 2, Inc);

						if (!hasFocus) break;
						
						hasFocus = false;
						bracketPnt1 = new Point(bracketPnt1.X + 1, bracketPnt1.Y);
						bracketPnt2 = new Point(bracketPnt2.X + 1, bracketPnt2.Y);
					}

					// Bracket state is cleared after use, so a later term cannot draw this bracket
					// again.
					bracket = false;
				}

				// Рисуем посекции выделения
				if ((position[0] == Inc || (rename && termsToRename.Contains(Inc))))
				{
					// The pen for all marks is taken from whichever cursor or rename term is
					// visited last in this loop.
					LineClr = curLineClr;
					// The default underline runs along the bottom pixel row of the term. These
					// points are absolute, because the marks are drawn later with the overload
					// that takes no term index.
					Point tmpPnt1 = new Point(mem[Inc].Location.X, mem[Inc].Location.Y + mem[Inc].Size.Height - 1);
					Point tmpPnt2 = new Point(mem[Inc].Location.X + mem[Inc].Size.Width - 1, mem[Inc].Location.Y + mem[Inc].Size.Height - 1);

					Point tmpPnt3;
					Point tmpPnt4;

					if (mem[Inc].IsCommonFunction)
					{
						// For a function, the caret is at the right edge when `position[1]` equals
						// the text length. Otherwise its x comes from measuring part of the text.
						if (position[1] == mem[Inc].Text.Length)
						{
							tmpPnt3 = new Point(mem[Inc].Location.X + mem[Inc].Size.Width - 1, mem[Inc].Location.Y + 1);
							tmpPnt4 = new Point(mem[Inc].Location.X + mem[Inc].Size.Width - 1, mem[Inc].Location.Y + mem[Inc].Size.Height - 1);
						}
						else
						{
							int pos = IsString(mem[Inc].Text) ? -1 : mem[Inc].Text.IndexOf(GlobalParams.DecimalSymbol);
							// For a decimal number the caret and underline are moved down: 4 px at
							// the caret's top, 2 px at its bottom and the underline. A caret index
							// past the decimal symbol is decreased by one.
							int addIndex = pos != -1 ? 2 : 0; // при десятичных числах индекс внутри терма увеличиваем на 2
							if (pos != -1 && position[1] >= pos) pos = position[1] - 1; else pos = position[1];
							// A caret index of −1 gives a width of 1, putting the caret at the
							// left edge. `Remove` is then not evaluated.
							int width = position[1] == -1 ? 1 : (int)e.Graphics.MeasureString(mem[Inc].Text.Remove(pos, mem[Inc].Text.Length - pos - 1), Font).Width;
							tmpPnt3 = new Point(mem[Inc].Location.X + width - 1, mem[Inc].Location.Y + mem[Inc].Center - mem[Inc].FunctionTextBounds.Height / 2 + (addIndex*2)); // Этим смещением ставим курсор как надо (по вертикали)
							tmpPnt4 = new Point(tmpPnt3.X, mem[Inc].Location.Y + mem[Inc].Center + mem[Inc].FunctionTextBounds.Height / 2 + addIndex);

							// For functions the underline is moved to the bottom of the name area
							// (`FunctionTextBounds`) instead of the whole term.
							tmpPnt1 = new Point(mem[Inc].Location.X, mem[Inc].Location.Y + mem[Inc].Center + mem[Inc].FunctionTextBounds.Height / 2 + addIndex);
							tmpPnt2 = new Point(mem[Inc].Location.X + mem[Inc].FunctionTextBounds.Width - 1, mem[Inc].Location.Y + mem[Inc].Center + mem[Inc].FunctionTextBounds.Height / 2 + addIndex);
						}
					}
					else if (position[1] > -1)
					{
						if (mem[Inc].Type == TermType.Variable)
						{
							// For a variable, an index equal to the last character puts the caret
							// at the right edge. Otherwise it is placed from a measured width,
							// with the same decimal-symbol adjustment as for functions.
							if (position[1] == mem[Inc].Text.Length - 1)
							{
								tmpPnt3 = new Point(mem[Inc].Location.X + mem[Inc].Size.Width - 1, mem[Inc].Location.Y + 1);
								tmpPnt4 = new Point(mem[Inc].Location.X + mem[Inc].Size.Width - 1, mem[Inc].Location.Y + mem[Inc].Size.Height - 2);
							}
							else
							{
								int pos = IsString(mem[Inc].Text) ? -1 : mem[Inc].Text.IndexOf(GlobalParams.DecimalSymbol);
								if (pos != -1 && position[1] >= pos) pos = position[1] - 1; else pos = position[1];
								SizeF size = e.Graphics.MeasureString(mem[Inc].Text.Remove(pos, mem[Inc].Text.Length - pos - 1), Font);
								tmpPnt3 = new Point(mem[Inc].Location.X + (int)size.Width - 1, mem[Inc].Location.Y + 1);
								tmpPnt4 = new Point(mem[Inc].Location.X + (int)size.Width - 1, mem[Inc].Location.Y + mem[Inc].Size.Height - 2);
							}
						}
						else
						{
							// Other term types with a caret index place the caret at the right
							// edge.
							tmpPnt3 = new Point(mem[Inc].Location.X + mem[Inc].Size.Width - 1, mem[Inc].Location.Y + 1);
							tmpPnt4 = new Point(mem[Inc].Location.X + mem[Inc].Size.Width - 1, mem[Inc].Location.Y + mem[Inc].Size.Height - 1);
						}
					}
					else
					{
						// With no caret index the caret is a vertical line at the term's left
						// edge.
						tmpPnt3 = new Point(mem[Inc].Location.X, mem[Inc].Location.Y + 1);
						tmpPnt4 = new Point(mem[Inc].Location.X, mem[Inc].Location.Y + mem[Inc].Size.Height - 1);
					}
					// Each entry holds the underline points followed by the caret points; the loop
					// after the term loop reads them in that order.
					marks.Add(new Point[4] { tmpPnt1, tmpPnt2, tmpPnt3, tmpPnt4 });
					// обвод квадратиком вычислимых к настоящему моменту функций
					if (GlobalParams.Platform != PlatformType.WinCE 
                            && !GlobalParams.IsWebApplication 
                            && this.Focused 
                            && mem[Inc].Type == TermType.CommonFunction)
					{
						if (mem[Inc].Text == Functions.Mat || mem[Inc].Text == Functions.Sys || mem[Inc].Text == Functions.Line)
						{
                            if (IsEvaluableFunction(Inc) != FunctionEvaluationMarker.NotReady)
							{ 	// квадратик обводки правый нижний в углу
                                e.Graphics.FillRectangle(brush[curFontClr], e.ClipRectangle.X + mem[Inc].Location.X + mem[Inc].Size.Width - 5, e.ClipRectangle.Y + mem[Inc].Location.Y + mem[Inc].Size.Height - 5, 6, 6); 
							}
						} 
					} 
				}
			}

			// Marks are drawn only for a focused region, in reverse order of collection, with the
			// single `LineClr` pen.
			if (Focused)
            {
				for (int i = marks.Count - 1; i >= 0; i--)
				{
					// A segment is skipped only when both its end points are `Point.Empty`, i.e.
					// (0, 0).
					if (!marks[i][1].IsEmpty || !marks[i][0].IsEmpty)
                    {
                        CustomLineDrawing(e, pen[LineClr], marks[i][0].X, marks[i][0].Y, marks[i][1].X, marks[i][1].Y);
                    }
                    if (!marks[i][3].IsEmpty || !marks[i][2].IsEmpty)
                    {
                        CustomLineDrawing(e, pen[LineClr], marks[i][2].X, marks[i][2].Y, marks[i][3].X, marks[i][3].Y);
                    }
				}
            }
		}
	}
}

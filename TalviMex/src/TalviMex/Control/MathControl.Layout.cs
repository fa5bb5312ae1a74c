/*
 * Lays out a math expression whose terms are stored operands-first, so that each operator or
 * function term comes after the terms it applies to. PrePainter walks terms in order and measures
 * every term's box in pixels from the boxes of its operands, which sit at the top of the finish
 * array. Constants are measured with the control's font and appended to finish. Compound terms
 * compute a width, a height, each operand's offset and a center line, and hand them to DrawWizard
 * with the term's index. Per-term results go to mem, and the last entry, the root of the
 * expression, sets the control's Size before the base PrePainter runs.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using TalviMex.Manager;

namespace TalviMex.Control
{
	/// <summary>
	/// Базовый класс контролов, позволяющих вводить и редактировать математические выражения
	/// </summary>
	public partial class MathControl: CommonControl
	{	   /// <summary>
		/// Метод подготавливает необходимые данные для совершения обновления области контрола.
		/// </summary>
		public override void PrePainter()
		{
            //Начинаем рисовать в новом графическом объекте
			Graphics g = Graphics.FromImage(new Bitmap(1, 1));

            //mem - выделение памяти под структуру с данными для рисования
			mem = new DrawMemory[terms.Length];
            //finish - выделение памяти под массив с информацией о термах, имеется в виду в масштабе пикселей
			finish = new DrawInfo[terms.Length];
            // количество отрисованных элементов
			finishNum = 0;

			// Inc is a member of the control, not a local, and each branch below reads the current
			// term through it.
			for (Inc = 0; Inc < terms.Length; Inc++)
			{
                // добавлем поддержку плагинов
				if (GlobalParams.Plugins.Count != 0)
				{
					// The first enabled plugin that implements IPluginControlDrawing and returns
					// true from PrepareDrawing(this) takes the term, and the built-in layout is
					// skipped for it.
					bool hasHandle = false;
                    // перебираем загруженные плагины
					foreach (PluginInfo plugin in GlobalParams.Plugins)
					{
                        // если плагин включен, отображается в любом контроле MathControl и умеет отрисовывать знак, соответствующий данному терму
						if (plugin.Enabled && plugin.Plugin is IPluginControlDrawing && ((IPluginControlDrawing)plugin.Plugin).PrepareDrawing(this))
						{
							// Each plugin's Info is added to dependences at most once, however
							// many terms it handles.
							hasHandle = true;
                            //ивлечь информацию о зависимостях из подключаемого модуля
							if (dependences.Contains(plugin.Info))
								break;
							dependences.Add(plugin.Info);
							break;
						}
					}
					if (hasHandle)
						continue;//Если модуль отвечает за этот терм, то для этого терма ну ничего делать не надо!
                }
                // A constant is a leaf: its box is just its measured text, and it is appended to
                // finish without consuming any operand.
                if (terms[Inc].Type == TermType.Constant)
                {
                    // For a unit name the first character is dropped before measuring, and the box
                    // gets 2 extra pixels of width.
                    bool isUnitName = IsUnitName(terms[Inc].Text);
                    string text = isUnitName ? terms[Inc].Text.Substring(1) : terms[Inc].Text;

                    // An empty text is measured as "#", so the box never has zero size and the
                    // operators that read it still get real dimensions.
                    if (text.Length == 0)
                        text = "#";

                    SizeF size = g.MeasureString(text, Font);
                    Size viewSize = new Size((int)size.Width + (isUnitName ? 2 : 0),
                        (int)size.Height);

                    // A number containing the decimal symbol gets 8 more pixels of height. Its
                    // width is reduced by the first character's width minus 4.
                    if (!IsIndexCanNotBeShown(terms[Inc].Text))
                        if (terms[Inc].Text.IndexOf(GlobalParams.DecimalSymbol) != -1)
                        {
                            viewSize.Height += 8;
                            viewSize.Width = viewSize.Width - ((int)g.MeasureString(text[0].ToString(), Font).Width - 4);
                        }

					// The center is half the text height, so an operator can line this constant up
					// with its neighbors by matching centers.
					mem[Inc] = new DrawMemory(terms[Inc].Text, terms[Inc].Type, new Point(0, 0),
						viewSize, null, (int)size.Height / 2);

					// finishNum is advanced past this entry, so the next operator finds it at
					// finishNum - 1.
					finish[finishNum++] = new DrawInfo(viewSize, (int)size.Height / 2, Inc);
				}
                else if (terms[Inc].Type == TermType.Operator)
                {
                    // Binary operators read the left operand at finishNum - 2 and the right one at
                    // finishNum - 1.
                    if (terms[Inc].ChildCount == 2)
                    {
                        if (terms[Inc].Text == "+" || terms[Inc].Text == "-" || terms[Inc].Text == "%" || terms[Inc].Text == "±" || terms[Inc].Text == "$" || terms[Inc].Text == "=" || terms[Inc].Text == "≡" || terms[Inc].Text == "≠" || terms[Inc].Text == "¤" || terms[Inc].Text == "&" || terms[Inc].Text == "|" || terms[Inc].Text == "<" || terms[Inc].Text == ">" || terms[Inc].Text == "≤" || terms[Inc].Text == "≥" || terms[Inc].Text == "†")
                        {
                            // Both operands share one center line. The height is the larger part
                            // above the center plus the larger part below it. For example, left
                            // 20x16 with center 8 and right 30x24 with center 12 give center 12,
                            // width 20+30+9 = 59, height 12+12 = 24, and offsets (0,4) and (29,0).
                            int center = System.Math.Max(finish[finishNum - 2].Center, finish[finishNum - 1].Center);
                            int width = finish[finishNum - 2].Size.Width + finish[finishNum - 1].Size.Width + 9;
                            int height = System.Math.Max(finish[finishNum - 2].Center, finish[finishNum - 1].Center) +
                                System.Math.Max(finish[finishNum - 2].Size.Height - finish[finishNum - 2].Center, finish[finishNum - 1].Size.Height - finish[finishNum - 1].Center);

                            Point[] points = new Point[2];
                            points[0] = new Point(0, center - finish[finishNum - 2].Center);
                            points[1] = new Point(finish[finishNum - 2].Size.Width + 9, center - finish[finishNum - 1].Center);
                            DrawWizard(width, height, points, Inc, center);
                        }
                        else if (terms[Inc].Text == "*" || terms[Inc].Text == "@")
                        {
                            // The term just before an operator is the root of its right operand,
                            // so mem[Inc - 1] describes the right side. A unit on the right, or
                            // the "@" sign, removes the 3-pixel gap.
                            bool isRightPartUnit = mem[Inc - 1].IsUnit;
                            int distance = isRightPartUnit || terms[Inc].Text == "@" ? 0 : 3;

                            int center = System.Math.Max(finish[finishNum - 2].Center, finish[finishNum - 1].Center);
                            int width = finish[finishNum - 2].Size.Width + finish[finishNum - 1].Size.Width + distance;
                            int height = System.Math.Max(finish[finishNum - 2].Center, finish[finishNum - 1].Center) +
                                System.Math.Max(finish[finishNum - 2].Size.Height - finish[finishNum - 2].Center, finish[finishNum - 1].Size.Height - finish[finishNum - 1].Center);

                            Point[] points = new Point[2];
                            points[0] = new Point(0, center - finish[finishNum - 2].Center);
                            points[1] = new Point(finish[finishNum - 2].Size.Width + distance, center - finish[finishNum - 1].Center);
                            DrawWizard(width, height, points, Inc, center);

                            mem[Inc].IsUnit = isRightPartUnit;
                        }
                        else if (terms[Inc].Text == "/")
                        {
                            // For a fraction the operands are stacked, and the extra pixel of
                            // height is the row between them. Each operand is centered in the
                            // wider width plus a 2-pixel margin: numerator 10 and denominator 30
                            // give x = 2+15-5 = 12 and x = 2+15-15 = 2.
                            int width = System.Math.Max(finish[finishNum - 2].Size.Width, finish[finishNum - 1].Size.Width) + 4;
                            int height = finish[finishNum - 2].Size.Height + finish[finishNum - 1].Size.Height + 1;

                            Point[] points = new Point[2];
                            points[0] = new Point(2 + System.Math.Max(finish[finishNum - 2].Size.Width, finish[finishNum - 1].Size.Width) / 2 - finish[finishNum - 2].Size.Width / 2, 0);//крч, выставляет дроби по центру, сделано грамотно!!
                            points[1] = new Point(2 + System.Math.Max(finish[finishNum - 2].Size.Width, finish[finishNum - 1].Size.Width) / 2 - finish[finishNum - 1].Size.Width / 2, finish[finishNum - 2].Size.Height + 1);
							// The center is the numerator's height, so the fraction lines up with
							// its neighbors at the row between numerator and denominator.
							DrawWizard(width, height, points, Inc, finish[finishNum - 2].Size.Height);

                            // The fraction counts as a unit only when the mem entries indexed by
                            // both pm values are units.
                            mem[Inc].IsUnit = mem[mem[Inc].pm[0]].IsUnit && mem[mem[Inc].pm[1]].IsUnit;
                        }
                        else if (terms[Inc].Text == "^")
                        {
                            // The exponent sits at the top right, and the base is lowered by the
                            // exponent height minus 7, so the two overlap by 7 pixels. A 20x16
                            // base with center 8 and a 10x16 exponent give 30x25, the base at y 9
                            // and a center of 17.
                            int width = finish[finishNum - 2].Size.Width + finish[finishNum - 1].Size.Width;
                            int height = finish[finishNum - 2].Size.Height + finish[finishNum - 1].Size.Height - 7;

                            Point[] points = new Point[2];
                            points[0] = new Point(0, finish[finishNum - 1].Size.Height - 7);
                            points[1] = new Point(finish[finishNum - 2].Size.Width, 0);
                            DrawWizard(width, height, points, Inc, finish[finishNum - 1].Size.Height - 7 + finish[finishNum - 2].Center);

                            // A power keeps the unit flag of the mem entry indexed by pm[0].
                            mem[Inc].IsUnit = mem[mem[Inc].pm[0]].IsUnit;
                        }
                        else if (terms[Inc].Text == ":" || terms[Inc].Text == "—" || terms[Inc].Text == "←")
                        {
                            // Same layout as the sign group above, with an 11-pixel gap between
                            // the operands instead of 9.
                            int center = System.Math.Max(finish[finishNum - 2].Center, finish[finishNum - 1].Center);
                            int width = finish[finishNum - 2].Size.Width + finish[finishNum - 1].Size.Width + 11;
                            int height = System.Math.Max(finish[finishNum - 2].Center, finish[finishNum - 1].Center) +
                                System.Math.Max(finish[finishNum - 2].Size.Height - finish[finishNum - 2].Center, finish[finishNum - 1].Size.Height - finish[finishNum - 1].Center);

                            Point[] points = new Point[2];
                            points[0] = new Point(0, center - finish[finishNum - 2].Center);
                            points[1] = new Point(finish[finishNum - 2].Size.Width + 11, center - finish[finishNum - 1].Center);
                            DrawWizard(width, height, points, Inc, center);
                        }
                    }
                    else if (terms[Inc].ChildCount == 1)
                    {
                        if (terms[Inc].Text == "!")
                        {
                            // Postfix "!": the operand stays at the left, and 7 pixels are added
                            // on its right; height and center are unchanged.
                            int width = finish[finishNum - 1].Size.Width + 7;
                            int height = finish[finishNum - 1].Size.Height;

                            Point[] points = new Point[1];
                            points[0] = new Point(0, 0);
                            DrawWizard(width, height, points, Inc, finish[finishNum - 1].Center);
                        }
                        else if (terms[Inc].Text == "+" || terms[Inc].Text == "-" || terms[Inc].Text == "%" || terms[Inc].Text == "±" || terms[Inc].Text == "~")
                        {
                            // Prefix signs reserve 9 pixels on the left and shift the operand
                            // right by that amount.
                            int width = finish[finishNum - 1].Size.Width + 9;
                            int height = finish[finishNum - 1].Size.Height;

                            Point[] points = new Point[1];
                            points[0] = new Point(9, 0);
                            DrawWizard(width, height, points, Inc, finish[finishNum - 1].Center);
                        }
                    }
                }
                else if (terms[Inc].Type == TermType.Function)
                {
                    if (terms[Inc].Text == Function.Sqrt && terms[Inc].ChildCount == 1)
                    {
						// The operand always lands at x = width - w - 3 = 11, with 9 pixels before
						// it and 5 in total after its start offset, and 2 pixels down. The box is
						// 2 pixels taller and its center moves 2 down to match.
						int y = 9;
						int width = y + finish[finishNum - 1].Size.Width + 5;

						Point[] points = new Point[1];//положение подкоренного выражения относительно корня
						points[0] = new Point(width - finish[finishNum - 1].Size.Width - 3, 2);
                        
						DrawWizard(width, finish[finishNum - 1].Size.Height + 2,
							points, Inc, finish[finishNum - 1].Center + 2);

                    }
                    else if (terms[Inc].Text == Function.Nthroot && terms[Inc].ChildCount == 2)
                    {
						// The root's first operand, at finishNum - 2, sits under the sign. The
						// second, at finishNum - 1, is raised at the left so its bottom reaches
						// about half the first operand's height. The height takes whichever of the
						// two stacks is taller.
						int height = System.Math.Max(finish[finishNum - 2].Size.Height + 2, finish[finishNum - 2].Size.Height + finish[finishNum - 1].Size.Height - finish[finishNum - 2].Size.Height/2 - 2);
                        int width = finish[finishNum - 2].Size.Width + finish[finishNum - 1].Size.Width + 8;

                        Point[] points = new Point[2];
						points[0] = new Point(finish[finishNum - 1].Size.Width + 5, height - finish[finishNum - 2].Size.Height);
						points[1] = new Point(0, height - finish[finishNum - 2].Size.Height/2 - finish[finishNum - 1].Size.Height + 2);
						DrawWizard(width, height, points, Inc,
							System.Math.Max(finish[finishNum - 2].Center + 2, finish[finishNum - 1].Size.Height - finish[finishNum - 2].Size.Height / 2 + finish[finishNum - 2].Center - 2));
						
                    }
                    else if (terms[Inc].Text == Function.Log && terms[Inc].ChildCount == 2)
                    {
                        // The function name is measured in pixels. The last-pushed operand goes
                        // right after the name, lowered to the first operand's center, and the
                        // first operand follows it after 4 more pixels.
                        int height = System.Math.Max(finish[finishNum - 1].Size.Height + finish[finishNum - 2].Center, finish[finishNum - 2].Size.Height + 2);
                        int lwidth = (int)g.MeasureString(terms[Inc].Text, Font).Width;
                        int width = finish[finishNum - 2].Size.Width + finish[finishNum - 1].Size.Width + lwidth + 8;

                        Point[] points = new Point[2];
                        points[0] = new Point(lwidth + 4 + finish[finishNum - 1].Size.Width, 1);
                        points[1] = new Point(lwidth, finish[finishNum - 2].Center);
                        DrawWizard(width, height, points, Inc, finish[finishNum - 2].Center + 1);
                    }
                    else if (terms[Inc].Text == Function.Lim && terms[Inc].ChildCount == 3)
                    {
                        // Three operands are laid out here. The first, at finishNum - 3, sits to
                        // the right of the width of the other two plus the 12-pixel gap. The other
                        // two sit on one shared center line below it.
                        int forbidden_ident = 12;

                        int textHeight = (int)g.MeasureString(terms[Inc].Text, Font).Height;
                        int textWidth = (int)g.MeasureString(terms[Inc].Text, Font).Width;
                        int width = finish[finishNum - 2].Size.Width + forbidden_ident + finish[finishNum - 1].Size.Width;//ширина
                        // The height is the larger of the first operand's center and half the text
                        // height, plus the larger of the first operand's lower part and the lower
                        // row's height.
                        int height = System.Math.Max(finish[finishNum - 3].Center, textHeight/2) + 
									System.Math.Max(finish[finishNum - 3].Size.Height - finish[finishNum - 3].Center,
													System.Math.Max(finish[finishNum - 2].Center,finish[finishNum - 1].Center) + 
													System.Math.Max(finish[finishNum - 2].Size.Height - finish[finishNum - 2].Center,finish[finishNum - 1].Size.Height - finish[finishNum - 1].Center) + textHeight/2 - 3);  //высота, если считать что, достаточно пространства под Lim!!!!
						
						// The total width adds the first operand's width to the width of the lower
						// row.
						int lim_p3_w = width + finish[finishNum - 3].Size.Width;
                        
						// The center line of the whole limit is the first operand's center.
						int lim_p3_h = finish[finishNum - 3].Center;// высота до "наклонной" черты
						
						int sub_lim_L_w = System.Math.Max(width, textWidth);// =ширина под lim
						
						int sub_lim_L_h = 0; //высота под lim
						
						int forbid_max_center = Convert.ToInt16(width/2 - width/2);
							
						// Both lower operands get the same center line, which is 3 pixels above
						// half the text height below the top center. Each is shifted down by that
						// line minus its own center.
						int lim_p3_3_h = lim_p3_h - 3 + textHeight/2 + System.Math.Max(finish[finishNum - 2].Center, finish[finishNum - 1].Center)
											- finish[finishNum - 2].Center; //расстояние до элемента (посредине) по вертикали
						
						int p2_p3_p1_w = forbid_max_center + finish[finishNum - 2].Size.Width + forbidden_ident;
						
						int p2_p3_p1_h = lim_p3_h - 3 + textHeight/2 + System.Math.Max(finish[finishNum - 2].Center, finish[finishNum - 1].Center)
											- finish[finishNum - 1].Center;
						
						Point[] points = new Point[3];
						points[0] = new Point(sub_lim_L_w, sub_lim_L_h);
						points[1] = new Point(forbid_max_center, lim_p3_3_h);
						points[2] = new Point(p2_p3_p1_w, p2_p3_p1_h);

						DrawWizard(lim_p3_w, height, points, Inc, lim_p3_h);
                    }
                    else if (terms[Inc].Text == Function.Transpose && terms[Inc].ChildCount == 1)
                    {
						// Transpose mirrors the "^" layout, with a measured "T" in place of the
						// exponent and the same 7-pixel overlap.
						SizeF t = g.MeasureString("T", Font);
						int width = (int)t.Width + finish[finishNum - 1].Size.Width;
						int height = (int)t.Height + finish[finishNum - 1].Size.Height - 7;

						Point[] points = new Point[1];
						points[0] = new Point(0, (int)t.Height - 7);

						DrawWizard(width, height, points, Inc, (int)t.Height - 7 + finish[finishNum - 1].Center);
                    }
                    else
                    {
                        // Alg, Minor and Vminor get their own layout only with three operands;
                        // with any other count they fall through to the general function layout
                        // below.
                        if (terms[Inc].Text == Function.Alg || terms[Inc].Text == Function.Minor || terms[Inc].Text == Function.Vminor)
                        {
							if (terms[Inc].ChildCount == 3)
                            {
                                // The width of "M" stands in for the name's width. The last two
                                // operands are placed one after the other, lowered to the first
                                // operand's center, and the first operand comes after them.
                                int height = System.Math.Max(System.Math.Max(finish[finishNum - 1].Size.Height + finish[finishNum - 3].Center, finish[finishNum - 2].Size.Height + finish[finishNum - 3].Center), finish[finishNum - 3].Size.Height + 2);
                                int lwidth = (int)g.MeasureString("M", Font).Width;
                                int width = finish[finishNum - 3].Size.Width + finish[finishNum - 2].Size.Width + finish[finishNum - 1].Size.Width + lwidth + 9;

                                Point[] points = new Point[3];
                                points[0] = new Point(lwidth + 5 + finish[finishNum - 1].Size.Width + finish[finishNum - 2].Size.Width, 1);
                                points[1] = new Point(lwidth, finish[finishNum - 3].Center);
								points[2] = new Point(lwidth + 1 + finish[finishNum - 2].Size.Width, finish[finishNum - 3].Center);
                                DrawWizard(width, height, points, Inc, finish[finishNum - 3].Center + 1);
                                // continue skips every later branch, so this term gets exactly one
                                // layout.
                                continue;
                            }
                        }

                        // The first operand is at the top left, and the others are lowered by its
                        // height minus 8, so they overlap it by 8 pixels, like a subscript.
                        if (terms[Inc].Text == Function.El && terms[Inc].ChildCount == 3)
                        {
                            int height = System.Math.Max(finish[finishNum - 1].Size.Height, finish[finishNum - 2].Size.Height) + finish[finishNum - 3].Size.Height - 8;
                            int width = finish[finishNum - 3].Size.Width + finish[finishNum - 2].Size.Width + finish[finishNum - 1].Size.Width + 4;

                            Point[] points = new Point[3];
                            points[0] = new Point(1, 1);
							points[1] = new Point(finish[finishNum - 3].Size.Width + 2, finish[finishNum - 3].Size.Height - 8);
							points[2] = new Point(finish[finishNum - 3].Size.Width + 3 + finish[finishNum - 2].Size.Width, finish[finishNum - 3].Size.Height - 8);
                            DrawWizard(width, height, points, Inc, finish[finishNum - 3].Center + 1);
                        }
                        else if (terms[Inc].Text == Function.El && terms[Inc].ChildCount == 2)
                        {
                            // The two-operand form uses the same 8-pixel overlap, with one lowered
                            // operand.
                            int height = finish[finishNum - 1].Size.Height + finish[finishNum - 2].Size.Height - 8;
                            int width = finish[finishNum - 2].Size.Width + finish[finishNum - 1].Size.Width + 2;

                            Point[] points = new Point[2];
                            points[0] = new Point(1, 1);
							points[1] = new Point(finish[finishNum - 2].Size.Width + 2, finish[finishNum - 2].Size.Height - 8);
							DrawWizard(width, height, points, Inc, finish[finishNum - 2].Center + 1);
                        }
                        else if (terms[Inc].Text == Function.Abs || terms[Inc].Text == Function.Det)
                        {
                            // With one operand, Abs and Det add 3 pixels on each side and 1 above
                            // and below. With other counts they fall through to the general
                            // layout.
                            if (terms[Inc].ChildCount == 1)
                            {
                                int center = finish[finishNum - 1].Center;
                                int width = finish[finishNum - 1].Size.Width + 6;
                                int height = finish[finishNum - 1].Size.Height + 2;

                                Point[] points = new Point[1];
                                points[0] = new Point(3, 1);
                                DrawWizard(width, height, points, Inc, center + 1);
                                continue;
                            }
                        }

						// Line qualifies with any operand count, while Sys and Mat need at least
						// three.
						if (terms[Inc].Text == Function.Line || ((terms[Inc].Text == Function.Sys || terms[Inc].Text == Function.Mat)
							&& terms[Inc].ChildCount >= 3))
                        {
                            // The two terms just before this one must be numbers giving the row
                            // and column counts. Their product plus those two terms must equal
                            // ChildCount; otherwise the general layout below is used.
                            if (MathMethods.IsNumber(terms[Inc - 2].Text) && MathMethods.IsNumber(terms[Inc - 1].Text) && Convert.ToInt16(terms[Inc - 2].Text) * Convert.ToInt16(terms[Inc - 1].Text) + 2 == terms[Inc].ChildCount)
                            {
                                int row = Convert.ToInt16(terms[Inc - 2].Text);
                                int column = Convert.ToInt16(terms[Inc - 1].Text);
                                // The spacing starts at 2 pixels per row and 4 per column, and the
                                // largest cell height in each row and width in each column are
                                // then added.
                                int height = row * 2;
                                int width = column * 4;

                                int count = row * column;
                                int[] heights = new int[row];
                                int[] widths = new int[column];
                                int[] rowOffsets = new int[row];
                                int[] columnOffsets = new int[column];
                                for (int j = 0; j < column; j++)
                                    for (int k = 0; k < row; k++)
                                    {
                                        // Cells are stored row by row just below the two count
                                        // terms. Cell (row k, column j) is at finishNum - 2 -
                                        // count + j + k*column; for 2x3 that is finishNum - 8 for
                                        // the first cell and finishNum - 3 for the last.
                                        Size s = finish[finishNum - 2 - count + j + k * column].Size;
                                        heights[k] = System.Math.Max(heights[k], s.Height);
                                        widths[j] = System.Math.Max(widths[j], s.Width);
                                    }

                                for (int k = 0; k < row; k++)
                                    height += heights[k];

                                for (int j = 0; j < column; j++)
                                    width += widths[j];

                                Point[] points = new Point[count + 2];
                                // The two count terms are operands as well, so they get offsets
                                // far outside the box.
                                points[points.Length - 2] = new Point(10000, 10000);
                                points[points.Length - 1] = new Point(10000, 10000);

                                for (int j = 0; j < column; j++)
                                    for (int k = 0; k < row; k++)
                                    {
                                        DrawInfo info = finish[finishNum - 2 - count + j + k * column];
                                        int x;
                                        // Mat centers each cell in its column, with 4 pixels
                                        // between columns and 5 at the left. Sys and Line use a
                                        // fixed left offset of 8 and 6 pixels.
                                        if (terms[Inc].Text == Function.Mat)
                                            x = rowOffsets[k] + widths[j]/2 - info.Size.Width/2 + 4*j + 5;
                                        else
                                            x = (terms[Inc].Text == Function.Sys) ? 8 : 6;
										points[j + k * column] = new Point(x,
                                            columnOffsets[j] + heights[k]/2 - info.Size.Height/2 + 2*k + 1);
                                        rowOffsets[k] += widths[j];
                                        columnOffsets[j] += heights[k];
                                    }

                                // The center is half the height, so the grid lines up with its
                                // neighbors at its middle.
                                DrawWizard(width + 5, height, points, Inc, height / 2);
                                continue;
                            }
                        }

                        {
                        // General function layout: the name is followed by every operand in one
                        // line, with a separator's width between operands.
                        bool isUnitName = IsUnitName(terms[Inc].Text);
                        string text = isUnitName ? terms[Inc].Text.Substring(1) : terms[Inc].Text;

                        if (text.Length == 0)
                            text = "#";

                        SizeF size = g.MeasureString(text, Font);

						int textWidth = (int)size.Width + (isUnitName ? 2 : 0);

                        int bracketWidth = (int)g.MeasureString(GlobalParams.ArgumentsSeparator.ToString(), Font).Width;

                        int textHeight = (int)size.Height;
                        // Here the check uses the name with its first character already dropped
                        // for unit names, not the raw text.
                        if (!IsIndexCanNotBeShown(text))
                            if (terms[Inc].Text.IndexOf(GlobalParams.DecimalSymbol) != -1)
                            {
                                // The extra 8 pixels go into size.Height, which feeds the total
                                // height through size.Height - textHeight / 2 below.
                                size.Height += 8;
                                textWidth -= (int)g.MeasureString(text[0].ToString(), Font).Width - 4;
                            }

						// The first operand is at finishNum - ChildCount. The loop raises center
						// to the largest operand center and height to the largest part below a
						// center.
						int center = finish[finishNum - terms[Inc].ChildCount].Center;
						int height = finish[finishNum - terms[Inc].ChildCount].Size.Height -
                            finish[finishNum - terms[Inc].ChildCount].Center;

                        Point[] points = new Point[terms[Inc].ChildCount];

                        int width = textWidth + 4 + finish[finishNum - terms[Inc].ChildCount].Size.Width;

                        for (int j = 1; j < terms[Inc].ChildCount; j++)
                        {
							center = System.Math.Max(center,
								finish[finishNum - (terms[Inc].ChildCount - j)].Center);

							height = System.Math.Max(height,
								finish[finishNum - (terms[Inc].ChildCount - j)].Size.Height -
									finish[finishNum - (terms[Inc].ChildCount - j)].Center);
                        }

						// Every operand is shifted down by the shared center minus its own center,
						// plus 1 pixel of top margin.
						points[0] = new Point(textWidth + 4,
							center - finish[finishNum - terms[Inc].ChildCount].Center + 1);

                        // For two operands of widths 10 and 20 after a 15-pixel name, with a
                        // 4-pixel separator, the offsets are x = 19 and x = 19+10+4 = 33. The
                        // width ends at 53, and the step below adds 4 more.
                        for (int i = 1; i < terms[Inc].ChildCount; ++i)
                        {
                            width += bracketWidth;

                            points[i] = new Point(width,
								center - finish[finishNum - (terms[Inc].ChildCount - i)].Center + 1);
                            width += finish[finishNum - (terms[Inc].ChildCount - i)].Size.Width;
                        }

                        width += 4;

						// The height is the center plus the larger of the operands' lower part
						// plus 2, and the name's own lower half.
						DrawWizard(width, center + System.Math.Max(height + 2, (int)size.Height - textHeight / 2), points, Inc, center + 1);
                        mem[Inc].IsCommonFunction = true;
                        // The name's box is stored vertically centered on the function's center
                        // line.
                        mem[Inc].FunctionTextBounds = new Rectangle(0, center + 1 - textHeight/2, textWidth, (int)size.Height);
                        }
                    }
                }
                else if (terms[Inc].Type == TermType.Bracket)
                {
                    // The invisible bracket "{" (a fraction's part, an exponent, and in symbolic
                    // results also a factor: 2*{x^2}, {a+b}*{a-b}) is drawn as parentheses around
                    // a sum or difference, unless it is a fraction's part or an exponent, whose
                    // place shows it. Its parent is the first later term that takes more
                    // operands than were pushed after it.
                    Term enclosed = terms[finish[finishNum - 1].Priority];
                    // Priority is used here as an index into terms, which gives the term the
                    // bracket encloses.
                    bool shown = terms[Inc].Text == "{" && enclosed.Type == TermType.Operator && MathMethods.Priority(enclosed.Text) <= 1;
                    int above = 0, parent = Inc + 1;
                    // above counts net boxes pushed after the bracket, each term adding 1 and
                    // removing its ChildCount. The loop stops at the first term that needs more
                    // operands than that.
                    for (; shown && parent < terms.Length && terms[parent].ChildCount <= above; parent++)
                        above += 1 - terms[parent].ChildCount;
                    // above == 0 means the bracket's box is on top when "^" comes, so it is the
                    // exponent. As a base it stays shown.
                    if (shown && parent < terms.Length && (terms[parent].Text == "/" || terms[parent].Text == "^" && above == 0))
                        shown = false;
                    if (terms[Inc].Text == "(" || shown)
                    {
                        // Parentheses add 4 pixels on each side and 1 above and below, and the
                        // center moves down by 1.
                        int center = finish[finishNum - 1].Center;
                        int width = finish[finishNum - 1].Size.Width + 8;
                        int height = finish[finishNum - 1].Size.Height + 2;

                        Point[] points = new Point[1];
                        points[0] = new Point(4, center - finish[finishNum - 1].Center + 1);
                        DrawWizard(width, height, points, Inc, center + 1);
                        // A shown "{" is stored in mem as "(", so both kinds of bracket have the
                        // same text there.
                        mem[Inc].Text = "(";
                    }
                    else if (terms[Inc].Text == "{")
                    {
                        // Around anything else it takes no room: its box is the enclosed term's,
                        // so it is measured, walked and selected like any term, and nothing of it
                        // is drawn.
                        Point[] points = new Point[1];
                        // The hidden bracket's box is an unshifted copy of the enclosed term's
                        // box; no offset is set in points.
                        DrawWizard(finish[finishNum - 1].Size.Width, finish[finishNum - 1].Size.Height, points, Inc, finish[finishNum - 1].Center);
                    }
                }
            }
            // The last term is the root of the whole expression, so its box plus 8 pixels of
            // margin sets the control's Size. The base PrePainter runs only after that.
            Size = new Size(mem[mem.Length - 1].Size.Width + 8, mem[mem.Length - 1].Size.Height + 8);            base.PrePainter();
        }
	}
}

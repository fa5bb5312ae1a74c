/*
 * Lays out every term of the region's expression before painting, giving each term a size, a
 * baseline offset (Center) and positions for its operands. Children come before their parent in
 * the terms array, so each operator or function reads its operands' boxes from the most recent
 * entries of the finish array and passes the combined box to DrawWizard. Plugins get the first
 * chance at each term. When jo is false, the left side and the marker of a two-operand Arrow are
 * hidden, so only its right side is shown. The last term's box then sets the region's Size and jk.
 */
using System;
using System.Drawing;
using TalviMex.Calculator;
using TalviMex.Manager;

namespace TalviMex.Control
{
    /// <summary>
    /// Input region.
    /// </summary>
    public partial class MathRegion : RegionEvaluable {
        /// <summary>
        /// Method preprocessing input region elements.
        /// </summary>
        public override void PrePainter() {
            Graphics gr;
            SizeF sz;

            #region temporaty vars
            // Pattern for the search below: an Arrow operator with two operands.
            Term[] find;
            // hnd and lnth start at -1 so that, when no Arrow is found, the range test in the loop
            // never matches (Inc starts at 0) and the final hiding loop does not run.
            int hnd=-1,lnth=-1,enl,tmp,shift;
            int subindex=-1,subpos=0;
            int[] arr1,arr2;
            int[] arr3,arr4;
            int cc,count,arg;
            Point[] pt;
            Size sz2;
            DrawInfo inf;
            Term[][] seg;
            string str;
            #endregion

            // The Arrow search runs only when jo is false; otherwise subindex stays -1 and nothing
            // is hidden.
            if(!jo) {
                find = new Term[]
                {
                    new Term(Constant.Arrow,TermType.Oper,2)
                };

                subindex=Expression.IndexOf(Terms,find);

                if(subindex!=-1) {
                    // Split also sets subpos. hnd and lnth, derived from it and from the first
                    // segment's length, bound the span of terms that the loop hides.
                    seg=Expression.Split(terms,subindex,ref subpos);
                    hnd=subindex-subpos;
                    lnth=hnd+seg[0].Length-1;
                }
            }

            // The 1x1 bitmap gives a Graphics object used only for MeasureString calls, not for
            // drawing.
            gr=Graphics.FromImage(new Bitmap(1,1));

            // Both arrays hold one entry per term, and the two are used differently. mem is
            // indexed by term position. finish is filled from finishNum = 0 and read from its most
            // recent entries.
            mem=new DrawMemory[terms.Length];

            finish= new DrawInfo[terms.Length];
            finishNum=0;
            // Inc is a member rather than a local, so the members called from this loop, such as
            // PrepareOperand and DrawWizard, can see the current term index.
            for(Inc=0;Inc<terms.Length ;Inc++) {
                // The first enabled plugin whose PrepareDrawing returns true takes over this term,
                // and the search stops there. Its Info is added to Dependences once, with no
                // duplicates.
                if (GlobalParams.Plugins.Count > 0)
                {
                    bool isUsed = false;
                    foreach (PluginInfo pi in GetPlugins())
                        if (pi.Enabled &&
                            (pi.Plugin as IPluginRegionDrawing).PrepareDrawing(this))
                        {
                            isUsed = true;
                            if (Dependences.Contains(pi.Info))
                                break;

                            Dependences.Add(pi.Info);
                            break;
                        }
                    // A term handled by a plugin skips both the built-in layout and the hiding
                    // step at the end of this loop body.
                    if (isUsed)
                        continue;
                }
                #region 0 - constant and operator
                // Constants are leaves. PrepareOperand lays them out using gr for text
                // measurement.
                if(terms[Inc].Type==TermType.Const) {
                    PrepareOperand(gr);
                }
                #endregion
                else
                #region 1 - function
                if(terms[Inc].Type==TermType.Oper) {
                    #region f(x) - 2 operands
                    // In the two-operand cases, finish[finishNum-2] is the left operand and
                    // finish[finishNum-1] is the right operand.
                    if(terms[Inc].ChildCount==2) {
                        // < = >,= <=,!= <<',',< >>,+ - * /  ^,|
                        #region f(x){2}
                        if(terms[Inc].Text==Constant.Less
                            || terms[Inc].Text==Constant.Greater
                            || terms[Inc].Text==Constant.Equal
                            || terms[Inc].Text==Constant.LessEqual
                            || terms[Inc].Text==Constant.GreaterEqual
                            || terms[Inc].Text==Constant.NotEqual
                            || terms[Inc].Text==Constant.NotLess
                            || terms[Inc].Text==Constant.NotGreater
                            || terms[Inc].Text==Constant.Plus
                            || terms[Inc].Text==Constant.Minus
                            || terms[Inc].Text==Constant.Multiply
                            || terms[Inc].Text==Constant.Divide
                            || terms[Inc].Text==Constant.Power
                            || terms[Inc].Text==Constant.ScalarMultiply
                            || terms[Inc].Text==Constant.VectorMultiply
							|| terms[Inc].Text==Constant.Arrow
                            )
                            {
                            // h is the shared baseline, the larger of the two operand centers.
                            // Both operands are shifted down so their centers meet at h.
                            int h = Math.Max(finish[finishNum-2].Center,finish[finishNum-1].Center);

                            // Width adds a 9 px gap for the operator sign. Height is the highest
                            // part above the baseline plus the deepest part below it. Example:
                            // left 20x16 with center 8 and right 30x24 with center 12 give h 12,
                            // width 59 and height 24, with the left operand at (0,4) and the right
                            // at (29,0).
                            this.DrawWizard(finish[finishNum-2].Size.Width+finish[finishNum-1].Size.Width+9,
                                Math.Max(finish[finishNum-2].Center,finish[finishNum-1].Center)+Math.Max(finish[finishNum-2].Size.Height-finish[finishNum-2].Center,finish[finishNum-1].Size.Height-finish[finishNum-1].Center),
                                new Point[]{
                                        new Point(0,h-finish[finishNum-2].Center),
                                        new Point(finish[finishNum-2].Size.Width+9,h-finish[finishNum-1].Center)},
                                Inc,h);
                        }
                            else
                        #endregion
                        #region f(x){2}
                        if(terms[Inc].Text==Constant.UnitMultiply || terms[Inc].Text==Constant.Ascii)
                        {
                                // mem[Inc-1] is the term just before this one, which in this order
                                // is the root of the right operand.
                                bool IsCur_Unit = mem[Inc - 1].IsUnit;

                                // The 3 px gap is dropped when the right operand is a unit or when
                                // the operator is Ascii.
                                int sx = (IsCur_Unit || terms[Inc].Text == Constant.Ascii) ? 0 : 3;
                            int h = Math.Max(finish[finishNum-2].Center,finish[finishNum-1].Center);

                                this.DrawWizard(finish[finishNum - 2].Size.Width + finish[finishNum - 1].Size.Width + sx,
                                    Math.Max(finish[finishNum - 2].Center, finish[finishNum - 1].Center) + Math.Max(finish[finishNum - 2].Size.Height - finish[finishNum - 2].Center, finish[finishNum - 1].Size.Height - finish[finishNum - 1].Center),
                                    new Point[]{
                                        new Point(0,h-finish[finishNum-2].Center),
                                        new Point(finish[finishNum-2].Size.Width+sx,h-finish[finishNum-1].Center)},
                                    Inc, h);

                                // The product takes the right operand's unit flag, so a chain of
                                // unit products stays marked as a unit.
                                mem[Inc].IsUnit = IsCur_Unit;
                        }
                            else
                        #endregion
                        #region f(x){2}
                        if(terms[Inc].Text==Constant.Frac)
                        {
									// wd is the wider of numerator and denominator. The box is
									// wd+4 wide and 1 px taller than the two stacked boxes,
									// leaving room for the bar.
									int	wd=(finish[finishNum-2].Size.Width>finish[finishNum-1].Size.Width ? finish[finishNum-2].Size.Width : finish[finishNum-1].Size.Width);

                                // Each part is centered horizontally in the box. Example:
                                // numerator width 10 and denominator width 30 give wd 30, with the
                                // numerator at x 12 and the denominator at x 2. The baseline is
                                // set at the bottom of the numerator.
                                DrawWizard(wd+4,
                                    finish[finishNum - 2].Size.Height + finish[finishNum - 1].Size.Height + 1,
                                    new Point[]{
                                        new Point(2+wd/2-finish[finishNum-2].Size.Width/2,0),
                                        new Point(2+wd/2-finish[finishNum-1].Size.Width/2,finish[finishNum-2].Size.Height+1)},
                                    Inc,
                                    finish[finishNum-2].Size.Height);
                                // The fraction counts as a unit only when both children, found
                                // through pm, are units.
                                mem[Inc].IsUnit=mem[mem[Inc].pm[0]].IsUnit && mem[mem[Inc].pm[1]].IsUnit;
                            }
                            else
                        #endregion
                        #region f(x){2}
                                if (terms[Inc].Text == Constant.VFrac)
                        {
                            // The two operands sit side by side and overlap vertically by 7 px, so
                            // the box is 7 px shorter than their stacked heights.
                            int	wd=finish[finishNum-2].Size.Width+finish[finishNum-1].Size.Width,
                                th=finish[finishNum-2].Size.Height+finish[finishNum-1].Size.Height-7;

                                // The right operand (finishNum-1) is placed at the top and the
                                // left operand is pushed down by its height minus 7, which raises
                                // the right one like a superscript. The baseline follows the
                                // lowered left operand.
                                DrawWizard(wd, th,
                                    new Point[]{
                                        new Point(0,finish[finishNum-1].Size.Height-7),
                                        new Point(finish[finishNum-2].Size.Width,0)},
                                    Inc,finish[finishNum-1].Size.Height-7+finish[finishNum-2].Center);
                                // Only the left operand's unit flag carries over.
                                mem[Inc].IsUnit=mem[mem[Inc].pm[0]].IsUnit;
                            }
                            else
                        #endregion
                        #region f(x){2}
                        if(terms[Inc].Text==Constant.Solve) {
                            // Same layout as the comparison and arithmetic operators above, but
                            // with an 11 px gap between the operands.
                            int h=Math.Max(finish[finishNum-2].Center,finish[finishNum-1].Center);
                                DrawWizard(finish[finishNum - 2].Size.Width + finish[finishNum - 1].Size.Width + 11,
                                    Math.Max(finish[finishNum - 2].Center, finish[finishNum - 1].Center) + Math.Max(finish[finishNum - 2].Size.Height - finish[finishNum - 2].Center, finish[finishNum - 1].Size.Height - finish[finishNum - 1].Center),
                                    new Point[]{
                                        new Point(0,h-finish[finishNum-2].Center),
                                        new Point(finish[finishNum-2].Size.Width+11,h-finish[finishNum-1].Center)},
                                    Inc,h);
                            }
                        #endregion
                    } else
                    if(terms[Inc].ChildCount==1) {
                        #region f(x){1}
                        // A one-operand PostIncrement keeps the operand at the origin and adds 7
                        // px to the right for its sign.
                        if(terms[Inc].Text==Constant.PostIncrement) {
                                this.DrawWizard(finish[finishNum-1].Size.Width+7,
                                    finish[finishNum-1].Size.Height,
                                    new Point[]{
                                        new Point(0,0)},
                                    Inc,finish[finishNum-1].Center);
                            } else
                        #endregion
                        #region f(x){1}
                        if(terms[Inc].Text==Constant.Less
                            ||terms[Inc].Text==Constant.Greater
                            ||terms[Inc].Text==Constant.Equal
                            ||terms[Inc].Text==Constant.NotLess
                            ||terms[Inc].Text==Constant.Percent) {
                                // These one-operand forms shift the operand 9 px to the right,
                                // leaving room before it for the sign, and keep its height and
                                // center.
                                this.DrawWizard(finish[finishNum - 1].Size.Width + 9,
                                    finish[finishNum - 1].Size.Height,
                                    new Point[]{
                                        new Point(9,0)},
                                    Inc, finish[finishNum - 1].Center);
                            }
                        #endregion
                    }
                    #endregion
                }
                #endregion
                else
                #region 2 - function
                if(terms[Inc].Type==TermType.Func) {
                    // abs det sqrt line mat log lim nthroot sys transpose el alg minor f(x)
                    #region f(x){2}
                    if(terms[Inc].Text==Functions.Sqrt && terms[Inc].ChildCount==1) {
                            // The box adds 14 px of width. Example: an operand 30 px wide gives wd
                            // 44 and an operand x of 11, leaving 3 px on the right. The box is 2
                            // px taller and the baseline moves down 2 px.
                            int wd=9+finish[finishNum - 1].Size.Width+5;
                            this.DrawWizard(wd,
                                finish[finishNum - 1].Size.Height + 2,
                                new Point[]{
                                        new Point(wd-finish[finishNum-1].Size.Width-3,2)
                                    },
                                Inc,
                                finish[finishNum-1].Center+2);
                        }
                    else
                    #endregion
                    #region f(x){2}
                        if(terms[Inc].Text==Functions.Nthroot && terms[Inc].ChildCount==2)
                        {
                            // finish[finishNum-2] is placed after the other operand, and
                            // finish[finishNum-1] is placed at the left and raised. Example:
                            // heights 20 and 14 give h = max(22, 20+14-10-2) = 22, with the first
                            // operand at y 2 and the left one at y 0.
                            int h=Math.Max(finish[finishNum - 2].Size.Height + 2, finish[finishNum - 2].Size.Height + finish[finishNum - 1].Size.Height - Math.Abs(finish[finishNum - 2].Size.Height / 2) - 2);

                            DrawWizard(finish[finishNum - 2].Size.Width + finish[finishNum - 1].Size.Width + 8,
                                h,
                                new Point[]{
                                        new Point(finish[finishNum-1].Size.Width+5,h-finish[finishNum-2].Size.Height),
                                        new Point(0, h-(Math.Abs(finish[finishNum-2].Size.Height/2+finish[finishNum-1].Size.Height))+2)
                                    },
                                Inc,
									Math.Max(finish[finishNum - 2].Center + 2, finish[finishNum - 1].Size.Height - Math.Abs(finish[finishNum - 2].Size.Height / 2) + finish[finishNum - 2].Center - 2));
                        }
                    else
                    #endregion
                    #region f(x){2}
						if (terms[Inc].Text == Functions.Log && terms[Inc].ChildCount==2)
                        {
                            // tW is the measured width of the function text. The second-to-last
                            // operand goes to the right of the text and of the last operand. The
                            // last operand sits right after the text, lowered to the other
                            // operand's center. The height covers whichever reaches lower.
                            int hd = Math.Max(finish[finishNum - 1].Size.Height + finish[finishNum - 2].Center, finish[finishNum - 2].Size.Height + 2),
								tW = (int)gr.MeasureString(terms[Inc].Text, Font).Width;

                            DrawWizard(finish[finishNum - 2].Size.Width + finish[finishNum - 1].Size.Width + tW + 8,
                                hd,
                                new Point[]{
                                        new Point(tW+4+finish[finishNum-1].Size.Width,1),
                                        new Point(tW,finish[finishNum-2].Center)
                                    },
                                Inc,
								finish[finishNum - 2].Center + 1);
                        }
                    else
                    #endregion
                    #region f(x){2}
                    if(terms[Inc].Text==Functions.Lim && terms[Inc].ChildCount==3)
                    {
						// nt is the 12 px horizontal gap between the two lower operands. st and fd
						// are the height and width of the function text.
						int nt = 12,
							st = (int)gr.MeasureString(terms[Inc].Text, Font).Height,
							fd = (int)gr.MeasureString(terms[Inc].Text, Font).Width;

                            // The height is the part above the first operand's center (or half the
                            // text height, if larger) plus the deeper of the first operand's lower
                            // part and the lower row, which sits below the text and is aligned on
                            // a shared baseline.
                            int th = Math.Max(finish[finishNum - 3].Center, st / 2) + Math.Max(finish[finishNum - 3].Size.Height - finish[finishNum - 3].Center,
                                Math.Max(finish[finishNum - 2].Center, finish[finishNum - 1].Center) + Math.Max(finish[finishNum - 2].Size.Height - finish[finishNum - 2].Center, finish[finishNum - 1].Size.Height - finish[finishNum - 1].Center) + st / 2 - 3);
							int hd = (finish[finishNum-2].Size.Width+nt+finish[finishNum-1].Size.Width);
							int fc = finish[finishNum-3].Center;
							int tw = hd+finish[finishNum-3].Size.Width;

							// yp and ys place the two lower operands on a common baseline just
							// under the text. Each is offset by how far its own center falls short
							// of the larger center.
							int xp = 0,
								yp = fc-3+st/2+Math.Max(finish[finishNum-2].Center,finish[finishNum-1].Center)-finish[finishNum-2].Center,
								xs = Convert.ToInt16(hd/2-hd/2),
								ys = fc-3+st/2+Math.Max(finish[finishNum-2].Center,finish[finishNum-1].Center)-finish[finishNum-1].Center;

                            // finish[finishNum-3] goes to the right of the text and lower row, at
                            // x = max(hd, fd). The other two operands are placed in the lower row,
                            // nt px apart. The baseline is that operand's center.
                            DrawWizard(tw,
                                th,
                                new Point[]{
                                        new Point(Math.Max(hd,fd),xp),
                                        new Point(xs,yp),
                                        new Point(finish[finishNum-2].Size.Width+nt+xs,ys)},
                                Inc,
                                fc);
                        }
                    else
                    #endregion
                    #region f(x){2}
                    if(terms[Inc].Text==Functions.Transpose && terms[Inc].ChildCount==1)
                    {
                            // The box is the measured size of Constant.DecimalSymbol attached to
                            // the operand's right. Both overlap by 7 px vertically, so the mark
                            // sits raised and the operand and baseline move down by the symbol
                            // height minus 7.
                            sz=gr.MeasureString(Constant.DecimalSymbol,Font);
                            DrawWizard((int)sz.Width+finish[finishNum-1].Size.Width,
                                (int)sz.Height+finish[finishNum-1].Size.Height-7,
                                new Point[]{
                                        new Point(0,(int)sz.Height-7)
                                    },
                                Inc,
                                (int)sz.Height-7+finish[finishNum-1].Center);
                        }
                    else
                    #endregion f(x){2}
                    #region f(x){>2}
                    {
                        // For these three-operand forms, the Nabla glyph width sh sits at the
                        // left. The last two operands follow it, lowered to the first operand's
                        // center, and finish[finishNum-3] is placed after them at y 1.
                        if((terms[Inc].Text==Functions.Alg
                            || terms[Inc].Text== Functions.Minor
                            || terms[Inc].Text== Functions.Vminor)
                            && terms[Inc].ChildCount==3)
                        {
                            // Height is the larger of either lower operand's height plus that
                            // offset and the first operand's height plus 2.
                            int hd = Math.Max (finish[finishNum-1].Size.Height+finish[finishNum-3].Center, finish[finishNum-2].Size.Height+finish[finishNum-3].Center),
                                h = Math.Max (hd, finish[finishNum-3].Size.Height+2),
								sh = (int)gr.MeasureString(Constant.Nabla, Font).Width,
								width = finish[finishNum-3].Size.Width+finish[finishNum-2].Size.Width+sh+finish[finishNum-1].Size.Width+9;

                            DrawWizard(width, h, new Point[] {new Point(sh+5+finish[finishNum-1].Size.Width+finish[finishNum-2].Size.Width,1),
                                                              new Point(sh,finish[finishNum-3].Center),
                                                              new Point(sh+1+finish[finishNum-2].Size.Width,finish[finishNum-3].Center)}, Inc,
                                       finish[finishNum-3].Center+1);

                        }
                        else
                            if(terms[Inc].Text==Functions.El
                                && terms[Inc].ChildCount==3)
                            {
                                // The last two operands sit after finish[finishNum-3] as
                                // subscripts, overlapping it vertically by 8 px. The height is the
                                // tallest subscript plus the base height minus 8.
                                int hd=Math.Max(finish[finishNum-1].Size.Height,
                                    finish[finishNum-2].Size.Height),
                                h=hd+finish[finishNum-3].Size.Height-8,
                                width=finish[finishNum-3].Size.Width+finish[finishNum-2].Size.Width+finish[finishNum-1].Size.Width+4;

                                DrawWizard(width, h, new Point[]{new Point(1,1),
                                        new Point(finish[finishNum-3].Size.Width+2,finish[finishNum-3].Size.Height-8),
                                        new Point(finish[finishNum-3].Size.Width+3+finish[finishNum-2].Size.Width,finish[finishNum-3].Size.Height-8)}, Inc,
                                    finish[finishNum-3].Center+1);
                            }
                        else
                            if(terms[Inc].Text==Functions.El
                                && terms[Inc].ChildCount==2)
                            {
                                // The single subscript is placed right after the base with the
                                // same 8 px overlap. The baseline is the base's center plus 1.
                                int hd=finish[finishNum-1].Size.Height+
                                    finish[finishNum-2].Size.Height-8,
                                h = hd;
                                int width=finish[finishNum-2].Size.Width+finish[finishNum-1].Size.Width+2;

                                DrawWizard(width, h, new Point[]{new Point(1,1),
                                        new Point(finish[finishNum-2].Size.Width+2,finish[finishNum-2].Size.Height-8)}, Inc,
                                    finish[finishNum-2].Center+1);
                            }
                        else
                            if((terms[Inc].Text==Functions.Abs || terms[Inc].Text==Functions.Det)
                                && terms[Inc].ChildCount==1)
                            {
                                    // A 3 px margin on each side and a 1 px margin top and bottom
                                    // surround the operand. The baseline moves down 1 px with it.
                                    int wd=finish[finishNum-1].Center;
                                    DrawWizard(finish[finishNum-1].Size.Width+6,
                                        finish[finishNum-1].Size.Height+2,
                                        new Point[]{new Point(3,1)}, Inc,
                                        wd+1);
                            }
                        else
                            // sys mat
							if ((terms[Inc].Text == Functions.Line || (terms[Inc].Text == Functions.Sys || terms[Inc].Text == Functions.Mat) && terms[Inc].ChildCount >= 3)
                                && Manager.MathMethods.IsNumber(terms[Inc-2].Text) &&
                                    Manager.MathMethods.IsNumber(terms[Inc-1].Text) &&
                                    Convert.ToInt16(terms[Inc-2].Text) * Convert.ToInt16(terms[Inc-1].Text) + 2== terms[Inc].ChildCount)
                                {
                                    // The two children just before this term are the dimensions:
                                    // cx rows and cy columns, with cx*cy cells plus these two
                                    // making ChildCount. height and width start with per-row and
                                    // per-column spacing of 2 and 4 px.
                                    int
                                        cx=Convert.ToInt16(terms[Inc-2].Text),
                                        cy=Convert.ToInt16(terms[Inc-1].Text),
                                        height=2*cx,width=4*cy,count1=cx*cy;
                                    //wlth
                                    arr1=new int[cx];
                                    //hght
                                    arr2=new int[cy];
                                    // wlth & not wlth val
                                    arr3=new int[cx];
                                    arr4=new int[cy];
                                    
                                    #region calculating
                                    // Cell (row cc, column arg) is read at
                                    // finishNum-2-count1+arg+cc*cy, in row-major order, skipping
                                    // the two dimension entries on top. Example: 2x3 gives count1
                                    // 6, and cell (1,2) is finishNum-3. arr1 collects row heights
                                    // and arr2 collects column widths.
                                    for(arg=0;arg<cy;arg++)
                                        for(cc=0;cc<cx;cc++){
                                            sz2=finish[finishNum-2-count1+arg+cc*cy].Size;
                                            arr1[cc]=Math.Max(arr1[cc],sz2.Height);
                                            arr2[arg]=Math.Max(arr2[arg],sz2.Width);
                                        }
                                    for(count=0;count<cx;count++)
                                        height+=arr1[count];
                                    for(count=0;count<cy;count++)
                                        width+=arr2[count];
                                    #endregion
                                    #region fill points
                                    // The last two points belong to the dimension operands and are
                                    // set far off the box, so they fall outside the drawn area.
                                    pt=new Point[cx*cy+2];
                                    pt[pt.Length-2]=new Point(10000,10000);
                                    pt[pt.Length-1]=new Point(10000,10000);
                                    // arr3[cc] accumulates the x offset along row cc and arr4[arg]
                                    // the y offset down column arg, as cells are placed.
                                    for(arg=0;arg<cy;arg++)
                                        for(cc=0;cc<cx;cc++) {
                                            inf=finish[finishNum-2-count1+arg+cc*cy];
                                            // Mat centers each cell in its column and adds 4 px
                                            // per column plus 5. Sys and Line left-align every
                                            // cell at x 8 and 6. All kinds center the cell
                                            // vertically in its row and add 2 px per row plus 1.
                                            pt[arg+cc*cy]=new Point((terms[Inc].Text==Functions.Mat)?(arr3[cc]+arr2[arg]/2-inf.Size.Width/2+4*arg+5):((terms[Inc].Text==Functions.Sys ? 8 : 6)),
                                                arr4[arg]+arr1[cc]/2-inf.Size.Height/2+2*cc+1);
                                            arr3[cc]+=arr2[arg];
                                            arr4[arg]+=arr1[cc];
                                        }
                                    #endregion

                                    // For Line, the baseline is half the Vector glyph height plus
                                    // 1. For other kinds it is the middle of the grid.
                                    DrawWizard(width-4+9, height-2+2, pt, Inc, terms[Inc].Text == Functions.Line ? (int)gr.MeasureString(Constant.Vector, Font).Height / 2 + 1 : height / 2);
                            } else
                            #region f(x){*}
                            {
								// User and prefixed function names are shown without their first
								// character. An empty remainder is shown as Constant.X.
								bool isusr = IsUserFunction(terms[Inc].Text);
                                str = isusr || IsPrefixedFunction(terms[Inc].Text) ? terms[Inc].Text.Substring(1) : terms[Inc].Text;
                                if (str.Length == 0)
                                    str = Constant.X;
                                sz = gr.MeasureString(str, Font);

                                int cw = (int)sz.Width + (isusr ? 2 : 0),
                                    sw = (int)gr.MeasureString (GlobalParams.ArgumentsSeparator.ToString (), Font).Width,
                                    ez = (int)sz.Height;

                                // For unknown names that contain the decimal symbol, the text box
                                // is made 8 px taller and cw is reduced by the first character's
                                // width minus 4.
                                if(!IsKnownFunction(str) && terms[Inc].Text.IndexOf(GlobalParams.DecimalSymbol)!=-1) {
                                    sz.Height+=8;
                                    cw-=(int)gr.MeasureString(str[0].ToString(),Font).Width-4;
                                }

                                // dg is the largest center among the arguments and dw the largest
                                // part below a center, so all arguments share one baseline.
                                int dg=finish[finishNum-terms[Inc].ChildCount].Center,
                                    dw=finish[finishNum-terms[Inc].ChildCount].Size.Height-finish[finishNum-terms[Inc].ChildCount].Center;

                                Point[] pts=new Point[terms[Inc].ChildCount];

                                int fx=cw+4+finish[finishNum-terms[Inc].ChildCount].Size.Width;
                                for(cc=1;cc<terms[Inc].ChildCount;cc++) {
                                    dg=Math.Max(dg,finish[finishNum-(terms[Inc].ChildCount-cc)].Center);
                                    dw=Math.Max(dw,finish[finishNum-(terms[Inc].ChildCount-cc)].Size.Height-finish[finishNum-(terms[Inc].ChildCount-cc)].Center);
                                }
                                // The first argument starts 4 px after the name text. Each later
                                // argument is preceded by the separator width, and fx tracks the
                                // running right edge. Example: name width 20, argument widths 10
                                // and 15, and separator width 4 put the arguments at x 24 and 38
                                // and give width 57.
                                pts[0]=new Point(cw+4,dg-finish[finishNum-terms[Inc].ChildCount].Center+1);
                                for(cc=1;cc<terms[Inc].ChildCount;cc++) {
                                    fx+=sw;
                                    pts[cc]=new Point(fx,dg-finish[finishNum-(terms[Inc].ChildCount-cc)].Center+1);
                                    fx+=finish[finishNum-(terms[Inc].ChildCount-cc)].Size.Width;
                                }
                                fx+=4;

                                // Height is the shared baseline plus the larger of the arguments'
                                // lower part + 2 and the name text's lower half.
                                DrawWizard(fx,
                                    dg+Math.Max(dw+2,(int)sz.Height-ez/2),
                                    pts,
                                    Inc,dg+1);
                                // FunctionTextBounds is the name text's rectangle, vertically
                                // centered on the baseline dg+1.
                                mem[Inc].IsCommonFunction=true;
                                mem[Inc].FunctionTextBounds=new Rectangle(0,dg+1-ez/2,cw,(int)sz.Height);
                            }
                            #endregion

                    }
                    #endregion
                } else
                #endregion
                #region 3 - functions
                if(terms[Inc].Type==TermType.Unit) {
                    // deg
                    if(terms[Inc].Text==Constant.Degree) {
                        // The Degree unit adds a 4 px margin on each side and 1 px above and
                        // below. The operand sits at (4,1) and the baseline moves down 1 px.
                        int fc=finish[finishNum-1].Center;
                            DrawWizard(finish[finishNum - 1].Size.Width + 8,
                                finish[finishNum - 1].Size.Height + 2,
                                new Point[]{new Point(4,fc-finish[finishNum-1].Center+1)},
                                Inc,
                                fc+1);
                    }
                }
                #endregion

                // Terms in the hnd..lnth span are hidden, moved far off the region and given an
                // empty size and zero center.
                if(Inc>=hnd && Inc<=lnth) {
                    mem[Inc].IsHidden=true;
                    mem[Inc].Location=new Point(-10000,-10000);
                    mem[Inc].Size=Size.Empty;
                    mem[Inc].Center=0;
                } else
                if(Inc==subindex) {
                    // The Arrow term itself is hidden but takes the size and baseline of its right
                    // operand (pm[1]).
                    mem[Inc].IsHidden=true;
                    shift=mem[mem[Inc].pm[1]].Location.X;
                    enl=mem[mem[Inc].pm[1]].Location.Y;
                    // Every term from the start of the left operand's subtree up to this one is
                    // shifted by the right operand's location, which places the right operand at
                    // the origin.
                    for(tmp=end_of_tree(mem[Inc].pm[0]);tmp<=Inc;tmp++) {
                        mem[tmp].Location=new Point(mem[tmp].Location.X-shift,
                            mem[tmp].Location.Y-enl);
                    }
                    mem[Inc].Size=mem[mem[Inc].pm[1]].Size;
                    mem[Inc].Center=mem[mem[Inc].pm[1]].Center;

                    // The entry for this term in finish also gets the right operand's size, so
                    // parents lay out around only that part.
                    finish[finishNum-1].Size=mem[Inc].Size;
                    finish[finishNum-1].Center=mem[Inc].Center;
                }
            }

            // Re-marks hnd up to but not including lnth as hidden. This also covers terms whose
            // in-loop hiding was skipped when a plugin handled them.
            for(tmp=hnd;tmp<lnth;tmp++) {
                mem[tmp].IsHidden=true;
            }

            // The last term is the root of the expression, so its center becomes the region's
            // baseline and its size plus an 8 px margin becomes the region's Size.
            jk=mem[mem.Length-1].Center;

            Size=new Size(mem[mem.Length-1].Size.Width+8,mem[mem.Length-1].Size.Height+8);
            #region Release

            // gr is disposed before the base PrePainter runs.
            gr.Dispose();
            base.PrePainter();
            #endregion
        }
    }
}

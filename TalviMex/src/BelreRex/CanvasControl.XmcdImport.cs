/*
 * Reads a worksheet stored as XML and rebuilds it on the canvas as math, text and area controls,
 * and also saves the canvas through a stream-based writer. openerXMCD walks the region elements
 * with one forward-only XmlTextReader, converts each region's position and size, and calls itself
 * for the content of an area. RecurseParse shares that same reader and the intoApplyTag field, and
 * flattens one math element into a prefix list of EquImage entries whose ChildCount fields record
 * operand counts. That list goes through PrefixToPostfix and then a pass that renames functions
 * and reorders nthroot, derivative and matrix arguments before it is handed to a MathControl.
 * Failures inside a region are counted in errorsCount instead of being thrown, and the failed
 * markup is consumed so reading resumes after it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using torronex;
using NuLib;

namespace BelreRex
{
    public partial class CanvasControl : Control
    {
        /// <summary>
        /// Consumes the reader until a closing regions or area element, or the end of input, and
        /// creates one control per supported child of each region. errorsCount and yAdd are shared
        /// with the caller. errorsCount counts math elements that failed to parse and any
        /// unrecognized nodes. yAdd is a vertical offset added to each region's top; it grows after
        /// a collapsed area, so later regions move down, including those read by an enclosing call.
        /// </summary>
        private void openerXMCD(XmlTextReader Reader, ref int errorsCount, ref int yAdd)
        {
            // Raised at each region start and lowered at each region end or closing regions/area
            // tag; a closing region brings it back to zero and ends only the inner loop.
            int recursion = 0;
            while (Reader.Read())
            {
                // MoveToContent steps over whitespace, comments and processing instructions, so
                // the name checks below see elements and text only.
                Reader.MoveToContent();
                if ((Reader.NodeType == XmlNodeType.Element) &&
                    ((Reader.Name == "pointReleaseData") || (Reader.Name == "metadata") || (Reader.Name == "settings") ||
                     (Reader.Name == "binaryContent")))
                {
                    // Skip moves past the whole subtree, so nothing inside these sections is read
                    // as a region.
                    Reader.Skip();
                    continue;
                }
                if ((Reader.NodeType == XmlNodeType.EndElement) && ((Reader.Name == "regions") || (Reader.Name == "area")))
                {
                    // A closing regions or area tag ends this call on either branch: return and
                    // break both leave the method. For an area, this hands control back to the
                    // recursive call site.
                    if (--recursion < 0)
                    {
                        return;
                    }
                    break;
                }
                if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "region"))
                {
                    recursion++;

                    int X, Y, W, H;
                    Color[] eachColorBK;
                    int colorBK = LangSelection.clr[2].ToArgb();
                    W = (int)(1.28 * System.Convert.ToDouble(Reader.GetAttribute("width").Replace('.', LangSelection.sep)));
                    H = (int)(1.28 * System.Convert.ToDouble(Reader.GetAttribute("height").Replace('.', LangSelection.sep)));
                    X = Grider((int)(1.28 * System.Convert.ToDouble(Reader.GetAttribute("left").Replace('.', LangSelection.sep))));
                    // The code treats align-y as the region's vertical centre. It subtracts half
                    // the height to get the top edge, then adds yAdd and passes the result to
                    // Grider; with align-y 50, H 40 and yAdd 0, the value is 64 - 20 = 44.
                    Y = Grider(((int)(1.28 * System.Convert.ToDouble(Reader.GetAttribute("align-y").Replace('.', LangSelection.sep))) -
                                H / 2) + yAdd);
                    // Convert.ToBoolean returns false for a missing attribute. The highlight
                    // colour is therefore used only when show-highlight is "true" and
                    // background-color holds an actual value; otherwise colorBK keeps the current
                    // palette entry 2.
                    if (System.Convert.ToBoolean(Reader.GetAttribute("show-highlight"))
                        && (Reader.GetAttribute("background-color") != null) && (Reader.GetAttribute("background-color") != "") &&
                        (Reader.GetAttribute("background-color") != "inherit"))
                    {
                        colorBK = String2Color(Reader.GetAttribute("background-color"));
                    }

                    bool showBorder = System.Convert.ToBoolean(Reader.GetAttribute("show-border"));

                    // The shared palette LangSelection.clr is swapped for a copy whose entry 2 is
                    // this region's background while the region's children are created. The saved
                    // array is put back after the inner loop.
                    eachColorBK = LangSelection.clr;
                    LangSelection.clr = new[]{LangSelection.clr[0], LangSelection.clr[1],
                        Color.FromArgb(colorBK), LangSelection.clr[3], LangSelection.clr[4]};

                    #region cycle

                    // Reads the children of one region up to its end tag; each supported child
                    // becomes one control at (X, Y) with size W by H.
                    while (Reader.Read())
                    {
                        Reader.MoveToContent();
                        if ((Reader.NodeType == XmlNodeType.EndElement) && (Reader.Name == "region"))
                        {
                            // The matching region end brings recursion back to zero, so only this
                            // inner loop ends and the outer loop looks for the next region.
                            if (--recursion < 0)
                            {
                                return;
                            }
                            break;
                        }
                        // rendering and resultFormat are skipped together with their subtrees and
                        // never reach the branches below.
                        if ((Reader.NodeType == XmlNodeType.Element) && ((Reader.Name == "rendering") || (Reader.Name == "resultFormat")))
                        {
                            Reader.Skip();
                            continue;
                        }
                        #region math

                        // ToLower makes the match case-insensitive; the closing math tag also
                        // matches here and is passed over.
                        if (Reader.Name.ToLower() == "math")
                        {
                            if (Reader.NodeType == XmlNodeType.EndElement)
                            {
                                continue;
                            }

                            // disable-calc defaults to "false" when it is absent or empty, so the
                            // control evaluates unless the attribute says otherwise.
                            string readerGetattr = Reader.GetAttribute("disable-calc");
                            if (string.IsNullOrEmpty(readerGetattr))
                                readerGetattr = "false";

                            Collection<EquImage> images = new Collection<EquImage>();
                            Stack<int> parentId = new Stack<int>();
                            // Depth of the math start tag, kept so the catch block can read
                            // forward to this element's end and resume there.
                            int mathDepth = Reader.Depth;
                            try
                            {
                                // RecurseParse consumes the math subtree from the same reader and
                                // fills images in prefix order, each operator or function followed
                                // by its operands.
                                RecurseParse(images, Reader, parentId);
                                // After PrefixToPostfix reorders the list, the loop walks it from
                                // the end and rewrites only Function entries: names are localized,
                                // and nthroot, derivative and matrix arguments are rearranged in
                                // place.
                                EquImage[] infixes = PrefixToPostfix(images.ToArray());
                                for (int i = infixes.Length - 1; i >= 0; i--)
                                {
                                    if (infixes[i].Type == EquType.Function)
                                    {
                                        int postfix, prefix;

                                        // A log with a single argument is given the name stored at
                                        // FunctionName[25].
                                        if (infixes[i].Text == "log" && infixes[i].ChildCount == 1)
                                        {
                                            infixes[i].Text = LangSelection.FunctionName[25];
                                        }

                                        // Unless Type_ISO is 1, a name equal to an entry of
                                        // TypeWORLD is replaced by the FunctionName entry at the
                                        // same index; FunctionName.Length bounds the index for
                                        // both arrays.
                                        if (LangSelection.Type_ISO != 1)
                                        {
                                            for (int j = 0; j < LangSelection.FunctionName.Length; j++)
                                            {
                                                if (infixes[i].Text == LangSelection.TypeWORLD[j])
                                                {
                                                    infixes[i].Text = LangSelection.FunctionName[j];
                                                }
                                            }
                                        }

                                        if (infixes[i].Text == "Γ")
                                        {
                                            infixes[i].Text = Function.Gamma;
                                        }
                                        else if ((infixes[i].Text == Function.Nthroot) || (infixes[i].Text == Function.Diff))
                                        {
                                            // Localizer returns the argument sequences of the
                                            // function at i and, in postfix, the offset where they
                                            // start. With exactly two arguments, they are written
                                            // back from i - postfix onward, last argument first,
                                            // so the second argument now precedes the first. Any
                                            // other argument count leaves the entry unchanged.
                                            OPZAlg[] args = OPZAlg.Localizer(infixes, i, out postfix);
                                            if (args.Length != 2)
                                            {
                                                continue;
                                            }
                                            for (int j = args.Length - 1; j >= 0; j--)
                                            {
                                                for (int m = 0; m < args[j].arr.Length; m++)
                                                {
                                                    infixes[i - postfix--] = args[j].arr[m];
                                                }
                                            }
                                        }
                                        else if (infixes[i].Text == Function.Mat)
                                        {
                                            // The first two sequences hold the row and column
                                            // counts, which are placed directly before the
                                            // function entry at i - 2 and i - 1. The element
                                            // sequences from index 2 are then written from i -
                                            // prefix onward, read with a stride of cols. For rows
                                            // 2 and cols 3 (eight sequences), the read order is 2,
                                            // 5, 3, 6, 4, 7.
                                            OPZAlg[] matrix = OPZAlg.Localizer(infixes, i, out prefix);
                                            infixes[i - 2] = matrix[0].arr[0];
                                            infixes[i - 1] = matrix[1].arr[0];
                                            int rows = System.Convert.ToInt32(matrix[0].arr[0].Text);
                                            int cols = System.Convert.ToInt32(matrix[1].arr[0].Text);
                                            int j = 2, z = 1;
                                            while (j < matrix.Length)
                                            {
                                                for (int m = 0; m < matrix[j].arr.Length; m++)
                                                {
                                                    infixes[i - prefix--] = matrix[j].arr[m];
                                                }
                                                // Each step jumps cols sequences ahead. Past the
                                                // end, the read restarts one sequence further along
                                                // via z, and once z exceeds cols all passes are done
                                                // and the loop stops.
                                                j += cols;
                                                if (j >= matrix.Length)
                                                {
                                                    j = 2 + z++;
                                                }
                                                if (z > cols)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                // Evaluate is the inverse of disable-calc; size and border come
                                // from the region.
                                MathControl eme = new MathControl
                                                           {
                                                               Evaluate = !System.Convert.ToBoolean(readerGetattr),
                                                               fraction_type = LangSelection.fraction_ISO,
                                                               Size = new Size(W, H),
                                                               Border = showBorder
                                                           };

                                // ElementCreater is called before IMG is assigned, and RePainter
                                // runs last, after both the size and the content are set.
                                ElementCreater(eme, new Point(X, Y), true, false, false, false);
                                eme.IMG = infixes;
                                eme.RePainter();
                            }
                            catch
                            {
                                // Any failure during parsing or rewriting counts as one error. The
                                // reader is then advanced until it is back at the math start
                                // depth, on the math end tag or at end of input, so the next Read
                                // continues after this element.
                                errorsCount++;
                                while (Reader.Depth > mathDepth && Reader.Read())
                                {
                                }
                                continue;
                            }
                        }

                        #endregion

                        #region text

                        else if (Reader.Name.ToLower() == "text")
                        {
                            if (Reader.NodeType == XmlNodeType.EndElement)
                            {
                                continue;
                            }
                            // The text is built from the values of text nodes inside the element;
                            // element nodes have an empty Value and add nothing.
                            string textControl = "";
                            while (Reader.Read())
                            {
                                Reader.MoveToContent();
                                if ((Reader.NodeType == XmlNodeType.EndElement) && (Reader.Name == "text"))
                                {
                                    break;
                                }
                                // A carriage return is added at each p start once some text has
                                // been collected, so the first paragraph gets none;
                                // "<p>a</p><p>b</p>" yields "a\rb".
                                if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name.ToLower() == "p") && (textControl != ""))
                                {
                                    textControl += "\r";
                                }
                                if (!string.IsNullOrEmpty(Reader.Value))
                                {
                                    textControl += Reader.Value;
                                }
                            }
                            TextControl etc = new TextControl
                                                          {
                                                              Size = new Size(W, H),
                                                              Border = showBorder
                                                          };

                            // The control is placed first; its Text is set afterwards and then it
                            // is repainted.
                            ElementCreater(etc, new Point(X, Y), true, false, false, false);
                            etc.Text = textControl;
                            etc.RePainter();
                        }

                        #endregion

                        #region area

                        else if (Reader.Name.ToLower() == "area")
                        {
                            if (Reader.NodeType == XmlNodeType.EndElement)
                            {
                                continue;
                            }

                            // A missing or empty is-collapsed or show-icon value is read as false;
                            // any other value goes through Convert.ToBoolean, which throws on text
                            // other than true or false.
                            string collapsed = Reader.GetAttribute("is-collapsed");
                            string top = Reader.GetAttribute("show-icon");

                            AreaControl par = new AreaControl();
                            // The area bar is 17 units high, and Y moves to H/2 - 17 below the
                            // region top; a collapsed area moves down by another half grid step.
                            Y += H / 2 - 17;
                            if (string.IsNullOrEmpty(collapsed))
                            {
                                par.collapsed = false;
                            }
                            else
                            {
                                par.collapsed = System.Convert.ToBoolean(collapsed);
                                if (par.collapsed)
                                {
                                    Y += gridSize / 2;
                                }
                            }

                            if (string.IsNullOrEmpty(top))
                            {
                                par.top = false;
                            }
                            else
                            {
                                par.top = System.Convert.ToBoolean(top);
                            }

                            // The bar spans the full canvas width regardless of W.
                            par.Size = new Size(CanvasSize.Width, 17);
                            par.Border = showBorder;
                            ElementCreater(par, new Point(X, Grider(Y)), true, false, false, false);
                            // collapsedChanged is subscribed, so later toggling of the bar is
                            // handled by v1_collapsedChanged.
                            par.collapsedChanged += v1_collapsedChanged;
                            par.RePainter();
                            // When show-icon is true, the area's regions are read by a recursive
                            // call on the same reader, which returns at the closing area tag.
                            // Nested regions are offset by this area's Y when it is collapsed,
                            // otherwise by 0. A second, non-collapsed bar is then placed at Y + H,
                            // and yAdd grows by H when the area is collapsed, so everything read
                            // afterwards, here and in callers, moves down.
                            if (par.top)
                            {
                                int triggered = (par.collapsed) ? Y : 0;
                                openerXMCD(Reader, ref errorsCount, ref triggered);
                                AreaControl av = new AreaControl { collapsed = false, top = false };
                                av.Size = new Size(CanvasSize.Width, 17);
                                av.Border = showBorder;
                                ElementCreater(av, new Point(X, Grider(Y + H)), true, false, false, false);
                                av.RePainter();
                                yAdd += ((par.collapsed) ? H : 0);
                                continue;
                            }
                        }

                        #endregion

                        else
                        {
                            // Any other node inside a region counts as an error and is skipped
                            // together with its subtree.
                            errorsCount++;
                            Reader.Skip();
                            continue;
                        }
                    }
                    // Restores the palette saved before the region, so this region's background
                    // does not carry over to the next one.
                    LangSelection.clr = eachColorBK;
                    #endregion
                }
            }
        }

        /// <summary>
        /// Recursive descent over one math subtree that appends EquImage entries to array in prefix
        /// order. parentId holds the indices of open operators, functions and brackets; each
        /// finished operand adds one to the ChildCount of the entry on top. A closing apply,
        /// matrix, define, parens, range or function pops its entry and counts as one operand of
        /// the next entry down. For
        /// "&lt;ml:apply&gt;&lt;ml:plus/&gt;&lt;ml:id&gt;a&lt;/ml:id&gt;&lt;ml:id&gt;b&lt;/ml:id&gt;&lt;/ml:apply&gt;",
        /// the list becomes "+", "a", "b", with "+" having ChildCount 2.
        /// </summary>
        private void RecurseParse(Collection<EquImage> array, XmlTextReader Reader, Stack<int> parentId)
        {
            while (Reader.Read())
            {
                Reader.MoveToContent();
                // A result, symResult or resultFormat element is skipped with its subtree and ends
                // this recursion level, so computed results never enter the list.
                if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "result"))
                {
                    Reader.Skip();
                    return;
                }
                if ((Reader.NodeType == XmlNodeType.Element) && ((Reader.Name == "ml:symResult") || (Reader.Name == "resultFormat")))
                {
                    Reader.Skip();
                    return;
                }
                // Reference, comment and hash elements are skipped whole and add no entry.
                if ((Reader.NodeType == XmlNodeType.Element) &&
                    ((Reader.Name == "originRef") || (Reader.Name == "parentRef") || (Reader.Name == "comment") ||
                     (Reader.Name == "originComment") || (Reader.Name == "contentHash")))
                {
                    Reader.Skip();
                    intoApplyTag = false;
                    continue;
                }
                #region continue

                // intoApplyTag marks that the next ml:id is the applied function's name. It is
                // cleared after the first child is handled, so later ids inside the same apply are
                // operands.
                if ((Reader.NodeType == XmlNodeType.Element) && ((Reader.Name == "ml:apply") || (Reader.Name == "ml:function")))
                {
                    intoApplyTag = true;
                    RecurseParse(array, Reader, parentId);
                    intoApplyTag = false;
                    continue;
                }
                // These containers are descended into without a stack entry of their own, so their
                // content counts toward the current parent.
                if ((Reader.NodeType == XmlNodeType.Element) &&
                    ((Reader.Name == "ml:lambda") || (Reader.Name == "ml:sequence") || (Reader.Name == "ml:eval") ||
                     (Reader.Name == "ml:symEval") || (Reader.Name == "ml:boundVars") || (Reader.Name == "ml:provenance")))
                {
                    RecurseParse(array, Reader, parentId);
                    intoApplyTag = false;
                    continue;
                }
                if ((Reader.NodeType == XmlNodeType.EndElement) &&
                    ((Reader.Name == "ml:apply") || (Reader.Name == "ml:matrix") || (Reader.Name == "ml:define") ||
                     (Reader.Name == "ml:parens") || (Reader.Name == "ml:range") || (Reader.Name == "ml:function")))
                {
                    // The entry this construct pushed is popped, and the whole construct becomes
                    // one operand of the entry below it.
                    parentId.Pop();
                    if (parentId.Count != 0)
                    {
                        array[parentId.Peek()].ChildCount++;
                    }
                    return;
                }
                // These closing tags only end the recursion level; nothing is popped because their
                // start tags pushed nothing.
                if ((Reader.NodeType == XmlNodeType.EndElement) &&
                    ((Reader.Name == "math") || (Reader.Name == "ml:lambda") || (Reader.Name == "ml:sequence") ||
                     (Reader.Name == "ml:boundVars") || (Reader.Name == "ml:provenance")))
                {
                    return;
                }
                // An evaluation turns the collected list into "= expr #": a placeholder operand
                // for the result is appended, and the two-operand operator is inserted at the
                // front of the whole list. symEval below does the same with "—".
                if ((Reader.NodeType == XmlNodeType.EndElement) && (Reader.Name == "ml:eval"))
                {
                    array.Add(new EquImage("#", EquType.Variable, 0));
                    array.InsertInto(0, new EquImage("=", EquType.Operator, 2));
                    return;
                }
                if ((Reader.NodeType == XmlNodeType.EndElement) && (Reader.Name == "ml:symEval"))
                {
                    array.Add(new EquImage("#", EquType.Variable, 0));
                    array.InsertInto(0, new EquImage("—", EquType.Operator, 2));
                    return;
                }

                #endregion

                if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:matrix"))
                {
                    #region matrix

                    // A matrix starts with ChildCount 2 for its row and column counts, stored as
                    // the next two entries from the rows and cols attributes. Each element then
                    // adds one, so a 2 by 3 matrix ends with ChildCount 8.
                    array.Add(new EquImage(Function.Mat, EquType.Function, 2));
                    parentId.Push(array.Count - 1);
                    array.Add(new EquImage(Reader.GetAttribute("rows"), EquType.Variable, 0));
                    array.Add(new EquImage(Reader.GetAttribute("cols"), EquType.Variable, 0));
                    RecurseParse(array, Reader, parentId);

                    #endregion

                    intoApplyTag = false;
                    continue;
                }
                if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:derivative"))
                {
                    #region derivative

                    // The derivative entry is pushed without recursing, so the operands that
                    // follow at this level are counted as its children.
                    array.Add(new EquImage("diff", EquType.Function, 0));
                    parentId.Push(array.Count - 1);

                    #endregion

                    intoApplyTag = false;
                    continue;
                }
                if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:range"))
                {
                    #region range

                    array.Add(new EquImage("range", EquType.Function, 0));
                    parentId.Push(array.Count - 1);
                    RecurseParse(array, Reader, parentId);

                    #endregion

                    intoApplyTag = false;
                    continue;
                }
                if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:define"))
                {
                    #region define

                    // A definition becomes the "←" operator; its operands are counted as they are
                    // read inside the recursion.
                    array.Add(new EquImage("←", EquType.Operator, 0));
                    parentId.Push(array.Count - 1);
                    RecurseParse(array, Reader, parentId);

                    #endregion

                    intoApplyTag = false;
                    continue;
                }
                if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:parens"))
                {
                    #region parens

                    // Parentheses become an "(" Bracket entry whose ChildCount counts the enclosed
                    // operands.
                    array.Add(new EquImage("(", EquType.Bracket, 0));
                    parentId.Push(array.Count - 1);
                    RecurseParse(array, Reader, parentId);

                    #endregion

                    intoApplyTag = false;
                    continue;
                }
                if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:real"))
                {
                    #region real

                    // The first Read moves onto the number text; the Read after the value moves
                    // onto the closing ml:real tag, so the loop's next Read leaves the element.
                    Reader.Read();
                    Reader.MoveToContent();
                    // A negative value becomes a unary "-" with one operand, followed by the
                    // magnitude. Both '.' and ',' become LangSelection.sep, so "-2.5" with sep ','
                    // gives "-" and "2,5". The parent gains one operand in either case.
                    if (Reader.Value.StartsWith("-"))
                    {
                        array.Add(new EquImage("-", EquType.Operator, 1));
                    }
                    array.Add(new EquImage(Reader.Value.TrimStart(new Char[] { '-' })
                        .Replace('.', LangSelection.sep)
                        .Replace(',', LangSelection.sep), EquType.Variable, 0));

                    if (parentId.Count != 0)
                    {
                        array[parentId.Peek()].ChildCount++;
                    }

                    Reader.Read();
                    Reader.MoveToContent();

                    #endregion

                    intoApplyTag = false;
                    continue;
                }
                if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:imag"))
                {
                    #region imag

                    Reader.Read();
                    Reader.MoveToContent();
                    // A magnitude of 1 becomes "i"; any other becomes "*" with two operands, the
                    // magnitude and "i", so "-3" gives "-", "*", "3", "i". The whole value counts
                    // as one operand of the parent.
                    string readerVal = Reader.Value;
                    if (readerVal.StartsWith("-"))
                    {
                        array.Add(new EquImage("-", EquType.Operator, 1));
                    }
                    readerVal = Reader.Value.TrimStart(new Char[] { '-' });
                    if (readerVal == "1")
                    {
                        array.Add(new EquImage("i", EquType.Variable, 0));
                    }
                    else
                    {
                        array.Add(new EquImage("*", EquType.Operator, 2));
                        array.Add(new EquImage(readerVal.TrimStart(new Char[] { '-' }).Replace('.', LangSelection.sep).Replace(',', LangSelection.sep), EquType.Variable, 0));
                        array.Add(new EquImage("i", EquType.Variable, 0));
                    }

                    if (parentId.Count != 0)
                    {
                        array[parentId.Peek()].ChildCount += 1;
                    }

                    Reader.Read();
                    Reader.MoveToContent();

                    #endregion

                    intoApplyTag = false;
                    continue;
                }
                if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:placeholder"))
                {
                    #region placeholder

                    // A placeholder becomes a "#" variable counted as one operand.
                    array.Add(new EquImage("#", EquType.Variable, 0));
                    if (parentId.Count != 0)
                    {
                        array[parentId.Peek()].ChildCount += 1;
                    }

                    #endregion

                    intoApplyTag = false;
                    continue;
                }
                if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:id"))
                {
                    #region id

                    // The reader moves onto the identifier text and then past it. Outside an apply
                    // head, the id is an operand: it is counted but not pushed. As the head of an
                    // apply, it becomes a Function entry that falls through to the push below, so
                    // the apply's later operands count toward it.
                    Reader.Read();
                    array.Add(!intoApplyTag ? new EquImage(Reader.Value, EquType.Variable, 0) : new EquImage(Reader.Value, EquType.Function, 0));
                    Reader.Read();
                    if (!intoApplyTag)
                    {
                        if (parentId.Count != 0)
                        {
                            array[parentId.Peek()].ChildCount += 1;
                        }
                        continue;
                    }
                    #endregion
                }
                else if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:unknownOp"))
                {
                    // The operators and functions in this chain are added with ChildCount 0 and
                    // pushed after the chain, so the operands that follow within the same apply
                    // are counted on them.
                    array.Add(new EquImage("$", EquType.Operator, 0));
                }
                else if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:equal"))
                {
                    array.Add(new EquImage("≡", EquType.Operator, 0));
                }
                else if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:lessThan"))
                {
                    array.Add(new EquImage("<", EquType.Operator, 0));
                }
                else if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:greaterThan"))
                {
                    array.Add(new EquImage(">", EquType.Operator, 0));
                }
                else if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:lessOrEqual"))
                {
                    array.Add(new EquImage("≤", EquType.Operator, 0));
                }
                else if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:greaterOrEqual"))
                {
                    array.Add(new EquImage("≥", EquType.Operator, 0));
                }
                else if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:notEqual"))
                {
                    array.Add(new EquImage("≠", EquType.Operator, 0));
                }
                else if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:not"))
                {
                    array.Add(new EquImage("~", EquType.Operator, 0));
                }
                else if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:and"))
                {
                    array.Add(new EquImage("&", EquType.Operator, 0));
                }
                else if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:or"))
                {
                    array.Add(new EquImage("|", EquType.Operator, 0));
                }
                else if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:xor"))
                {
                    array.Add(new EquImage("¤", EquType.Operator, 0));
                }
                else if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:factorial"))
                {
                    array.Add(new EquImage("!", EquType.Operator, 0));
                }
                else if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:plus"))
                {
                    array.Add(new EquImage("+", EquType.Operator, 0));
                }
                else if ((Reader.NodeType == XmlNodeType.Element) && ((Reader.Name == "ml:minus") || (Reader.Name == "ml:neg")))
                {
                    array.Add(new EquImage("-", EquType.Operator, 0));
                }
                else if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:mult"))
                {
                    array.Add(new EquImage("*", EquType.Operator, 0));
                }
                else if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:div"))
                {
                    array.Add(new EquImage("/", EquType.Operator, 0));
                }
                else if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:pow"))
                {
                    array.Add(new EquImage("^", EquType.Operator, 0));
                }
                else if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:crossProduct"))
                {
                    array.Add(new EquImage("†", EquType.Operator, 0));
                }
                else if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:absval"))
                {
                    array.Add(new EquImage(Function.Abs, EquType.Function, 0));
                }
                else if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:sqrt"))
                {
                    array.Add(new EquImage(Function.Sqrt, EquType.Function, 0));
                }
                else if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:nthRoot"))
                {
                    array.Add(new EquImage(Function.Nthroot, EquType.Function, 0));
                }
                else if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:transpose"))
                {
                    array.Add(new EquImage(Function.Transpose, EquType.Function, 0));
                }
                else if ((Reader.NodeType == XmlNodeType.Element) && (Reader.Name == "ml:determinant"))
                {
                    array.Add(new EquImage(Function.Det, EquType.Function, 0));
                }
                else
                {
                    // An element not handled above aborts the whole math parse; the exception
                    // reaches the catch in openerXMCD, which counts the error and skips the math
                    // element.
                    intoApplyTag = false;
                    throw new NotSupportedException();
                }
                // Pushing makes this entry the parent of the operands read next; clearing
                // intoApplyTag means only the first child of an apply is treated as its head.
                parentId.Push(array.Count - 1);
                intoApplyTag = false;
            }
        }

        /// <summary>
        /// Creates or overwrites fileName and writes the canvas through the stream overload of
        /// SaveToXMCD. On success, edited is set to UnReDoPoint. A false result from the overload
        /// returns false, and any exception is shown in a message box and also returns false.
        /// FileMode.Create replaces an existing file before writing starts, and the wait cursor is
        /// reset in finally on every path.
        /// </summary>
        public bool SaveToXMCD(string fileName)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                using (FileStream fileStream = new FileStream(fileName, FileMode.Create))
                {
                    if (SaveToXMCD(fileStream))
                        edited = UnReDoPoint;
                    else
                        return false;
                }
                return true;
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message, LangSelection.FTitle);
                return false;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
        //Create attribute of xml node
        private System.Xml.XmlAttribute CreateXMLAttribute(string name, string value, System.Xml.XmlDocument doc, System.Xml.XmlNode node)
        {
            // The attribute is created by doc, so doc must be the document that owns node; Append
            // replaces any existing attribute of the same name on node.
            System.Xml.XmlAttribute attr = doc.CreateAttribute(name);
            attr.Value = value;
            node.Attributes.Append(attr);
            return attr;
        }
    }
}

/*
 * Applies one keystroke or command string to the formula held in terms and moves the caret and
 * selection to match. The insertion code keeps each operator's or function's operands in front of
 * it: a matrix, for example, is its cells, then its row and column counts, then the Mat term.
 * Cursor moves use FindParent and FirstElement to walk this layout. watch holds the current term
 * index and a caret offset into that term's text. sel holds a selection range, with -1 meaning
 * none. Calculation, cursor, space, Delete and Backspace commands return early; other input
 * becomes a Term that is placed relative to the current term according to its type.
 */
using System;
using System.Collections.Generic;
using TalviMex.Manager;

namespace TalviMex.Control
{
    public partial class MathControl : CommonControl
    {
        /// <summary>
        /// Takes one input string and applies it at the caret held in watch. The input is either a
        /// typed character or text, or a command name such as LEFT, SRIGHT, DELETE or BACK. Each
        /// path either returns after its own edit or goes on to build termempty and insert it. The
        /// method calls itself only through the Backspace it runs when typing over a selection.
        /// </summary>
        void InsertManager(string value)
        {
            // The try exists for its finally block, which undoes the unit-name caret shift on
            // every exit, including the many early returns below.
            try {
                // Outside a text name, as IsTextName reports for the current term and caret, any
                // value containing "@" or "?" is ignored. These characters can therefore only be
                // typed inside such names.
                if (!IsTextName(terms[watch[0]].Text, watch[1]))
                    if (value.IndexOf("@") != -1 || value.IndexOf("?") != -1)
                        return;

                // For a unit name longer than one character, the caret offset is moved one place
                // right for the whole call, and the finally block moves it back. Code that calls
                // InsertManager again from inside this method must undo the shift first, because
                // the nested call applies it once more.
                if (IsUnitName(terms[watch[0]].Text) && terms[watch[0]].Text.Length > 1)
                    ++watch[1];

                // Rejects an empty value or an out-of-range current index. Outside text names it
                // also discards ")", "{" and "}". The index check follows reads of terms[watch[0]]
                // above, so callers must keep watch[0] in range.
                if ((watch[0] < 0 || watch[0] >= terms.Length || value == "")
                    || (!IsTextName(terms[watch[0]].Text, watch[1]) && (value == ")" || value == "{" || value == "}")))
                    return;
                // Outside text names ":" is rewritten to "←". The new value then goes through the
                // same operator and operand classification as any other value.
                if (!IsTextName(terms[watch[0]].Text, watch[1]) && (value == ":"))
                    value = "←";
                // A double quote is accepted only when the current term is the "#" placeholder;
                // the operand code below turns it into a pair of quotes.
                if (value == "\"" && terms[watch[0]].Text != "#")
                    return;

                // hashterm is the template for the "#" placeholder operand that marks an empty
                // slot. Each insertion below builds a fresh Term from it with new Term(hashterm).
                Term hashterm = new Term("#", TermType.Operand, 0);
                // strte is the text handed to UndoRedoManager, so it is always set together with
                // kt.
                string strte = "";
                CalculateType kt;

                // Enter, "=" and "—" request a calculation: "=" gives Numeric, "—" gives Symbolic
                // and "\r" gives Ending. Any rename in progress is ended first. NeedToCalculate
                // then runs before the undo entry is recorded, and nothing is inserted into terms.
                if (value == "\r" || value == "=" || value == "—")
                {
                    if (rename)
                        StopRename();

                    strte = "CalculateType.Numeric"; kt = CalculateType.Numeric;
                    if (value == "—") { strte = "CalculateType.Symbolic"; kt = CalculateType.Symbolic; }
                    else if (value == "\r") { strte = "CalculateType.Ending"; kt = CalculateType.Ending; }

                    NeedToCalculate(kt, null);
                    UndoRedoManager(strte);
                    // After this branch, the else-if chain turns "\\", "[" and "]" typed outside
                    // text names into the names of Function.Sqrt, Function.El and Function.Line
                    // followed by "(". These fall through to the function-building code further
                    // down. The cursor and editing commands that follow each return on their own.
                    return;
                }
                else if (!IsTextName(terms[watch[0]].Text, watch[1]) && value == "\\")
                    value = Function.Sqrt + "(";
                else if (!IsTextName(terms[watch[0]].Text, watch[1]) && value == "[")
                    value = Function.El + "(";
                else if (!IsTextName(terms[watch[0]].Text, watch[1]) && value == "]")
                    value = Function.Line + "(";
                else if (value == "LEFT" || value == "CLEFT" || value == "SLEFT" || value == "UP")
                {
                    #region Left Selecters & Up

                    // Undoes the entry shift for a multi-character unit whose caret now sits at
                    // offset 0. The cursor logic below then sees -1, the position before the first
                    // character, as it would for any other term.
                    if (this.mem[this.watch[0]].IsUnit && this.terms[this.watch[0]].Text.Length > 1 && this.watch[1] == 0)
                        this.watch[1] -= 1;

                    // SLEFT with no selection starts one that covers only the current term, and
                    // calls Selecter on that range before the caret moves.
                    if (value == "SLEFT")//SLeft Selecter
                    {
                        if (this.sel[0] == -1 || this.sel[1] == -1)
                        {
                            this.sel[0] = this.watch[0];
                            this.sel[1] = this.watch[0];
                            Selecter();
                        }
                     }
                    else if (this.sel[0] != -1)
                    {
                        // LEFT, CLEFT or UP while a selection exists only collapses it. The caret
                        // goes to the selection start at offset -1, or stays where it is if it is
                        // already further right, and both sel entries are reset to -1.
                        if (this.watch[0] < this.sel[0])
                            this.watch[0] = this.sel[0];
                        this.watch[1] = -1;
                        this.sel[0] = this.sel[1] = -1;

                        return;
                    }

                    // The caret is inside the current term's text. In an operand, or in a common
                    // function name short of its end, CLEFT jumps to -1 and LEFT or UP moves one
                    // character left. Any other term is left by walking back through the terms.
                    if (this.watch[1] > -1)
                    {
                        if (this.terms[watch[0]].Type == TermType.Operand || (IsCommonFunction(watch[0]) && this.watch[1] != this.terms[watch[0]].Text.Length))
                        {
                            if (value == "CLEFT")
                                this.watch[1] = -1;
                            else
                                this.watch[1] -= 1;
                        }
                        else
                        {
                            int firstel;
                            // Walks back from the last pm entry of mem[watch[0]] and stops at the
                            // first index whose FindParent result is not a Mat, Sys or Line term
                            // one or two places after it. Those two places hold the row and column
                            // counts that the insertion code puts directly before such terms, so
                            // the cursor skips them. Example: with a Mat term at 10, indices 9 and
                            // 8 are skipped and 7 is taken.
                            for (int i = this.mem[this.watch[0]].pm[this.mem[this.watch[0]].pm.Length - 1]; i >= 0; i--)
                            {
                                firstel = FindParent(i);
                                if (firstel - i > 2 || (!(this.terms[firstel].Text == Function.Mat) && !(this.terms[firstel].Text == Function.Sys) && !(this.terms[firstel].Text == Function.Line)))
                                {
                                    this.watch[0] = i;
                                    // The caret lands at the end of the new term: Text.Length - 1
                                    // for an operand, Text.Length for a function, and 0 for
                                    // operators and parentheses. The same three-way rule recurs
                                    // throughout this method.
                                    if (this.terms[this.watch[0]].Type == TermType.Operand) { this.watch[1] = this.terms[this.watch[0]].Text.Length - 1; break; }
                                    if (this.terms[this.watch[0]].Type == TermType.Function) { this.watch[1] = this.terms[this.watch[0]].Text.Length; break; }
                                    this.watch[1] = 0;
                                    break;
                                }
                            }
                        }

                        // With SLEFT, the selection start follows the caret. After Selecter runs,
                        // the caret is pulled forward to sel[0] if that lies further right, and
                        // the offset becomes -1.
                        if (value == "SLEFT")
                        {
                            this.sel[0] = this.watch[0];
                            Selecter();
                            if (this.sel[0] > this.watch[0])
                                this.watch[0] = this.sel[0];
                            this.watch[1] = -1;
                        }

                        return;
                    }

                    // From here on the caret is at offset -1. The term before first becomes the
                    // new caret term. For a non-operand, first is replaced by
                    // FirstElement(watch[0]), so the whole block ending at this term is stepped
                    // over.
                    int first = this.watch[0];
                    if (this.terms[this.watch[0]].Type != TermType.Operand)
                    {
                        // When this term's FirstElement equals its parent's FirstElement, nothing
                        // of the parent lies to its left. The caret therefore climbs to the parent
                        // instead of moving into a preceding block. A common function parent gets
                        // the caret on the last character of its name, and SLEFT makes the
                        // selection start follow.
                        if (FirstElement(FindParent(this.watch[0])) == FirstElement(this.watch[0]))
                        {
                            int index = this.watch[0];
                            this.watch[0] = FindParent(this.watch[0]);
                            if (value == "SLEFT")
                            {
                                this.sel[0] = this.watch[0];
                                Selecter();
                                if (this.sel[0] > this.watch[0])
                                    this.watch[0] = this.sel[0];
                                this.watch[1] = -1;
                            }
                            else
                            {
                                if (index != this.watch[0] && IsCommonFunction(this.watch[0]))
                                    this.watch[1] = this.terms[this.watch[0]].Text.Length - 1;
                            }
                            return;
                        }

                        first = FirstElement(this.watch[0]);
                    }
                    else if (FirstElement(FindParent(this.watch[0])) == this.watch[0])
                    {
                        this.watch[0] = FindParent(this.watch[0]);

                        if (IsCommonFunction(this.watch[0]))
                            this.watch[1] = this.terms[this.watch[0]].Text.Length - 1;
                        else
                            this.watch[1] = -1;

                        if (value == "SLEFT")
                        {
                            this.sel[0] = this.watch[0];
                            Selecter();
                            if (this.sel[0] > this.watch[0])
                                this.watch[0] = this.sel[0];
                            this.watch[1] = -1;
                        }

                        return;
                    }

                    // Otherwise the caret moves to the term just before first, placed at that
                    // term's end by the three-way rule. Example: an operand at 5 whose block
                    // starts at 5 moves the caret to term 4.
                    if (first > -1)
                    {
                        this.watch[0] = first - 1;

                        if (this.terms[this.watch[0]].Type == TermType.Operand)
                            this.watch[1] = this.terms[this.watch[0]].Text.Length - 1;
                        else if (this.terms[this.watch[0]].Type == TermType.Function)
                            this.watch[1] = this.terms[this.watch[0]].Text.Length;
                        else
                            this.watch[1] = 0;
                    }

                    // SLEFT extends sel[0] to the new caret term in the same way as the branches
                    // above.
                    if (value == "SLEFT")
                    {
                        this.sel[0] = this.watch[0];
                        Selecter();
                        if (this.sel[0] > this.watch[0])
                            this.watch[0] = this.sel[0];
                        this.watch[1] = -1;
                    }

                    #endregion

                    return;
                }
                else if (value == "RIGHT" || value == "CRIGHT" || value == "SRIGHT" || value == "DOWN")
                {
                    #region Right Selecters & Down

                    // SRIGHT with no selection starts one on the current term, mirroring SLEFT.
                    if (value == "SRIGHT")//SRight Selecter
                    {
                        if (this.sel[0] == -1 || this.sel[1] == -1)
                        {
                            this.sel[0] = this.watch[0];
                            this.sel[1] = this.watch[0];
                            Selecter();
                        }
                    }
                    else if (this.sel[1] != -1)
                    {
                        // RIGHT, CRIGHT or DOWN with a selection collapses it to its end. The
                        // caret goes to sel[1], placed at that term's end by the three-way rule,
                        // and sel is cleared.
                        this.watch[0] = this.sel[1];
                        if (this.terms[watch[0]].Type == TermType.Operand) this.watch[1] = this.terms[this.watch[0]].Text.Length - 1;
                        else if (this.terms[watch[0]].Type == TermType.Function) this.watch[1] = this.terms[this.watch[0]].Text.Length;
                        else this.watch[1] = 0;

                        this.sel[0] = this.sel[1] = -1;

                        return;
                    }

                    // rword starts as the current index. In the branches below it may become the
                    // FirstElement value used to find related terms.
                    int rword = this.watch[0];
                    // The caret is before the last character. In an operand or a common function
                    // name, CRIGHT jumps to the last character and RIGHT or DOWN moves one
                    // character right, then the method returns.
                    if (this.watch[1] < this.terms[this.watch[0]].Text.Length - 1)
                    {
                        if (this.terms[this.watch[0]].Type == TermType.Operand || IsCommonFunction(this.watch[0]))
                        {
                            if (value == "CRIGHT")
                                this.watch[1] = this.terms[this.watch[0]].Text.Length - 1;
                            else
                                this.watch[1] += 1;

                            return;
                        }
                        // For other terms with a non-zero offset, the nearest preceding index
                        // whose FirstElement equals that of the current term becomes current,
                        // keeping the offset. If none matches, the caret goes on to leave the
                        // block below.
                        if (this.watch[1] != 0)
                        {
                            rword = FirstElement(this.watch[0]);
                            for (int j = this.watch[0] - 1; j >= 0; j--)
                            {
                                if (rword == FirstElement(j))
                                {
                                    this.watch[0] = j;
                                    return;
                                }
                            }
                        }
                    }

                    int len = this.terms.Length;
                    // When a function's caret is on its name's last character, the same backward
                    // search picks the nearest preceding term with the same FirstElement and sets
                    // the offset to -1.
                    if (this.terms[this.watch[0]].Type == TermType.Function && this.watch[1] == this.terms[this.watch[0]].Text.Length - 1)
                    {
                        rword = FirstElement(this.watch[0]);
                        for (int k = this.watch[0] - 1; k >= 0; k--)
                        {
                            if (rword == FirstElement(k))
                            {
                                this.watch[0] = k;
                                this.watch[1] = -1;
                                return;
                            }
                        }
                    }
                    else if (rword + 1 < len)
                    {
                        int parent = FindParent(rword);
                        int i;
                        // To the right of anything under a "—" or "=" term, the caret jumps to the
                        // term after that relation term, at offset -1.
                        if ((this.terms[parent].Text == "—" || this.terms[parent].Text == "=") && this.terms.Length > parent + 1)
                        {
                            this.watch[0] = parent + 1;
                            this.watch[1] = -1;
                        }
                        else if (parent - (rword + 1) == 0 || (parent - (rword + 1) <= 2 && (terms[parent].Text == Function.Mat || terms[parent].Text == Function.Sys || terms[parent].Text == Function.Line)))
                        {
                            // The parent becomes current when rword is directly before it. It also
                            // does when only the row and column counts of a Mat, Sys or Line
                            // parent lie in between. Example: rword 7 with a Mat parent at 10
                            // gives 10 - 8 = 2, so the counts at 8 and 9 are skipped. The caret
                            // goes to the end of a function, or to 0 for other types.
                            this.watch[0] = parent;
                            if (this.terms[this.watch[0]].Type == TermType.Function) this.watch[1] = this.terms[this.watch[0]].Text.Length;
                            else this.watch[1] = 0;
                        }
                        else
                        {
                            // Otherwise the next sibling is searched for. Scanning down from the
                            // parent, the first i whose parent's FirstElement equals rword + 1
                            // becomes the caret term at offset -1. With SRIGHT the selection end
                            // follows and the caret is clamped to sel[1]. If nothing matches, the
                            // caret moves to rword + 1.
                            this.watch[1] = -1;
                            for (i = parent; i >= rword + 1; i--)
                                if (rword + 1 == FirstElement(FindParent(i)))
                                {
                                    this.watch[0] = FindParent(i);
                                    if (value == "SRIGHT")
                                    {
                                        this.sel[1] = this.watch[0];
                                        Selecter();
                                        if (this.sel[1] < this.watch[0])
                                            this.watch[0] = this.sel[1];
                                        if (this.terms[watch[0]].Type == TermType.Operand) this.watch[1] = this.terms[this.watch[0]].Text.Length - 1;
                                        else this.watch[1] = 0;
                                    }
                                    return;
                                }
                            this.watch[0] = rword + 1;
                        }

                    }

                    // SRIGHT extends sel[1] to the new caret term and pulls the caret back to
                    // sel[1] if Selecter left that smaller. The caret is then placed at the end of
                    // an operand, or at 0 for other terms.
                    if (value == "SRIGHT")
                    {
                        this.sel[1] = this.watch[0];
                        Selecter();
                        if (this.sel[1] < this.watch[0])
                            this.watch[0] = this.sel[1];
                        if (this.terms[watch[0]].Type == TermType.Operand) this.watch[1] = this.terms[this.watch[0]].Text.Length - 1;
                        else this.watch[1] = 0;
                    }
                    #endregion
                    return;
                }
                else if (!IsTextName(terms[watch[0]].Text, watch[1]) && value == " ")
                {
                    // Space outside text names clears any selection and jumps the caret to the
                    // next operator, function or "(" term. A function caret that is neither at -1
                    // nor at the name's end is first moved to the end.
                    sel[0] = sel[1] = -1;
                    if (this.watch[1] != -1 && this.watch[1] != this.terms[watch[0]].Text.Length && this.terms[watch[0]].Type == TermType.Function)
                    {
                        this.watch[1] = this.terms[watch[0]].Text.Length;
                    }
                    else
                    {
                        // Other offsets above 0 are reset to 0. When the current term is the last
                        // one, watch[0] is set to 0, so the forward scan starts again from index
                        // 1.
                        if (this.watch[1] > 0)
                            this.watch[1] = 0;
                        if (this.watch[0] + 1 >= this.terms.Length)
                            this.watch[0] = 0;
                    }

                    // The scan keeps offset -1 if the caret already had it. Otherwise the found
                    // term gets its end offset if it is a function, or 0. If no such term follows,
                    // nothing else changes.
                    for (int i = this.watch[0] + 1; i < this.terms.Length; i++)
                    {
                        if (this.terms[i].Type == TermType.Operator || this.terms[i].Type == TermType.Function || this.terms[i].Type == TermType.OpenPar)
                        {
                            this.watch[0] = i;
                            if (this.watch[1] == -1) break;
                            if (this.terms[watch[0]].Type == TermType.Function) this.watch[1] = this.terms[this.watch[0]].Text.Length;
                            else this.watch[1] = 0;
                            break;
                        }
                    }
                    return;
                }
                else if (value == "DELETE")
                {
                    #region Delete
                    // With a selection, Delete replaces it with one "#" placeholder. A single
                    // selected term is relabelled in place; a range from sel[0] to sel[1] is cut
                    // out of a copied array.
                    if (this.sel[0] != -1 && this.sel[1] != -1)
                    {
                        if (this.sel[0] == this.sel[1])
                        {
                            terms[sel[0]].Text = "#";
                            watch[1] = 0;
                        }
                        else if (sel[0] != sel[1])
                        {
                            // The new array is shorter by sel[1] - sel[0], because the sel[1] -
                            // sel[0] + 1 selected terms become one placeholder. Example: 10 terms
                            // with sel 3..5 give 8 terms: 0..2, the new "#" at 3 where the caret
                            // goes, then the old 6..9.
                            Term[] temp = new Term[terms.Length - (sel[1] - sel[0])];
                            int x;
                            for (x = 0; x < sel[0]; x++)
                                temp[x] = terms[x];
                            this.watch[0] = x;
                            this.watch[1] = 0;
                            temp[x++] = new Term(hashterm);
                            for (int i = sel[1] + 1; x < temp.Length; i++)
                            {
                                temp[x] = terms[i];
                                x++;
                            }
                            this.terms = temp;
                        }

                        this.sel[0] = this.sel[1] = -1;

                        // ActiveStateChanger(false) is called after each edit in this region; the
                        // cursor-only branches above do not call it.
                        ActiveStateChanger(false);
                    }
                    else if (this.terms[watch[0]].Type == TermType.Operand)
                    {
                        // Without a selection, Delete removes the character after the caret, at
                        // index watch[1] + 1, so nothing happens when the caret is on the last
                        // character. A one-character operand becomes "#" rather than an empty
                        // string. Example: "abc" with the caret at 0 becomes "ac".
                        if (this.watch[1] < this.terms[this.watch[0]].Text.Length - 1)
                        {
                            if (this.terms[watch[0]].Text.Length == 1)
                                SetTermText(watch[0], "#");
                            else if (this.terms[watch[0]].Text[this.watch[1] + 1] == '\"')
                            {
                                // If the character after the caret is a double quote, the whole
                                // operand is selected and the caret is put past its end instead of
                                // deleting the quote.
                                this.sel[0] = this.sel[1] = this.watch[0];
                                this.watch[1] = this.terms[watch[0]].Text.Length;
                            }
                            else
                                SetTermText(watch[0], this.terms[this.watch[0]].Text.Remove(this.watch[1] + 1, 1));
                        }

                        ActiveStateChanger(false);
                        // The suggestion list request is made with the index of the term just
                        // edited.
                        RequestShowAvailableTermsList(this.watch[0]);
                    }
                    else if (this.terms[watch[0]].Type == TermType.Function
                             && this.watch[1] < this.terms[this.watch[0]].Text.Length - 1
                             && IsCommonFunction(this.watch[0]))
                    {
                        // In a common function name, Delete works the same way, except for a
                        // one-character name. Such a name becomes a "(" term when the function has
                        // one child, and "#" otherwise, so the number of terms stays the same.
                        if (this.terms[watch[0]].Text.Length == 1)
                        {
                            if (this.terms[watch[0]].ChildCount == 1)
                                SetTermText(watch[0], "(", TermType.OpenPar);
                            else
                                SetTermText(watch[0], "#");
                        }
                        else
                            SetTermText(watch[0], this.terms[this.watch[0]].Text.Remove(this.watch[1] + 1, 1));

                        ActiveStateChanger(false);
                        RequestShowAvailableTermsList(this.watch[0]);
                    }

                    return;
                    #endregion
                }
                else if (value == "\b" || value == "BACK")
                {
                    #region Backspace
                    // Backspace with a selection mirrors Delete. The difference is that a single
                    // selected term is reset to "#" only when it is an operand; any other single
                    // selection is just cleared.
                    if (this.sel[0] != -1 && this.sel[1] != -1)
                    {
                        if (this.sel[0] == this.sel[1] && this.terms[sel[0]].Type == TermType.Operand)
                        {
                            terms[sel[0]].Text = "#";
                            watch[1] = 0;
                        }
                        else if (this.sel[0] != this.sel[1])
                        {
                            // This is the same shrinking copy as for Delete: the range collapses
                            // to one placeholder, and the caret lands on it.
                            Term[] temp = new Term[terms.Length - (sel[1] - sel[0])];
                            int x;
                            for (x = 0; x < sel[0]; x++)
                                temp[x] = terms[x];
                            this.watch[0] = x;
                            this.watch[1] = 0;
                            temp[x++] = new Term(hashterm);
                            for (int i = sel[1] + 1; x < temp.Length; i++)
                            {
                                temp[x] = terms[i];
                                x++;
                            }
                            this.terms = temp;
                        }

                        this.sel[0] = this.sel[1] = -1;

                        ActiveStateChanger(false);
                    }
                    else if (this.watch[1] == -1)
                    {
                        // With the caret at -1, Backspace works on the structure rather than on
                        // text. fct scans the terms after the caret for the first one that matches
                        // one of three cases, and the loop stops at that term.
                        int fct;
                        for (fct = this.watch[0] + 1; fct < this.terms.Length; fct++)
                        {
                            // Case one is a binary operator whose caret term lies between
                            // FirstElement of its pm[1] entry and the operator itself. A first
                            // Backspace only relabels the operator "$". A following operator key
                            // overwrites that mark in the operator code below.
                            if (this.terms[fct].Type == TermType.Operator && this.terms[fct].ChildCount == 2
                                && this.watch[0] <= fct && this.watch[0] >= FirstElement(this.mem[fct].pm[1]))
                            {
                                if (this.terms[fct].Text != "$")
                                {
                                    this.terms[fct].Text = "$";
                                    break;
                                }

                                // A second Backspace on a "$" whose pm[0] block starts at fct - 2
                                // joins the term at pm[0] and the term after it into one operand,
                                // dropping "#" texts. Example: "ab", "cd", "$" become "abcd" with
                                // the caret at offset 3, while two placeholders give "#".
                                if (FirstElement(this.mem[fct].pm[0]) == fct - 2)
                                {
                                    Term[] temp2 = new Term[terms.Length - 2];
                                    int x;
                                    for (x = 0; x < this.mem[fct].pm[0]; x++)
                                        temp2[x] = terms[x];

                                    this.watch[0] = x;
                                    string rwanstr;
                                    rwanstr = (this.terms[watch[0]].Text != "#" ? terms[watch[0]].Text : "") +
                                              (this.terms[watch[0] + 1].Text != "#" ? this.terms[watch[0] + 1].Text : "");
                                    temp2[x++] = (rwanstr != "" ? new Term(rwanstr, TermType.Operand, 0) : new Term(hashterm));
                                    watch[1] = temp2[x - 1].Text.Length - 1;
                                    // The remaining terms shift left by two, since three terms
                                    // became one.
                                    for (; x < temp2.Length; x++)
                                        temp2[x] = this.terms[x + 2];

                                    this.terms = temp2;
                                }
                                else if (this.terms[this.watch[0]].Text == "#")
                                {
                                    // Otherwise, if the caret term is "#", that term and the one
                                    // after it are removed. The caret moves to the end of the
                                    // preceding term by the three-way rule. If neither condition
                                    // holds, this Backspace changes nothing.
                                    Term[] temp2 = new Term[terms.Length - 2];
                                    int x;
                                    for (x = 0; x < this.watch[0]; x++)
                                        temp2[x] = terms[x];

                                    this.watch[0] = x - 1;
                                    if (temp2[this.watch[0]].Type == TermType.Operand) { this.watch[1] = temp2[this.watch[0]].Text.Length - 1; }
                                    else if (temp2[this.watch[0]].Type == TermType.Function) { this.watch[1] = temp2[this.watch[0]].Text.Length; }
                                    else this.watch[1] = 0;

                                    for (; x < temp2.Length; x++)
                                        temp2[x] = this.terms[x + 2];

                                    this.terms = temp2;
                                }

                                break;
                            }
                            else if (IsCommonFunction(fct) &&
                                     this.terms[fct].Type == TermType.Function &&
                                     FirstElement(fct) <= this.watch[0] && this.terms[this.watch[0]].Type == TermType.Operand &&
                                     this.terms[this.watch[0]].Text == "#")
                            {
                                // Case two is a common function whose block reaches back to the
                                // caret term, which is a "#" placeholder. The placeholder is
                                // removed, the array shrinks by one, and the function's ChildCount
                                // drops by one.
                                Term[] temp3 = new Term[terms.Length - 1];

                                if (this.mem[fct].pm[0] == this.watch[0])
                                {
                                    // When the placeholder is the pm[0] entry of mem[fct] and the
                                    // function has one child, the function term's Type becomes
                                    // Operand, so its name remains as a plain operand. The caret
                                    // stays at the same index, now holding the following term, at
                                    // that term's last character.
                                    if (this.terms[fct].ChildCount == 1)
                                    {
                                        int x;
                                        for (x = 0; x < this.watch[0]; x++)
                                            temp3[x] = terms[x];

                                        watch[1] = terms[watch[0] + 1].Text.Length - 1;

                                        for (; x < temp3.Length; x++)
                                            temp3[x] = this.terms[x + 1];

                                        this.terms[fct].Type = TermType.Operand;
                                    }
                                    else
                                    {
                                        // With more children, the caret also stays at the same
                                        // index, now the next term, and is placed at its end by
                                        // the three-way rule.
                                        int x;
                                        for (x = 0; x < this.watch[0]; x++)
                                            temp3[x] = terms[x];

                                        if (terms[this.watch[0] + 1].Type == TermType.Operand) watch[1] = terms[watch[0] + 1].Text.Length - 1;
                                        else if (terms[this.watch[0] + 1].Type == TermType.Function) watch[1] = terms[watch[0] + 1].Text.Length;
                                        else watch[1] = 0;

                                        for (; x < temp3.Length; x++)
                                            temp3[x] = terms[x + 1];
                                    }
                                }
                                else
                                {
                                    // For a placeholder that is not the pm[0] entry, the caret
                                    // moves back to the end of the preceding term.
                                    int x;
                                    for (x = 0; x < this.watch[0]; x++)
                                        temp3[x] = terms[x];

                                    this.watch[0] = x - 1;
                                    if (temp3[this.watch[0]].Type == TermType.Operand) this.watch[1] = temp3[this.watch[0]].Text.Length - 1;
                                    else if (temp3[this.watch[0]].Type == TermType.Function) this.watch[1] = temp3[this.watch[0]].Text.Length;
                                    else this.watch[1] = 0;

                                    for (; x < temp3.Length; x++)
                                        temp3[x] = this.terms[x + 1];
                                }

                                this.terms[fct].ChildCount -= 1;
                                this.terms = temp3;

                                break;
                            }
                            else if (this.terms[fct].Type != TermType.Operand)
                                if (FirstElement(fct) <= this.watch[0])
                                {
                                    // Case three is any other non-operand whose block starts at or
                                    // before the caret term. It is selected whole, from its
                                    // FirstElement to fct, so the next Backspace removes it
                                    // through the selection path.
                                    this.sel[0] = FirstElement(fct);
                                    this.sel[1] = fct;
                                    break;
                                }
                        }

                        ActiveStateChanger(false);
                    }
                    else if (this.terms[watch[0]].Type == TermType.Operand)
                    {
                        // With the caret inside an operand, Backspace removes the character at
                        // watch[1] and moves the caret one place left. Example: "abc" with the
                        // caret at 2 becomes "ab" with the caret at 1. A quote at the caret
                        // instead selects the whole operand, and the caret ends at Text.Length -
                        // 1.
                        if (this.watch[1] > -1)
                        {
                            if (this.terms[watch[0]].Text.Length == 1)
                                SetTermText(watch[0], "#");
                            else if (this.terms[watch[0]].Text[this.watch[1]] == '\"')
                            {
                                this.sel[0] = this.sel[1] = this.watch[0];
                                this.watch[1] = this.terms[watch[0]].Text.Length;
                            }
                            else
                                SetTermText(watch[0], this.terms[watch[0]].Text.Remove(this.watch[1], 1));

                            watch[1] -= 1;
                        }

                        RequestShowAvailableTermsList(watch[0]);
                        ActiveStateChanger(false);
                    }
                    else if (this.terms[watch[0]].Type == TermType.Function && watch[1] != terms[watch[0]].Text.Length)
                    {
                        // Inside a function name the same rule applies. A one-character name
                        // becomes "(" when the function has a single child, and "#" otherwise.
                        if (watch[1] > -1)
                        {
                            if (terms[watch[0]].Text.Length == 1)
                                if (terms[watch[0]].ChildCount == 1)
                                    SetTermText(watch[0], "(", TermType.OpenPar);
                                else
                                    SetTermText(watch[0], "#");
                            else
                                SetTermText(watch[0], terms[watch[0]].Text.Remove(this.watch[1], 1));

                            watch[1] -= 1;
                        }
                        RequestShowAvailableTermsList(watch[0]);
                        ActiveStateChanger(false);
                    }
                    else if (this.watch[1] == 0 || (this.terms[watch[0]].Type == TermType.Function && watch[1] == this.terms[watch[0]].Text.Length))
                    {
                        // At offset 0 of a non-operand, or after a function's name, Backspace
                        // selects the block from FirstElement(watch[0]) to the current term.
                        // Deleting it takes a second press.
                        this.sel[0] = FirstElement(watch[0]);
                        this.sel[1] = watch[0];
                    }

                    return;
                    #endregion
                }

                // Term.Empty means nothing to insert. Some branches below edit terms directly and
                // leave termempty empty, which ends the method after ActiveStateChanger.
                Term termempty = Term.Empty;

                #region Term
                // "(" becomes an open-parenthesis term with one child. Values with
                // MathMethods.Priority up to 11, other than the argument separator, become
                // operators. "!" and "~" are unary, as are "+", "-", "%" and "±" when the caret is
                // at -1 or on a "#" operand. Any selection makes every operator binary, because
                // the selection test applies to the whole condition.
                if (value == "(")
                    termempty = new Term("(", TermType.OpenPar, 1);
                else if (MathMethods.Priority(value) <= 11 && value != GlobalParams.ArgumentsSeparator.ToString())
                    termempty = new Term(value, TermType.Operator, (value == "!" || value == "~" || ((this.watch[1] == -1 || (this.terms[watch[0]].Type == TermType.Operand && this.terms[watch[0]].Text == "#")) && (value == "+" || value == "-" || value == "%" || value == "±"))) && (this.sel[0] == -1 && sel[1] == -1) ? 1 : 2);
                else if (value.StartsWith("^") && value != "^")
                {
                    #region '^' Operator & X operators
                    // A value of "^" followed by an exponent, such as "^2" or "^-2", inserts the
                    // exponent and a "^" term right after the current term, so the current term
                    // becomes the base. IMEndPoint is called before the array is rebuilt.
                    IMEndPoint();

                    // TrimStart strips every leading "^", and the next TrimStart every leading
                    // "-", so "^^-2" is handled like "^-2".
                    string valuemul = value.TrimStart("^".ToCharArray());
                    if (valuemul.StartsWith("-"))
                    {
                        valuemul = valuemul.TrimStart("-".ToCharArray());

                        // A negative exponent becomes the operand followed by a unary "-". When
                        // the current term is an operator, a one-child "(" is inserted first, so
                        // its whole expression becomes the base. Example: after operand "x" at 3,
                        // "^-2" gives "2" at 4, "-" at 5 and "^" at 6, and the caret moves to the
                        // "^" at offset 0.
                        if (this.terms[watch[0]].Type == TermType.Operator)
                        {
                            Term[] temp = new Term[this.terms.Length + 4];

                            int i = 0;
                            for (; i <= this.watch[0]; i++)
                                temp[i] = this.terms[i];

                            temp[i++] = new Term("(", TermType.OpenPar, 1);
                            temp[i++] = new Term(valuemul, TermType.Operand, 0);
                            temp[i++] = new Term("-", TermType.Operator, 1);
                            temp[i++] = new Term("^", TermType.Operator, 2);

                            for (; i < temp.Length; i++)
                                temp[i] = this.terms[i - 4];

                            this.watch[0] += 4;
                            this.watch[1] = 0;

                            this.terms = temp;
                        }
                        else
                        {
                            // Without the "(" wrap the array grows by three instead of four.
                            // watch[0] moves by the same count so that it lands on the new "^".
                            Term[] temp = new Term[this.terms.Length + 3];

                            int i = 0;
                            for (; i <= this.watch[0]; i++)
                                temp[i] = this.terms[i];

                            temp[i++] = new Term(valuemul, TermType.Operand, 0);
                            temp[i++] = new Term("-", TermType.Operator, 1);
                            temp[i++] = new Term("^", TermType.Operator, 2);

                            for (; i < temp.Length; i++)
                                temp[i] = this.terms[i - 3];

                            this.watch[0] += 3;
                            this.watch[1] = 0;

                            this.terms = temp;
                        }
                    }
                    else
                    {
                        // A positive exponent adds the operand and "^", plus the "(" wrap after an
                        // operator, so the array grows by three or two.
                        if (terms[watch[0]].Type == TermType.Operator)
                        {
                            Term[] temp = new Term[this.terms.Length + 3];

                            int i = 0;
                            for (; i <= this.watch[0]; i++)
                                temp[i] = this.terms[i];

                            temp[i++] = new Term("(", TermType.OpenPar, 1);
                            temp[i++] = new Term(valuemul, TermType.Operand, 0);
                            temp[i++] = new Term("^", TermType.Operator, 2);

                            for (; i < temp.Length; i++)
                                temp[i] = this.terms[i - 3];

                            this.watch[0] += 3;
                            this.watch[1] = 0;

                            this.terms = temp;
                        }
                        else
                        {
                            Term[] temp = new Term[this.terms.Length + 2];

                            int i = 0;
                            for (; i <= this.watch[0]; i++)
                                temp[i] = this.terms[i];

                            temp[i++] = new Term(valuemul, TermType.Operand, 0);
                            temp[i++] = new Term("^", TermType.Operator, 2);

                            for (; i < temp.Length; i++)
                                temp[i] = this.terms[i - 2];

                            this.watch[0] += 2;
                            this.watch[1] = 0;

                            this.terms = temp;
                        }
                    }
                    #endregion
                }
                else if (!IsTextName(this.terms[watch[0]].Text, watch[1]) && value == GlobalParams.ArgumentsSeparator.ToString())
                {
                    #region ',' Argument Separator
                    // The separator walks up the parent chain from the caret term until FindParent
                    // returns the term it was given. It acts on the first Function ancestor found,
                    // and does nothing if there is none. prewatch1 is the term on that chain just
                    // below the current parent.
                    for (int parent = FindParent(this.watch[0]), prewatch1 = this.watch[0]; parent != prewatch1; prewatch1 = parent, parent = FindParent(parent))
                    {
                        if (this.terms[parent].Type == TermType.Function)
                        {
                            // The function gains one child, and a "#" placeholder is inserted
                            // right after prewatch1, so the new argument follows the one holding
                            // the caret. The caret moves to the placeholder unless prewatch1 is
                            // itself "#", in which case it stays where it is.
                            this.terms[parent].ChildCount += 1;
                            Term[] temp = new Term[terms.Length + 1];
                            int i = 0;
                            for (; i <= prewatch1; i++)
                                temp[i] = terms[i];
                            temp[i++] = new Term(hashterm);
                            for (; i < temp.Length; i++)
                                temp[i] = this.terms[i - 1];
                            this.terms = temp;

                            if (this.terms[prewatch1].Text != "#")
                            {
                                this.watch[0] = prewatch1 + 1; this.watch[1] = 0;
                            }

                            break;
                        }
                    }

                    #endregion
                }
                else
                {
                    // A bare "(" already became termempty above and skips this block. Anything
                    // that is neither a function name nor a matrix size command becomes a plain
                    // operand.
                    if (value != "(")
                        if ((value.TrimEnd(GlobalParams.ArgumentsSeparator).EndsWith("(")))
                        {
                            #region Functions
                            // A value ending in "(", ignoring trailing separators, names a
                            // function. par is its child count: 1 by default, or the fixed count
                            // listed below for the named functions.
                            int par = 1;

                            string functionname = value.TrimEnd(GlobalParams.ArgumentsSeparator).TrimEnd("(".ToCharArray());

                            if (functionname == Function.El ||
                                functionname == Function.WFile ||
                                functionname == Function.Mod ||
                                functionname == Function.Nthroot ||
                                functionname == Function.While ||
                                functionname == Function.Log ||
                                functionname == Function.Perc ||
                                functionname == Function.Col ||
                                functionname == Function.Row ||
                                functionname == Function.Diff ||
                                functionname == Function.Xy2pol ||
                                functionname == Function.Pol2xy ||
                                functionname == Function.Round ||
                                functionname == Function.Solve ||
                                functionname == Function.Range)
                                par = 2;
                            else if (functionname == Function.Lim ||
                                functionname == Function.For ||
                                functionname == Function.Alg ||
                                functionname == Function.Minor ||
                                functionname == Function.Vminor ||
                                functionname == Function.If)
                                par = 3;
                            else if (functionname == Function.Sys ||
                                functionname == Function.Line ||
                                functionname == Function.Int ||
                                functionname == Function.Sum ||
                                functionname == Function.Product)
                                par = 4;
                            else if (functionname == Function.Submatrix)
                                par = 5;
                            else if (functionname == Function.Mat)
                                par = 6;

                            // Trailing separators override the table. par becomes one more than
                            // the number of characters from the first separator to the end.
                            // Example: "f(,," has its first separator at 2 and a length of 4,
                            // giving 1 + 4 - 2 = 3 children.
                            int number = value.IndexOf(TalviMex.Manager.GlobalParams.ArgumentsSeparator);
                            if (number != -1)
                                par = 1 + value.Length - number;

                            termempty = new Term(functionname, TermType.Function, par);
                            #endregion
                        }
                        else if (value.StartsWith(Function.Mat + "(") && value.EndsWith(")"))
                        {
                            #region Sizeof command
                            // Function.Mat followed by a parenthesised "rows;cols" size builds a
                            // matrix of placeholders. rows is the second piece when splitting on
                            // "(", ";" and ",", and cols is the second piece when splitting on
                            // ";", "," and ")"; "(2;3)" yields 2 and 3. Convert.ToInt32 throws
                            // FormatException for non-numeric pieces, which propagates after the
                            // finally block.
                            int row = Convert.ToInt32(value.Split('(', ';', ',')[1]);
                            int col = Convert.ToInt32(value.Split(';', ',', ')')[1]);

                            // Before a unary operator at -1, the matrix goes in front of the
                            // operator's operand block. The operator becomes binary, with the
                            // matrix as its first argument.
                            if (this.watch[1] == -1 && this.terms[watch[0]].Type == TermType.Operator && this.terms[watch[0]].ChildCount == 1)
                            {
                                int mulfiller = 0;
                                // mulfiller adds a one-child "(" term after the new binary
                                // operator. This happens when the term after the operator has a
                                // Priority below 9 and is not itself a "(" term.
                                if (this.watch[0] + 1 < this.terms.Length && this.terms[watch[0]].Type == TermType.Operator && TalviMex.Manager.MathMethods.Priority(this.terms[watch[0] + 1].Text) < 9 && terms[watch[0] + 1].Type != TermType.OpenPar)
                                    mulfiller = 1;

                                // The array grows by the row * col cells, the two count terms, the
                                // Mat term and the optional "(". Example: 2 x 3 with no "(" adds 6
                                // + 3 = 9 terms.
                                Term[] temp = new Term[this.terms.Length + (row * col) + (3 + mulfiller)];

                                int i = 0, j = 0, fe = FirstElement(this.mem[this.watch[0]].pm[0]), fixedfe = fe;
                                for (j = 0; j < fe; j++)
                                    temp[i++] = this.terms[j];

                                // All cells and both counts start as placeholders. The last two
                                // are then relabelled with the row and column numbers, and the Mat
                                // term gets row * col + 2 children.
                                for (j = 0; j < (row * col) + 2; j++)
                                    temp[i++] = new Term(hashterm);

                                temp[i - 2].Text = row.ToString();
                                temp[i - 1].Text = col.ToString();

                                temp[i++] = new Term(Function.Mat, TermType.Function, (row * col) + 2);
                                // The old block is copied up to the slot where the unary operator
                                // lands. That slot is then overwritten with a binary copy of the
                                // operator, and the caret goes to the first new cell.
                                while (i <= this.watch[0] + 1 + (row * col) + 2)
                                    temp[i++] = terms[fe++];
                                temp[this.watch[0] + 1 + (row * col) + 2] = new Term(terms[this.watch[0]].Text, TermType.Operator, 2);

                                if (mulfiller != 0)
                                    temp[i++] = new Term("(", TermType.OpenPar, 1);

                                while (i < temp.Length)
                                {
                                    temp[i] = this.terms[fe++];
                                    i++;
                                }

                                this.terms = temp;
                                this.watch[0] = fixedfe;
                                this.watch[1] = 0;
                            }
                            else
                            {
                                // Elsewhere, the current term becomes the first cell. It is
                                // followed by row * col - 1 placeholders, the two counts and the
                                // Mat term, adding row * col + 2 terms. Example: 2 x 3 adds five
                                // placeholders, "2", "3" and Mat, eight terms in all. The caret
                                // stays on the current term at offset 0.
                                Term[] temp = new Term[this.terms.Length + (row * col) + 2];

                                int i = 0;
                                for (; i <= this.watch[0]; i++)
                                    temp[i] = this.terms[i];

                                for (int j = 1; j < (row * col); j++)
                                    temp[i++] = new Term(hashterm);

                                temp[i++] = new Term(row.ToString(), TermType.Operand, 0);
                                temp[i++] = new Term(col.ToString(), TermType.Operand, 0);
                                temp[i++] = new Term(Function.Mat, TermType.Function, (row * col) + 2);

                                for (; i < temp.Length; i++)
                                    temp[i] = this.terms[i - ((row * col) + 2)];

                                this.terms = temp;
                                this.watch[1] = 0;
                            }
                            #endregion
                        }
                        else
                            termempty = new Term(value, TermType.Operand, 0);
                }
                #endregion

                // This runs for every value that reaches this point, whether or not a term is
                // inserted afterwards.
                ActiveStateChanger(false);

                #region Writing functions

                // Stops when there is nothing left to insert, as after the exponent, separator and
                // matrix-size paths, or when the caret index is out of range.
                if (termempty == Term.Empty || watch[0] < 0 || watch[0] >= terms.Length) return;

                // Operand values, and any value typed inside a text name, are written into or next
                // to the current term depending on that term's type.
                if (IsTextName(terms[watch[0]].Text, watch[1]) || (termempty.Type == TermType.Operand))
                {
                    #region Operand
                    // Typing over a selection first runs Backspace to clear it. For a
                    // multi-character unit name, the caret is moved back one before the nested
                    // call and restored afterwards. The nested call applies the entry shift again
                    // and undoes it in its own finally block.
                    if (this.sel[0] != -1 && this.sel[1] != -1)
                    {
                        if (IsUnitName(terms[watch[0]].Text) && terms[watch[0]].Text.Length > 1)
                        {
                            --watch[1];
                            InsertManager("\b");
                            ++watch[1];
                        }
                        else
                            InsertManager("\b");
                    }

                    // Outside text names, the standard decimal symbol is replaced by
                    // GlobalParams.DecimalSymbol.
                    if (!IsTextName(terms[watch[0]].Text, watch[1]) && termempty.Text == GlobalParams.DecimalSymbolStandard.ToString())
                        termempty.Text = GlobalParams.DecimalSymbol.ToString();

                    if (this.terms[watch[0]].Type == TermType.Operand)
                    {
                        #region
                        // A "#" placeholder is replaced by the value, with the caret at its end. A
                        // lone double quote is doubled to open and close a string, which leaves
                        // the caret at 0, between the two quotes.
                        if (this.terms[watch[0]].Text == "#")
                        {
                            this.watch[1] = termempty.Text.Length - 1;
                            if (termempty.Text == "\"")
                                SetTermText(watch[0], termempty.Text + termempty.Text);
                            else
                                SetTermText(watch[0], termempty.Text);
                        }
                        else
                        {
                            // This branch applies when the caret is not at -1, the operand starts
                            // with a digit, and the value is the decimal symbol or does not start
                            // with a number as IsNumber reports, or starts with "i". At the
                            // number's end, the value becomes a new operand followed by a binary
                            // "*": "2" then "x" gives 2, x, *, with the caret at the end of "x".
                            // Elsewhere in the number the key has no effect.
                            if (watch[1] != -1 && Char.IsDigit(terms[watch[0]].Text[0])
                                && (!MathMethods.IsNumber(termempty.Text[0].ToString()) || termempty.Text[0] == 'i')
                                && termempty.Text != GlobalParams.DecimalSymbol.ToString())
                            {
                                Term[] temp = new Term[terms.Length + 2];
                                int x = 0, fix = 0;
                                if (watch[1] == terms[watch[0]].Text.Length - 1)
                                {
                                    fix = 0;
                                    while (x <= watch[0])
                                    {
                                        temp[x] = terms[fix];
                                        x++;
                                        fix++;
                                    }
                                    temp[x++] = new Term(termempty.Text, TermType.Operand, 0);
                                    temp[x++] = new Term("*", TermType.Operator, 2);
                                    for (; x < temp.Length; x++)
                                        temp[x] = terms[x - 2];
                                    terms = temp;
                                    watch[0]++;
                                    watch[1] = termempty.Text.Length - 1;
                                }
                            }
                            else if (IsTextName(terms[watch[0]].Text, watch[1]) || (termempty.Text != GlobalParams.DecimalSymbol.ToString() || terms[watch[0]].Text.IndexOf(GlobalParams.DecimalSymbol.ToString()) == -1))
                            {
                                // Otherwise the value is inserted at watch[1] + 1 and the caret
                                // advances by its length. Example: "ab" with the caret at 0 and
                                // value "x" gives "axb" with the caret at 1. A second decimal
                                // symbol is dropped unless the term is a text name. A unit name at
                                // -1 is moved to 0, and quotes are removed from text typed inside
                                // a text name.
                                if (IsUnitName(terms[watch[0]].Text) && watch[1] == -1)
                                    watch[1] += 1;
                                if (IsTextName(terms[watch[0]].Text, watch[1]) && IsTextName(termempty.Text, 0))
                                    termempty.Text = termempty.Text.Replace("\"", "");
                                SetTermText(watch[0], terms[watch[0]].Text.Insert(this.watch[1] + 1, termempty.Text));
                                watch[1] += termempty.Text.Length;
                            }
                        }

                        RequestShowAvailableTermsList(this.watch[0]);
                        #endregion

                    }
                    else if (this.terms[watch[0]].Type == TermType.Function)
                    {
                        #region
                        // At offset Text.Length of a function, the value becomes a new operand
                        // multiplied with the function. The operand and a binary "*" go right
                        // after the function, and the caret moves to the operand's end.
                        if (this.watch[1] == this.terms[watch[0]].Text.Length)
                        {
                            Term[] temp = new Term[terms.Length + 2];
                            int x = 0, fix = 0;
                            fix = 0;
                            while (x <= watch[0])
                            {
                                temp[x] = terms[fix];
                                x++;
                                fix++;
                            }
                            temp[x++] = termempty;
                            temp[x++] = new Term("*", TermType.Operator, 2);
                            for (; x < temp.Length; x++)
                                temp[x] = this.terms[x - 2];
                            terms = temp;
                            this.watch[0] += 1; this.watch[1] = termempty.Text.Length - 1;
                        }
                        else if (this.terms[watch[0]].Text == "#")
                        {
                            // A Function term whose text is "#" takes the value as its name.
                            SetTermText(watch[0], termempty.Text);
                            this.watch[1] = terms[watch[0]].Text.Length - 1;
                        }
                        else if (IsCommonFunction(watch[0]))
                        {
                            // Inside a common function name, the value is inserted after the caret
                            // character. The caret moves exactly one position, whatever the
                            // value's length.
                            this.watch[1] += 1;
                            SetTermText(watch[0], terms[watch[0]].Text.Insert(this.watch[1], termempty.Text));
                        }

                        RequestShowAvailableTermsList(this.watch[0]);
                        #endregion

                    }
                    else if (this.terms[watch[0]].Type == TermType.OpenPar)
                    {
                        #region
                        // An open parenthesis with the caret at -1 is renamed to the value and its
                        // type set to Function, turning the bracket into a call of that name.
                        if (watch[1] == -1)
                        {
                            SetTermText(watch[0], termempty.Text, TermType.Function);
                            RequestShowAvailableTermsList(this.watch[0]);

                            watch[1] = terms[watch[0]].Text.Length - 1;
                        }
                        #endregion
                    }
                    else if (this.terms[watch[0]].Type == TermType.Operator)
                    {
                        #region
                        // Next to a "/" or "^", the operand is multiplied in instead of changing
                        // the operator. At offset 0, the operand and "*" follow the operator, so
                        // the operator's whole block becomes the left factor.
                        if (this.terms[watch[0]].Text == "/" || this.terms[watch[0]].Text == "^")
                        {
                            Term[] temp = new Term[terms.Length + 2];
                            int x = 0, fix = 0;
                            if (this.watch[1] == 0)
                            {
                                fix = 0;
                                while (x <= watch[0])
                                {
                                    temp[x] = terms[fix];
                                    x++;
                                    fix++;
                                }
                                temp[x++] = termempty;
                                temp[x++] = new Term("*", TermType.Operator, 2);
                                for (; x < temp.Length; x++)
                                    temp[x] = this.terms[x - 2];
                                terms = temp;
                                this.watch[0] += 1; this.watch[1] = termempty.Text.Length - 1;
                            }
                            else if (this.watch[1] == -1)
                            {
                                // At -1, the operand goes before the operator's block and "*"
                                // after it. With a, b, / at 2..4, typing "x" gives x, a, b, /, *
                                // from index 2, and the caret is on "x".
                                int froword = FirstElement(this.watch[0]), frend = this.watch[0];
                                this.watch[0] = froword;
                                fix = 0;
                                for (; fix < froword; fix++)
                                    temp[x++] = terms[fix];
                                temp[x++] = termempty;
                                while (froword <= frend)
                                    temp[x++] = terms[froword++];
                                temp[x++] = new Term("*", TermType.Operator, 2);
                                while (x < temp.Length)
                                    temp[x++] = terms[froword++];
                                this.terms = temp;
                                this.watch[1] = termempty.Text.Length - 1;
                            }
                        }
                        else if (terms[watch[0]].ChildCount == 1 && this.watch[1] == -1)
                        {
                            // Before a unary operator at -1, the operand goes in front of the
                            // operator's operand block, and the operator is rewritten as binary.
                            // Typing "x" before a unary "-" applied to y therefore gives x - y.
                            // mulfiller adds a "(" under the same condition as in the matrix case.
                            int mulfiller = 0;
                            if (this.watch[0] + 1 < this.terms.Length && this.terms[watch[0]].Type == TermType.Operator && TalviMex.Manager.MathMethods.Priority(this.terms[watch[0] + 1].Text) < 9 && terms[watch[0] + 1].Type != TermType.OpenPar)
                                mulfiller = 1;

                            Term[] temp = new Term[terms.Length + 1 + mulfiller];
                            int x = 0, fix = 0, fix2 = FirstElement(this.mem[this.watch[0]].pm[0]), fixedfix2 = fix2;
                            fix = 0;
                            for (; fix < fix2; fix++)
                                temp[x++] = terms[fix];
                            temp[x++] = termempty;
                            while (x < this.watch[0] + 2)
                                temp[x++] = terms[fix2++];
                            temp[this.watch[0] + 1] = new Term(terms[this.watch[0]].Text, TermType.Operator, 2);

                            if (mulfiller != 0)
                                temp[x++] = new Term("(", TermType.OpenPar, 1);

                            while (x < temp.Length)
                            {
                                temp[x] = terms[fix2];
                                x++;
                                fix2++;
                            }
                            this.terms = temp;
                            this.watch[0] = fixedfix2;
                            this.watch[1] = termempty.Text.Length - 1;
                        }
                        #endregion
                    }

                    #endregion
                }
                else if (termempty.Type == TermType.OpenPar)
                {
                    #region
                    // The selection state is read before IMEndPoint is called.
                    bool SelectionExists = false;
                    if (this.sel[0] != -1 && this.sel[1] != -1) SelectionExists = true;

                    IMEndPoint();

                    // A "(" typed right after the last character of a non-placeholder operand
                    // turns that word into a function call. The word term is replaced by
                    // placeholders, size counts for matrix-like names, and the function term.
                    if (SelectionExists == false && this.terms[watch[0]].Type == TermType.Operand
                        && this.terms[watch[0]].Text != "#"
                        && this.watch[1] == this.terms[watch[0]].Text.Length - 1)
                    {
                        string wordcache = this.terms[watch[0]].Text;

                        #region function Selector
                        // Function.Mat gets a 3 x 3 matrix: nine placeholders, "3", "3" and a Mat
                        // term with 11 children. These 12 terms replace the word, so the array
                        // grows by 11, and the caret stays at the same index, now the first cell.
                        if (wordcache == Function.Mat)
                        {
                            Term[] temp = new Term[terms.Length + 11];
                            int x;
                            for (x = 0; x < watch[0]; x++)
                                temp[x] = terms[x];
                            for (int i = 0; i < 9; i++)
                            {
                                temp[x] = new Term(hashterm);
                                x++;
                            }
                            temp[x++] = new Term("3", TermType.Operand, 0);
                            temp[x++] = new Term("3", TermType.Operand, 0);
                            temp[x++] = new Term(wordcache, TermType.Function, 11);
                            for (; x < temp.Length; x++)
                                temp[x] = terms[x - 11];
                            terms = temp;
                            watch[1] = 0;
                        }
                        else if (wordcache == Function.Line || wordcache == Function.Sys)
                        {
                            // Line and Sys get two placeholders and the counts "2" and "1", four
                            // children in all. These five terms replace the word, growing the
                            // array by four.
                            Term[] temp = new Term[terms.Length + 4];
                            int x;
                            for (x = 0; x < watch[0]; x++)
                                temp[x] = terms[x];
                            for (int i = 0; i < 2; i++)
                            {
                                temp[x] = new Term(hashterm);
                                x++;
                            }
                            temp[x++] = new Term("2", TermType.Operand, 0);
                            temp[x++] = new Term("1", TermType.Operand, 0);
                            temp[x++] = new Term(wordcache, TermType.Function, 4);
                            for (; x < temp.Length; x++)
                                temp[x] = terms[x - 4];
                            terms = temp;
                            watch[1] = 0;
                        }
                        else
                        {
                            // Any other word becomes a one-child function with a single
                            // placeholder argument, so the array grows by one.
                            Term[] temp = new Term[terms.Length + 1];
                            int x;
                            for (x = 0; x < watch[0]; x++)
                                temp[x] = terms[x];
                            temp[x++] = new Term(hashterm);
                            temp[x++] = new Term(wordcache, TermType.Function, 1);
                            for (; x < temp.Length; x++)
                                temp[x] = terms[x - 1];
                            terms = temp;
                            watch[1] = 0;
                        }
                        #endregion
                    }
                    else
                    {
                        // Otherwise a "(" term is inserted right after the current term, and the
                        // caret does not move.
                        Term[] temp = new Term[terms.Length + 1];
                        int x;
                        for (x = 0; x <= watch[0]; x++)
                            temp[x] = terms[x];
                        temp[x++] = termempty;
                        for (; x < temp.Length; x++)
                            temp[x] = terms[x - 1];
                        terms = temp;
                    }
                    #endregion
                }
                else if (termempty.Type == TermType.Function)
                {
                    // A function is placed in front of a unary operator's operand block, or after
                    // the current term, which becomes its first argument. IMEndPoint is called
                    // first.
                    IMEndPoint();
                    if (this.watch[1] == -1 && this.terms[this.watch[0]].Type == TermType.Operator && this.terms[watch[0]].ChildCount == 1)
                    {
                        int mulfiller = 0;
                        if (this.watch[0] + 1 < this.terms.Length && this.terms[watch[0]].Type == TermType.Operator && TalviMex.Manager.MathMethods.Priority(this.terms[watch[0] + 1].Text) < 9 && terms[watch[0] + 1].Type != TermType.OpenPar)
                            mulfiller = 1;

                        // Before a unary operator at -1, ChildCount placeholders and the function
                        // term go in front of the operator's operand block. The operator turns
                        // binary with the function as its first argument. The array grows by
                        // ChildCount + 1, plus one for the optional "(".
                        Term[] temp = new Term[terms.Length + termempty.ChildCount + 1 + mulfiller];
                        int x = 0, fix = 0, fix2 = FirstElement(this.mem[this.watch[0]].pm[0]), fixedfix2 = fix2;
                        fix = 0;
                        for (; fix < fix2; fix++)
                            temp[x++] = terms[fix];
                        fix = 0;
                        for (; fix < termempty.ChildCount; fix++)
                            temp[x++] = new Term(hashterm);

                        // Mat defaults to a 2 x 2 size, and Sys and Line to 2 x 1, by relabelling
                        // the last two placeholders. This matches the table's counts: Mat has 6
                        // children, 4 cells plus 2 counts, while Sys and Line have 4, 2 cells plus
                        // 2 counts.
                        if (termempty.Text == Function.Mat)
                        {
                            temp[x - 2].Text = "2";
                            temp[x - 1].Text = "2";
                        }
                        else if (termempty.Text == Function.Sys)
                        {
                            temp[x - 2].Text = "2";
                            temp[x - 1].Text = "1";
                        }
                        else if (termempty.Text == Function.Line)
                        {
                            temp[x - 2].Text = "2";
                            temp[x - 1].Text = "1";
                        }

                        temp[x++] = termempty;
                        // Terms of the old block are copied up to the slot the operator moved to,
                        // which then gets the binary copy. The caret goes to the first placeholder
                        // at offset 0.
                        while (x <= this.watch[0] + 1 + termempty.ChildCount)
                            temp[x++] = terms[fix2++];
                        temp[this.watch[0] + 1 + termempty.ChildCount] = new Term(terms[this.watch[0]].Text, TermType.Operator, 2);

                        if (mulfiller != 0)
                            temp[x++] = new Term("(", TermType.OpenPar, 1);

                        while (x < temp.Length)
                        {
                            temp[x] = terms[fix2];
                            x++;
                            fix2++;
                        }
                        this.terms = temp;
                        this.watch[0] = fixedfix2;
                        this.watch[1] = 0;
                    }
                    else
                    {
                        // Otherwise the current term becomes the first argument, followed by
                        // ChildCount - 1 placeholders and the function term. If the current term
                        // is not "#" and the function takes more than one argument, the caret
                        // moves to the first placeholder.
                        Term[] temp = new Term[terms.Length + termempty.ChildCount];
                        int x = 0, fix = 0;
                        for (; x <= watch[0]; x++)
                            temp[x] = terms[x];

                        if (terms[watch[0]].Text != "#" && termempty.ChildCount > 1)
                        {
                            this.watch[0] += 1; this.watch[1] = 0;
                        }

                        for (fix = 0; fix < termempty.ChildCount - 1; fix++)
                            temp[x++] = new Term(hashterm);

                        // The same size defaults are written into the two slots just before the
                        // function term. A function with a single child gets no placeholders, and
                        // the current term is its whole argument.
                        if (termempty.Text == Function.Mat)
                        {
                            temp[x - 2].Text = "2";
                            temp[x - 1].Text = "2";
                        }
                        else if (termempty.Text == Function.Sys)
                        {
                            temp[x - 2].Text = "2";
                            temp[x - 1].Text = "1";
                        }
                        else if (termempty.Text == Function.Line)
                        {
                            temp[x - 2].Text = "2";
                            temp[x - 1].Text = "1";
                        }

                        temp[x++] = termempty;
                        for (; x < temp.Length; x++)
                            temp[x] = terms[x - termempty.ChildCount];
                        terms = temp;
                    }
                }
                else if (termempty.Type == TermType.Operator)
                {
                    // fwatch0 is the term the new operator attaches to. It comes from FindParent2
                    // when the caret is not at -1 and the operator is binary, and from FindParent
                    // otherwise.
                    IMEndPoint();
                    int fwatch0 = watch[0];
                    if (this.watch[1] != -1 && ((termempty.Type != TermType.Operator) || (termempty.ChildCount != 1)))
                        fwatch0 = FindParent2(this.watch[0], termempty);
                    else
                        fwatch0 = FindParent(this.watch[0]);

                    // If that term is an operator marked "$" by Backspace, the mark is overwritten
                    // with the new operator's text. fixed0 starts at the pm[0] entry of
                    // mem[fwatch0].
                    if (this.terms[fwatch0].Text == "$")
                    {
                        //String Replace
                        int fixed0 = this.mem[fwatch0].pm[0], pfixed2 = 0;

                        // A "(" is added when the term at fixed0 has a lower Priority than the new
                        // operator and that priority is at most 8. It goes right after fixed0, and
                        // the caret index moves up by one.
                        if (MathMethods.Priority(this.terms[fixed0].Text) < MathMethods.Priority(termempty.Text)
                            && MathMethods.Priority(termempty.Text) <= 8)
                        {
                            pfixed2 = 1;
                            ++watch[0];
                        }
                        else if (MathMethods.Priority(this.terms[fwatch0].Text) < 8)
                        {
                            // Otherwise, when the "$" has priority below 8 and is the last pm
                            // entry of an operator parent other than "/" and "^", the "(" goes
                            // right after the "$" itself. fwatch0 is lowered so that the
                            // relabelling still hits the "$" term.
                            int parentparent = FindParent(fwatch0);
                            if (this.terms[parentparent].Type == TermType.Operator && this.terms[parentparent].Text != "/" && this.terms[parentparent].Text != "^"
                                && parentparent != fwatch0 && fwatch0 == this.mem[parentparent].pm[this.mem[parentparent].pm.Length - 1])
                            {
                                pfixed2 = 1;
                                fixed0 = fwatch0;
                                --fwatch0;
                            }
                        }

                        Term[] temp = new Term[terms.Length + pfixed2];
                        int x = 0;

                        for (x = 0; x <= fixed0; x++)
                            temp[x] = terms[x];

                        if (pfixed2 == 1)
                            temp[x++] = new Term("(", TermType.OpenPar, 1);

                        for (; x < temp.Length; x++)
                            temp[x] = terms[x - pfixed2];
                        // fwatch0 + pfixed2 is the "$" term's index in the new array. It is
                        // shifted by one when the "(" was inserted before the term, and unchanged
                        // when it was inserted after it.
                        temp[fwatch0 + pfixed2].Text = termempty.Text;
                        terms = temp;
                    }
                    else
                    {
                        // A unary operator is inserted after the current term or after the block
                        // that ends there. fixer, when it is 1, adds a one-child "(" after it in
                        // the operand case.
                        if (termempty.ChildCount == 1)
                        {
                            #region
                            // fixer is set when the caret term is a particular argument of its
                            // parent. That means pm[0] of a Diff with 1 to 3 children, pm[0] of a
                            // 4-child Sum or Product, pm[1] of a 2- or 4-child Int, or pm[0] of
                            // "^". It is also set when the parent operator's priority is at most 8
                            // and above the new operator's, and the caret term is at or after
                            // pm[0].
                            int parent = FindParent(this.watch[0]), fixer = 0;
                            if (((terms[parent].Text == Function.Diff && ((terms[parent].ChildCount == 1 || terms[parent].ChildCount == 2 || terms[parent].ChildCount == 3) && this.watch[0] == mem[parent].pm[0]))
                                || (terms[parent].Text == Function.Sum && (terms[parent].ChildCount == 4) && this.watch[0] == mem[parent].pm[0])
                                || (terms[parent].Text == Function.Product && (terms[parent].ChildCount == 4) && this.watch[0] == mem[parent].pm[0])
                                || (terms[parent].Text == Function.Int && ((terms[parent].ChildCount == 4 || terms[parent].ChildCount == 2) && this.watch[0] == mem[parent].pm[1]))
                                || (terms[parent].Text == "^" && this.watch[0] == mem[parent].pm[0])))
                                fixer = 1;
                            else if (this.terms[parent].Type == TermType.Operator && MathMethods.Priority(termempty.Text) < MathMethods.Priority(this.terms[parent].Text) && MathMethods.Priority(this.terms[parent].Text) <= 8
                                && this.watch[0] >= mem[parent].pm[0])
                                fixer = 1;
                            // After an operand, the operator simply follows it. The caret moves to
                            // the operator unless the operand is "#": "!" puts it at offset 0, and
                            // any other operator moves it only when the caret was at -1.
                            if (this.terms[watch[0]].Type == TermType.Operand)
                            {
                                Term[] temp = new Term[terms.Length + 1 + fixer];
                                int x = 0;
                                for (x = 0; x <= watch[0]; x++)
                                    temp[x] = terms[x];
                                temp[x++] = termempty;

                                if (fixer == 1)
                                    temp[x++] = new Term("(", TermType.OpenPar, 1);

                                for (; x < temp.Length; x++)
                                    temp[x] = terms[x - 1 - fixer];
                                terms = temp;
                                if (this.terms[this.watch[0]].Text != "#" && termempty.Text == "!")
                                {
                                    watch[0] += 1;
                                    watch[1] = 0;
                                }
                                else if (terms[watch[0]].Text != "#" && watch[1] == -1)
                                    watch[0] += 1;
                            }
                            else if (this.terms[this.watch[0]].Type != TermType.Operand)
                                if (this.watch[1] == 0)
                                {
                                    // At offset 0 of a non-operand, the operator follows it
                                    // directly, without a "(" term.
                                    Term[] temp = new Term[terms.Length + 1];
                                    int x = 0;
                                    for (x = 0; x <= this.watch[0]; x++)
                                        temp[x] = terms[x];
                                    temp[x++] = termempty;
                                    for (; x < temp.Length; x++)
                                        temp[x] = terms[x - 1];
                                    terms = temp;
                                }
                                else if (watch[1] == -1)
                                    if (termempty.Text != "+" && this.terms[this.watch[0]].Type == TermType.Operator && this.terms[this.watch[0]].Text != "/" && this.terms[this.watch[0]].ChildCount == 2)
                                    {
                                        // At -1 on a binary operator other than "/", any new
                                        // operator except "+" is placed after that operator's
                                        // block and a "(" term, so the block is wrapped before the
                                        // new operator applies. The caret goes to the new operator
                                        // at -1.
                                        Term[] temp = new Term[terms.Length + 2];
                                        int x = 0;
                                        int firstreword = FirstElement(this.watch[0]);
                                        for (x = 0; x < firstreword; x++)
                                            temp[x] = terms[x];

                                        int i = firstreword;
                                        while (i <= this.watch[0])
                                        {
                                            temp[x++] = terms[i++];
                                        }
                                        temp[x++] = new Term("(", TermType.OpenPar, 1);
                                        int c = x;
                                        temp[x++] = termempty;
                                        i = watch[0] + 1;
                                        while (i < terms.Length)
                                        {
                                            temp[x++] = terms[i++];
                                        }
                                        this.watch[0] = c;
                                        this.watch[1] = -1;
                                        terms = temp;
                                    }
                                    else
                                    {
                                        // Otherwise the operator goes right after the block that
                                        // ends at the current term, again with the caret on it at
                                        // -1.
                                        Term[] temp = new Term[terms.Length + 1];
                                        int x = 0;
                                        int firstreword = FirstElement(this.watch[0]);
                                        for (x = 0; x < firstreword; x++)
                                            temp[x] = terms[x];

                                        int i = firstreword;
                                        while (i <= this.watch[0])
                                        {
                                            temp[x++] = terms[i++];
                                        }
                                        int c = x;
                                        temp[x++] = termempty;
                                        i = watch[0] + 1;
                                        while (i < terms.Length)
                                        {
                                            temp[x++] = terms[i++];
                                        }
                                        this.watch[0] = c;
                                        this.watch[1] = -1;
                                        terms = temp;
                                    }
                            #endregion

                        }
                        else if (termempty.ChildCount == 2)
                        {
                            #region
                            // A binary operator first moves a unit-operand caret at 0 to -1, as
                            // the cursor code does.
                            if (mem[watch[0]].Type == TermType.Operand && mem[watch[0]].IsUnit && watch[1] == 0)
                                watch[1] -= 1;

                            // fixer is decided as for unary operators, except that the
                            // parent-operator case needs the caret term to be exactly pm[0].
                            int parent = FindParent(this.watch[0]), fixer = 0;
                            if (((terms[parent].Text == Function.Diff && ((terms[parent].ChildCount == 1 || terms[parent].ChildCount == 2 || terms[parent].ChildCount == 3) && this.watch[0] == mem[parent].pm[0]))
                                || (terms[parent].Text == Function.Sum && (terms[parent].ChildCount == 4) && this.watch[0] == mem[parent].pm[0])
                                || (terms[parent].Text == Function.Product && (terms[parent].ChildCount == 4) && this.watch[0] == mem[parent].pm[0])
                                || (terms[parent].Text == Function.Int && ((terms[parent].ChildCount == 4 || terms[parent].ChildCount == 2) && this.watch[0] == mem[parent].pm[1]))
                                || (terms[parent].Text == "^" && this.watch[0] == mem[parent].pm[0])))
                                fixer = 1;
                            else if (this.terms[parent].Type == TermType.Operator && MathMethods.Priority(termempty.Text) < MathMethods.Priority(this.terms[parent].Text) && MathMethods.Priority(this.terms[parent].Text) <= 8
                                && this.watch[0] == mem[parent].pm[0])
                                fixer = 1;

                            if (this.terms[this.watch[0]].Type == TermType.Operand)
                            {
                                // With the caret strictly inside an operand, the operand is split
                                // at the caret and the operator joins the two parts. Example:
                                // "abc" at offset 0 becomes "a", "bc" and the operator, with the
                                // caret on "bc" at -1.
                                if (this.watch[1] != -1 && this.watch[1] < terms[watch[0]].Text.Length - 1)
                                {
                                    Term[] temp = new Term[terms.Length + 2];
                                    int x = 0;
                                    for (; x < watch[0]; x++)
                                        temp[x] = terms[x];
                                    temp[x++] = new Term(terms[watch[0]].Text.Substring(0, this.watch[1] + 1), TermType.Operand, 0);
                                    temp[x++] = new Term(terms[watch[0]].Text.Substring(watch[1] + 1, this.terms[watch[0]].Text.Length - (this.watch[1] + 1)), TermType.Operand, 0);
                                    temp[x++] = termempty;
                                    for (; x < temp.Length; x++)
                                        temp[x] = terms[x - 2];
                                    ++watch[0]; watch[1] = -1;
                                    terms = temp;
                                }
                                else if (this.watch[1] == terms[watch[0]].Text.Length - 1)
                                {
                                    // At the operand's end, a "#" placeholder, the operator and
                                    // the optional "(" follow it. The caret moves to the
                                    // placeholder at 0 unless the operand was itself "#".
                                    Term[] temp = new Term[terms.Length + 2 + fixer];
                                    int x = 0;
                                    for (; x < watch[0]; x++)
                                        temp[x] = terms[x];

                                    temp[x++] = terms[watch[0]];
                                    temp[x++] = new Term(hashterm);
                                    temp[x++] = termempty;
                                    if (fixer == 1)
                                        temp[x++] = new Term("(", TermType.OpenPar, 1);

                                    for (; x < temp.Length; x++)
                                        temp[x] = terms[x - 2 - fixer];

                                    if (this.terms[watch[0]].Text != "#")
                                    {
                                        this.watch[0] += 1; this.watch[1] = 0;
                                    }

                                    terms = temp;
                                }
                                else if (this.watch[1] == -1)
                                {
                                    // At -1, the placeholder goes before the operand, so the new
                                    // empty slot is the left argument, and watch[0] now points at
                                    // it.
                                    Term[] temp = new Term[terms.Length + 2];
                                    int x = 0;
                                    for (x = 0; x < this.watch[0]; x++)
                                        temp[x] = terms[x];
                                    temp[x++] = new Term(hashterm);
                                    temp[x++] = terms[this.watch[0]];
                                    temp[x++] = termempty;
                                    for (; x < temp.Length; x++)
                                        temp[x] = terms[x - 2];
                                    terms = temp;
                                }
                            }
                            else if (this.watch[1] == terms[watch[0]].Text.Length && this.terms[watch[0]].Type == TermType.Function || this.watch[1] == 0)
                            {
                                // At offset 0 of a term that is not "(", "^" always wraps the
                                // current term in "(" and adds a placeholder and the operator,
                                // growing the array by three. "*" and "†" do the same only when
                                // the current term is none of "/", "*", "†" or "^" and is not a
                                // unary "-".
                                if (terms[watch[0]].Type != TermType.OpenPar && this.watch[1] == 0
                                    && (termempty.Text == "^" || ((termempty.Text == "*" || termempty.Text == "†")
                                        && (terms[watch[0]].Text != "/" && terms[watch[0]].Text != "*" && terms[watch[0]].Text != "†" && terms[watch[0]].Text != "^")
                                        && (!(terms[watch[0]].ChildCount == 1 && terms[watch[0]].Text == "-")))))
                                {
                                    Term[] temp = new Term[terms.Length + 3];
                                    int x = 0;
                                    for (x = 0; x <= watch[0]; x++)
                                        temp[x] = terms[x];
                                    temp[x++] = new Term("(", TermType.OpenPar, 1);
                                    this.watch[0] = x;
                                    temp[x++] = new Term(hashterm);
                                    temp[x++] = termempty;
                                    for (; x < temp.Length; x++)
                                        temp[x] = terms[x - 3];
                                    this.watch[1] = 0;
                                    terms = temp;
                                }
                                else
                                {
                                    //'+' and default else
                                    Term[] temp2 = new Term[terms.Length + 2 + fixer];
                                    // Every other case here, such as "+" or the offset after a
                                    // function's name, gets a placeholder and the operator after
                                    // the current term, plus the optional "(". The caret moves to
                                    // the placeholder at 0.
                                    int x2 = 0;
                                    for (x2 = 0; x2 <= watch[0]; x2++)
                                        temp2[x2] = terms[x2];
                                    watch[0] = x2;
                                    temp2[x2++] = new Term(hashterm);
                                    temp2[x2++] = termempty;
                                    if (fixer == 1)
                                        temp2[x2++] = new Term("(", TermType.OpenPar, 1);

                                    for (; x2 < temp2.Length; x2++)
                                        temp2[x2] = terms[x2 - 2 - fixer];
                                    this.watch[1] = 0;
                                    this.terms = temp2;
                                }
                            }
                            else if (this.watch[1] == -1)
                                if (termempty.Text != "+" && termempty.Text != "/" && termempty.Text != "^" && this.terms[this.watch[0]].Text != "/" && this.terms[this.watch[0]].ChildCount == 2)
                                {
                                    // At -1 on a two-child term other than "/", a new operator
                                    // other than "+", "/" or "^" gets a placeholder in front of
                                    // the block, and the block is wrapped in "(" before the
                                    // operator. The caret goes to the placeholder at the block's
                                    // old first index.
                                    Term[] temp = new Term[terms.Length + 3];
                                    int x = 0;
                                    int firstreword = FirstElement(this.watch[0]);
                                    for (x = 0; x < firstreword; x++)
                                        temp[x] = terms[x];
                                    temp[x++] = new Term(hashterm);
                                    int i = firstreword;
                                    while (i <= this.watch[0])
                                    {
                                        temp[x++] = terms[i++];
                                    }
                                    temp[x++] = new Term("(", TermType.OpenPar, 1);
                                    temp[x++] = termempty;
                                    i = watch[0] + 1;
                                    while (i < terms.Length)
                                    {
                                        temp[x++] = terms[i++];
                                    }
                                    this.watch[0] = firstreword;
                                    this.watch[1] = 0;
                                    terms = temp;
                                }
                                else
                                {
                                    // In the remaining cases the placeholder goes before the block
                                    // and the operator straight after it, so the block becomes the
                                    // right argument.
                                    Term[] temp = new Term[terms.Length + 2];
                                    int x = 0;
                                    int firstreword = FirstElement(this.watch[0]);
                                    for (x = 0; x < firstreword; x++)
                                        temp[x] = terms[x];
                                    temp[x++] = new Term(hashterm);
                                    int i = firstreword;
                                    while (i <= this.watch[0])
                                    {
                                        temp[x++] = terms[i++];
                                    }
                                    temp[x++] = termempty;
                                    i = watch[0] + 1;
                                    while (i < terms.Length)
                                    {
                                        temp[x++] = terms[i++];
                                    }
                                    this.watch[0] = firstreword;
                                    this.watch[1] = 0;
                                    terms = temp;
                                }
                            #endregion
                        }
                    }
                }
                #endregion
            }
            finally
            {
                // Reverses the entry shift for multi-character unit names on every exit path; an
                // offset of -1 is left as it is.
                if (IsUnitName(terms[watch[0]].Text) && terms[watch[0]].Text.Length > 1 && watch[1] != -1)
                    --watch[1];
            }
        }
    }
}

/*
 * Partial part of the math editor control that rebuilds or edits its term array and keeps the
 * caret (watch: term index and offset inside the term) and the selection (sel: first and last term
 * index) consistent with the new array. GetCalculateType reads which calculation sign the terms
 * hold, and the first Action overload writes one back. The other two overloads insert a term
 * sequence or typed text at the caret. Each Action ends with PrePainter followed by RePainter so
 * the control is redrawn from the updated terms.
 */
using System;
using TalviMex.Manager;

namespace TalviMex.Control {
    /// <summary>
    /// Элемент управления, являющийся визуальным представлением математических выражений.
    /// </summary>
    public partial class MathControl : CommonControl {
        #region Методы

        /// <summary>
        /// Возвращает присутствующий в массиве термов тип вычислений.
        /// </summary>
        internal CalculateType GetCalculateType() {
            int index = 0;
            // The search is given two candidates: "=" and "—". When it reports a match, index 0
            // ("=") gives Numeric and 1 ("—") gives Symbolic. No match, or any other index, gives
            // Ending.
            if (Expression.IndexOf(Terms, new Term[] { new Term("=", TermType.Operator, 2), new Term("—", TermType.Operator, 2) }, ref index) != -1) {
                switch (index) {
                    case 0: return CalculateType.Numeric;
                    case 1: return CalculateType.Symbolic;
                }
            }
            return CalculateType.Ending;
        }

        /// <summary>
        /// Составляет выражение из левой части, знака вычисления, правой части и единиц измерения, сохраняя положение каретки и выделения.
        /// </summary>
        /// <param name="left">Левая сторона равенства.</param>
        /// <param name="right">Правая сторона равенства.</param>
        /// <param name="type">Тип вычисления.</param>
        public void Action(Term[] left, Term[] right, CalculateType type) {
            string eq = "=";
            // An empty or missing result is replaced by a single "#" placeholder, so the array
            // always has a term between the left part and the sign.
            if (right == null || right.Length == 0) {
                right = new Term[] { new Term("#", TermType.Numeral, 0) };
            }
            if (type == CalculateType.Symbolic) {
                eq = "—";
            }
            int cachelen = terms.Length;
            // The layout is left, right, the calculation sign, units, then the closing "@"
            // operator. The right part comes before the sign, not after it.
            terms = new Term[left.Length + right.Length + 1 + 1 + units.Length];
            int k = 0, q = 0;
            for (; k < left.Length; k++) {
                terms[k] = left[k];
            }
            for (; k < terms.Length - 1 - 1 - units.Length; k++) { // -1 = знак вычисления, -1 = конец
                terms[k] = right[q++];
            }
            terms[k++] = new Term(eq, TermType.Operator, 2);
            q = 0;
            for (; k < terms.Length - 1; k++) {
                terms[k] = units[q++];
            }
            terms[k++] = new Term("@", TermType.Operator, 2);
            // Positions past the left part are shifted so their distance from the end of the array
            // stays the same. For example, with an old length of 10, a new length of 12 and a
            // caret at 7, the caret moves to 12-(10-7)=9.
            if (watch[0] != -1) {
                if (watch[0] > left.Length) {
                    watch[0] = terms.Length - (cachelen - watch[0]);
                }
                if (sel[0] > left.Length) {
                    sel[0] = terms.Length - (cachelen - sel[0]);
                }
                if (sel[1] > left.Length) {
                    sel[1] = terms.Length - (cachelen - sel[1]);
                }
                // A selection whose two ends both fall below -1 after the shift is dropped.
                if (sel[0] < -1 && sel[1] < -1) {
                    sel[0] = sel[1] = -1;
                }
                if (watch[0] >= terms.Length || watch[0] < 0) {
                    watch[0] = 0;
                }
                // The offset is reset when it no longer fits inside a numeral. It is also reset
                // when it points inside a term that is neither a numeral nor a word.
                if (terms[watch[0]].Type == TermType.Numeral && watch[1] >= terms[watch[0]].Text.Length) {
                    watch[1] = 0;
                } else if (terms[watch[0]].Type != TermType.Numeral && terms[watch[0]].Type != TermType.Word && watch[1] > 0) {
                    watch[1] = 0;
                }
            }
            PrePainter();
            RePainter();
        }

        /// <summary>
        /// Вставляет указанное выражение на место выделенных термов или заполнителя. Если необходимо, после вставленного выражения ставит скобку. Секцию выделения очищает. Каретку ставит на последнюю терму вставленного выражения.
        /// </summary>
        /// <param name="value">Выражение для вставки.</param>
        public void Action(Term[] value) {
            int begin, end;
            if (sel[0] != -1 && sel[1] != -1) {
                begin = sel[0];
                end = sel[1];
            } else {
                // With no selection, insertion only replaces a "#" placeholder under the caret.
                // Otherwise the call does nothing.
                if (terms[watch[0]].Text != "#") {
                    return;
                }
                begin = end = watch[0];
            }
            Term t = value[value.Length - 1];
            int pwb = FindParent(begin);
            int skip = 0;
            // An opening bracket is appended after the inserted value in two cases. The first is
            // when the caret sits on a specific argument slot (pm) of the parent Diff, Sum,
            // Product, Int or "^" term with the listed child counts. The second is when the parent
            // is an operator of priority 8 or less that binds tighter than the last inserted term.
            if (terms[pwb].Text == Function.Diff && (terms[pwb].ChildCount == 1 || terms[pwb].ChildCount == 2 || terms[pwb].ChildCount == 3) && watch[0] == mem[pwb].pm[0] ||
                terms[pwb].Text == Function.Sum && terms[pwb].ChildCount == 4 && watch[0] == mem[pwb].pm[0] ||
                terms[pwb].Text == Function.Product && terms[pwb].ChildCount == 4 && watch[0] == mem[pwb].pm[0] ||
                terms[pwb].Text == Function.Int && (terms[pwb].ChildCount == 4 || terms[pwb].ChildCount == 2) && watch[0] == mem[pwb].pm[1] ||
                terms[pwb].Text == "^" && watch[0] == mem[pwb].pm[0]) {
                skip = 1;
            } else if (terms[pwb].Type == TermType.Operator && MathMethods.Priority(t.Text) < MathMethods.Priority(terms[pwb].Text) && MathMethods.Priority(terms[pwb].Text) <= 8 && watch[0] >= mem[pwb].pm[0]) {
                skip = 1;
            }
            // For example, 10 terms, a one-term placeholder and a two-term value without a bracket
            // give 10-1+2=11.
            Term[] tr = new Term[value.Length + terms.Length - (end - begin + 1) + skip]; // Необходимый размер массива.
            int k = 0;
            // Переносим термы до начала блока выделения.
            for (; k < begin; k++) {
                tr[k] = terms[k];
            }
            int q = 0;
            for (; q < value.Length; q++) {
                tr[k] = value[q];
                k++;
            }
            if (skip == 1) {
                tr[k++] = new Term("(", TermType.Sign, 1);
            }
            q = end + 1;
            for (; k < tr.Length; ) {
                tr[k] = terms[q];
                k++; q++;
            }
            Terms = tr;
            // Устанавливаем курсор на вставленное выражение и очищаем область выделения.
            sel[0] = sel[1] = -1;
            // The caret goes to the last inserted term, not to any added bracket. A numeral gets
            // its last character, a word its end position, and any other term offset 0. Unit names
            // step back by one more.
            watch[0] = begin + value.Length - 1;
            if (tr[watch[0]].Type == TermType.Numeral) {
                watch[1] = tr[watch[0]].Text.Length - 1;
            } else if (tr[watch[0]].Type == TermType.Word) {
                watch[1] = tr[watch[0]].Text.Length;
            } else {
                watch[1] = 0;
            }
            if (IsUnitName(tr[watch[0]].Text)) {
                watch[1] -= 1;
            }
            // After a successful insertion, the error marker is cleared, the active state is
            // switched off, and an undo step is recorded.
            error = -1;
            ActiveStateChanger(false);
            UndoRedoManager("");
            PrePainter();
            RePainter();
        }

        /// <summary>
        /// Разбивает строку на отдельные буквы и производит вставку в редактор математических выражений.
        /// </summary>
        /// <param name="value">Последовательность знаков, вводимая с клавиатуры.</param>
        public override void Action(string value) {
            // The caret term index is saved before insertion so that a move can be detected
            // afterwards.
            int i = watch[0];
            if (value != "") {
                InsertManager(value);
                // An undo step is recorded only for non-empty input and only when InDate is false.
                if (!InDate) {
                    UndoRedoManager("");
                }
            }
            // Rename mode ends once the insertion has moved the caret to another term. The control
            // is repainted even for empty input.
            if (rename && i != watch[0]) {
                StopRename();
            }
            PrePainter();
            RePainter();
        }

        #endregion
    }
}

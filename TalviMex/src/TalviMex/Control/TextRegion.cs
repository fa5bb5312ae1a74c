/*
 * Implements an editable text region that keeps one text per language in a translations table,
 * keyed by the codes in the global language list, with currentText mirroring the entry for
 * currentLang. Mouse and key input move a caret index (watch), an anchor (tw) and a selection pair
 * (sel, copied into lastSelection), snapping selection ends to word boundaries. Action sends key
 * names or typed text through InsertManager, records a history step, then calls PrePainter and
 * RePainter so OnPaint can draw the laid-out words, highlight, underline and caret. Style setters
 * also record history, and AcceptHistoryStep restores a TextHistoryStep. TryGetTooltip draws the
 * other languages' texts into a bitmap.
 */
namespace TalviMex.Control
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class TextRegion : RegionBase, IRegionWithTooltip
    {
        /// <summary>
        /// Indexes into the base pen and brush arrays; ResetState and each word in OnPaint put them
        /// back to 0, 1 and 0.
        /// </summary>
        private int caretPenIndex;
        private int backBrushIndex;
        private int textBrushIndex;
        /// <summary>
        /// Height of "0" in the region font, used as the line step in MousePlace and as the caret
        /// length.
        /// </summary>
        private int lineHeight;
        /// <summary>
        /// Width of one space, used as the gap between words and as hit-test slack in MousePlace.
        /// </summary>
        private int spaceWidth;
        /// <summary>
        /// Pen used for the caret in OnPaint; set to 0 at the start of each paint and changed only
        /// when a selected word is drawn.
        /// </summary>
        private int paintedCaretPenIndex;
        /// <summary>
        /// Text for currentLang; the Text setter keeps it equal to that language's translations
        /// entry.
        /// </summary>
        private string currentText;
        private string fontName;
        private bool bold;
        private bool italic;
        private bool underline;
        /// <summary>
        /// Selection as of the last handled move or edit; InsertManager deletes or replaces this
        /// range, and OnMouseMove compares against it to skip needless repaints.
        /// </summary>
        private int[] lastSelection;
        private Point caretPosition;
        /// <summary>
        /// Graphics over a 1x1 bitmap, so text can be measured without painting.
        /// </summary>
        private Graphics measureGraphics;
        /// <summary>
        /// Parallel arrays read by OnPaint: each laid-out word, its pixel position, and whether it
        /// is selected.
        /// </summary>
        private string[] words;
        private Point[] wordPositions;
        private bool[] wordSelected;
        public string currentLang;
        /// <summary>
        /// Maps a language code to that language's text, with line breaks already normalised to
        /// "\r".
        /// </summary>
        private Hashtable translations;
        /// <summary>
        /// When not empty, OnPaint underlines the text and a left-button release inside the region
        /// calls LinkClick.
        /// </summary>
        public string link;
        /// <summary>
        /// Caret as a character index into Text; MousePlace also returns it unchanged when a click
        /// misses every line.
        /// </summary>
        public int watch;
        /// <summary>
        /// Anchor index set on mouse down and after each InsertManager call; a drag selects between
        /// it and watch.
        /// </summary>
        public int tw;
        /// <summary>
        /// Mouse-down point; OnMouseMove only starts a drag selection once the pointer is more than
        /// 2 px away from it.
        /// </summary>
        public int X;
        public int Y;
        public bool isclicked;
        public bool bmpcreate;
        public bool visi;
        /// <summary>
        /// Selection as [start, end) character indexes, with -1 in both slots meaning no selection.
        /// </summary>
        public int[] sel;

        /// <summary>
        /// Starts in the current global language with empty text and no styling; ResetState then
        /// sets the caret, selection and font metrics.
        /// </summary>
        public TextRegion()
        {
            this.translations = new Hashtable();
            this.currentLang = TalviMex.Manager.GlobalParams.CurLang3Letter;
            this.currentText = string.Empty;
            this.bold = false;
            this.underline = false;
            this.italic = false;
            this.link = string.Empty;
            this.fontName = string.Empty;
            this.ResetState();
        }

        /// <summary>
        /// Copies only translations whose keys appear in AvailableLanguages, so any other keys are
        /// dropped. ResetState then clears the caret and selection rather than copying them.
        /// </summary>
        public TextRegion(TextRegion value) : base(value)
        {
            int i;
            this.translations = new Hashtable();
            for (i = TalviMex.Manager.GlobalParams.AvailableLanguages.GetLength(0) - 1; i >= 0; i--)
            {
                if (value.translations.ContainsKey(TalviMex.Manager.GlobalParams.AvailableLanguages[i, 0]))
                {
                    this.translations.Add(TalviMex.Manager.GlobalParams.AvailableLanguages[i, 0], value.translations[TalviMex.Manager.GlobalParams.AvailableLanguages[i, 0]]);
                }
            }
            this.currentLang = value.currentLang;
            this.currentText = value.currentText;
            this.bold = value.Bold;
            this.underline = value.Underline;
            this.italic = value.Italic;
            this.link = value.link;
            this.fontName = value.FontName;
            this.ResetState();
        }

        /// <summary>
        /// Each style setter records a history step only when the value actually changes.
        /// </summary>
        public string FontName
        {
            get
            {
                return this.fontName;
            }
            set
            {
                if (this.fontName != value)
                {
                    this.fontName = value;
                    this.HistoryManager("fontName");
                }
            }
        }
        public bool Bold
        {
            get
            {
                return this.bold;
            }
            set
            {
                if (this.bold != value)
                {
                    this.bold = value;
                    this.HistoryManager("bold");
                }
            }
        }
        public bool Italic
        {
            get
            {
                return this.italic;
            }
            set
            {
                if (this.italic != value)
                {
                    this.italic = value;
                    this.HistoryManager("italic");
                }
            }
        }
        public bool Underline
        {
            get
            {
                return this.underline;
            }
            set
            {
                if (this.underline != value)
                {
                    this.underline = value;
                    this.HistoryManager("underline");
                }
            }
        }
        /// <summary>
        /// The setter normalises line breaks, stores the text under currentLang (adding the key
        /// when it is missing) and updates currentText. It neither records history nor repaints;
        /// Action does both.
        /// </summary>
        public string Text
        {
            get
            {
                return this.currentText;
            }
            set
            {
                value = this.StringModifier(value);
                if (this.translations.ContainsKey(this.currentLang))
                {
                    this.translations[this.currentLang] = value;
                }
                else
                {
                    this.translations.Add(this.currentLang, value);
                }
                this.currentText = value;
            }
        }
        /// <summary>
        /// The language is switched first, so the Text setter stores the text under the new
        /// language.
        /// </summary>
        public void SetText(string text, string lang)
        {
            this.currentLang = lang;
            this.Text = text;
        }
        /// <summary>
        /// Chooses the language to show: the current global language if it has a translation,
        /// otherwise "ENU", otherwise the lowest-indexed language that has one (the loop runs
        /// downward, so fallback ends on the smallest index), and "ENU" when the table is empty.
        /// For example, if only indexes 3 and 1 have texts and neither is current or "ENU", index 1
        /// is chosen.
        /// </summary>
        public void SetCurrentText()
        {
            int index = -1;
            int display = -1;
            int fallback = -1;
            string text;
            for (int i = TalviMex.Manager.GlobalParams.AvailableLanguages.GetLength(0) - 1; i >= 0; i--)
            {
                if (this.translations.ContainsKey(TalviMex.Manager.GlobalParams.AvailableLanguages[i, 0]))
                {
                    fallback = i;
                    if (TalviMex.Manager.GlobalParams.AvailableLanguages[i, 0] == "ENU")
                    {
                        index = i;
                    }
                    if (TalviMex.Manager.GlobalParams.AvailableLanguages[i, 0] == TalviMex.Manager.GlobalParams.CurLang3Letter)
                    {
                        display = i;
                    }
                }
            }
            if (display != -1)
            {
                text = TalviMex.Manager.GlobalParams.AvailableLanguages[display, 0];
            }
            else if (index != -1)
            {
                text = TalviMex.Manager.GlobalParams.AvailableLanguages[index, 0];
            }
            else if (fallback != -1)
            {
                text = TalviMex.Manager.GlobalParams.AvailableLanguages[fallback, 0];
            }
            else
            {
                text = "ENU";
            }
            // A Hashtable indexer returns null for a missing key, so a default "ENU" with no entry
            // leaves the language unchanged. ResetState runs either way.
            if ((this.currentLang != text) && (this.translations[text] != null))
            {
                this.currentLang = text;
                this.currentText = this.translations[this.currentLang].ToString();
                this.PrePainter();
                this.RePainter();
            }
            this.ResetState();
        }
        /// <summary>
        /// Switches to lang and repaints. When lang has no entry, the Text setter adds an empty
        /// one, so afterwards the language counts as present.
        /// </summary>
        public void ShowText(string lang)
        {
            this.currentLang = lang;
            if (this.translations.ContainsKey(lang))
            {
                this.currentText = this.translations[this.currentLang].ToString();
            }
            else
            {
                this.Text = string.Empty;
            }
            this.ResetState();
            this.PrePainter();
            this.RePainter();
        }
        public string GetText(string lang)
        {
            if (this.translations.ContainsKey(lang))
            {
                return this.translations[lang].ToString();
            }
            return string.Empty;
        }
        /// <summary>
        /// Refuses to remove the last remaining translation and returns false. Otherwise it removes
        /// the current language and lets SetCurrentText choose and show a replacement.
        /// </summary>
        public bool RemoveText()
        {
            if (this.translations.Count > 1)
            {
                this.translations.Remove(this.currentLang);
                this.SetCurrentText();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns paint indexes, caret, selection and drag flags to their start values, puts the
        /// caret at index 0, and re-measures lineHeight and spaceWidth from the current Font.
        /// </summary>
        private void ResetState()
        {
            this.caretPenIndex = 0;
            this.backBrushIndex = 1;
            this.textBrushIndex = 0;
            this.paintedCaretPenIndex = 0;
            this.caretPosition = Point.Empty;
            this.isclicked = false;
            this.bmpcreate = false;
            this.visi = true;
            this.watch = 0;
            this.sel = new int[] { -1, -1 };
            this.lastSelection = new int[] { -1, -1 };
            this.measureGraphics = Graphics.FromImage(new Bitmap(1, 1));
            this.lineHeight = (int)this.measureGraphics.MeasureString("0", this.Font).Height;
            this.spaceWidth = (int)this.measureGraphics.MeasureString(" ", this.Font).Width;
        }
        public override TalviMex.Control.CursorType GetCursorType(MouseEventArgs e)
        {
            return TalviMex.Control.CursorType.Text;
        }
        /// <summary>
        /// Dragging selects between the anchor tw and the hovered index. A backward drag extends
        /// the start left to the start of its word, and either way the end extends right past the
        /// next non-alphanumeric character. For example, with Text "ab cd", tw 0 and a hover at 1,
        /// sel becomes [0, 3], which includes the trailing space.
        /// </summary>
        public override void OnMouseMove(MouseEventArgs e)
        {
            if (this.isclicked && ((((e.X < (this.X - 2)) || (e.X > (this.X + 2))) || (e.Y < (this.Y - 2))) || (e.Y > (this.Y + 2))))
            {
                this.watch = this.MousePlace(e.X, e.Y);
                if (this.watch >= this.tw)
                {
                    this.sel[0] = this.tw;
                    this.sel[1] = this.watch;
                }
                else
                {
                    this.sel[0] = this.watch;
                    this.sel[1] = this.tw;
                    while (this.sel[0] > 0)
                    {
                        if (!char.IsLetterOrDigit(this.Text[this.sel[0] - 1]))
                        {
                            break;
                        }
                        this.sel[0]--;
                    }
                }
                while (this.sel[1] < this.Text.Length)
                {
                    this.sel[1]++;
                    if (!char.IsLetterOrDigit(this.Text[this.sel[1] - 1]))
                    {
                        break;
                    }
                }
                // Repaints only when the selection range actually changed.
                if ((this.lastSelection[0] != this.sel[0]) || (this.lastSelection[1] != this.sel[1]))
                {
                    this.lastSelection[0] = this.sel[0];
                    this.lastSelection[1] = this.sel[1];
                    this.PrePainter();
                    this.RePainter();
                }
            }
        }
        public override void OnMouseDown(MouseEventArgs e)
        {
            bool redraw = false;
            // Remembers whether a selection existed, because clearing it below needs a repaint.
            if ((this.sel[0] != -1) || (this.sel[1] != -1))
            {
                redraw = true;
            }
            this.isclicked = true;
            this.sel[0] = this.sel[1] = this.lastSelection[0] = this.lastSelection[1] = -1;
            this.X = e.X;
            this.Y = e.Y;
            this.tw = this.MousePlace(e.X, e.Y);
            // A second press while dblclick is still enabled, on the same index as the caret,
            // selects from there to just past the end of the word.
            if ((this.dblclick.Enabled && (this.watch >= 0)) && (this.tw == this.watch))
            {
                redraw = true;
                this.dblclick.Enabled = false;
                this.sel = new int[] { this.tw, this.tw };
                while (this.sel[1] < this.Text.Length)
                {
                    this.sel[1]++;
                    if (!char.IsLetterOrDigit(this.Text[this.sel[1] - 1]))
                    {
                        break;
                    }
                }
            }
            this.dblclick.Enabled = true;
            // Repaints if the caret moved, the region was not focused, or the selection changed.
            if (((this.watch != this.tw) || !this.Focused) || redraw)
            {
                this.Focused = true;
                this.watch = this.tw;
                this.PrePainter();
                this.RePainter();
            }
        }
        public override void OnMouseUp(MouseEventArgs e)
        {
            this.isclicked = false;
            // A link fires only on a left-button release inside the region's Right and Bottom
            // bounds.
            if ((((this.link != string.Empty) && ((e.X >= 0) && (e.X < base.Right))) && ((e.Y > 0) && (e.Y < base.Bottom))) && (e.Button == MouseButtons.Left))
            {
                this.LinkClick();
            }
        }
        /// <summary>
        /// Maps a pixel point to a character index by walking words laid out left to right, with
        /// "\r" starting a new line. Every line is lineHeight tall, and words are separated by
        /// spaceWidth.
        /// </summary>
        public int MousePlace(int x, int y)
        {
            // Padding "\r" keeps indexes aligned: "ab\rcd" becomes parts "ab", "\r", "cd". The
            // added space after "ab" counts 1 for the "\r" itself, and the "\r" part adds nothing,
            // so "cd" starts at index 3 as in the original.
            string text = this.currentText.Replace("\r", " \r ");
            int position = this.watch;
            if (this.measureGraphics == null)
            {
                this.measureGraphics = Graphics.FromImage(new Bitmap(1, 1));
            }
            Point point = new Point(0, 0);
            // Splits on spaces only; each "\r" is padded with spaces, so a line break is a part of
            // its own.
            string[] parts = text.Split(new char[] { ' ' });
            int charIndex = 0;
            int maxWidth = 0;
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i] == "\r")
                {
                    point.X = 0;
                    point.Y += this.lineHeight;
                }
                else
                {
                    SizeF wordSize = this.measureGraphics.MeasureString(parts[i].ToString(), this.Font);
                    // A word is hit when y is on its line and x lies from 1.5 space widths before
                    // its start to half a space past its end.
                    if ((((y >= point.Y) && (y <= (point.Y + this.lineHeight))) && (x >= (point.X - ((this.spaceWidth * 3) / 2)))) && (x <= (point.X + (wordSize.Width + (this.spaceWidth / 2)))))
                    {
                        bool found = false;
                        // Finds the character boundary j whose window, from offset minus 1.5
                        // spaces to offset plus half a space, contains x. With spaceWidth 4 that
                        // window is offset-6 to offset+2. If no boundary matches, the caret goes
                        // to the start of the word.
                        for (int j = 0; j <= parts[i].Length; j++)
                        {
                            int offset = (j > 0) ? ((int)this.measureGraphics.MeasureString(parts[i].Substring(0, j).ToString(), this.Font).Width) : 0;
                            if ((x >= ((point.X + offset) - ((this.spaceWidth * 3) / 2))) && (x <= ((point.X + offset) + (this.spaceWidth / 2))))
                            {
                                position = charIndex + j;
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            position = charIndex;
                        }
                        break;
                    }
                    // A miss on the clicked line puts the caret after this word for now, so a
                    // click past the end of a line lands after its last word. A later hit replaces
                    // this.
                    if ((y >= point.Y) && (y <= (point.Y + this.lineHeight)))
                    {
                        position = charIndex + parts[i].Length;
                    }
                    point.X += (int)wordSize.Width;
                    if (point.X > maxWidth)
                    {
                        maxWidth = point.X;
                    }
                    point.X += this.spaceWidth;
                    // The +1 counts the space that separated this part from the next one.
                    charIndex += parts[i].Length + 1;
                }
            }
            return position;
        }
        /// <summary>
        /// Converts "\r\n" to "\r" first, then any remaining "\n" to "\r", so each line break
        /// becomes one "\r".
        /// </summary>
        public string StringModifier(string value)
        {
            return value.Replace("\r\n", "\r").Replace("\n", "\r");
        }
        /// <summary>
        /// Interprets value either as a key name given as a string (delete, backspace, arrows, Ctrl
        /// or Shift with arrows) or as text to insert. The caret and the anchor end up on the same
        /// index.
        /// </summary>
        public void InsertManager(string value)
        {
            value = this.StringModifier(value);
            if (((((value == "SendKeys.Delete()") || (value == "Keys.Delete")) || (value == "Keys.Back")) || (value == "Keys.BackSpace")))
            {
                // With a non-empty selection, every delete key removes [start, end) and puts the
                // caret at the start, but only when the caret is past index 0.
                if (((this.lastSelection[0] != -1) && (this.lastSelection[1] != -1)) && (this.lastSelection[0] != this.lastSelection[1]))
                {
                    if ((this.Text.Length > 0) && (this.watch > 0))
                    {
                        // The count is the selection width, so exactly [start, end) is removed.
                        int count = this.lastSelection[1] - this.lastSelection[0];
                        this.Text = this.Text.Remove((this.lastSelection[0] < 0) ? 0 : this.lastSelection[0], count);
                        this.watch = this.lastSelection[0];
                    }
                }
                else if ((value == "Keys.Back") || (value == "Keys.BackSpace"))
                {
                    if ((this.Text.Length > 0) && (this.watch > 0))
                    {
                        this.Text = this.Text.Remove(this.watch - 1, 1);
                        this.watch--;
                    }
                }
                else if (((value == "Keys.Delete") && (this.Text.Length > 0)) && (this.watch < this.Text.Length))
                {
                    this.Text = this.Text.Remove(this.watch, 1);
                }
            }
            else if ((value == "Keys.Left") || (value == "SendKeys.Left()"))
            {
                if ((this.Text.Length > 0) && (this.watch > 0))
                {
                    this.watch--;
                }
            }
            else if ((value == "Keys.Right") || (value == "SendKeys.Right()"))
            {
                if (this.Text.Length > this.watch)
                {
                    this.watch++;
                }
            }
            else if (value == "Keys.Control | Keys.Left")
            {
                if ((this.Text.Length > 0) && (this.watch > 0))
                {
                    this.watch--;
                }
                while (this.watch > 0)
                {
                    if (!char.IsLetterOrDigit(this.Text[this.watch - 1]))
                    {
                        break;
                    }
                    this.watch--;
                }
            }
            else if (value == "Keys.Control | Keys.Right")
            {
                if (this.Text.Length > this.watch)
                {
                    this.watch++;
                }
                while (this.watch < this.Text.Length)
                {
                    this.watch++;
                    if (!char.IsLetterOrDigit(this.Text[this.watch - 1]))
                    {
                        break;
                    }
                }
            }
            else if (value == "Keys.Shift | Keys.Left")
            {
                if ((this.Text.Length > 0) && (this.watch > 0))
                {
                    this.watch--;
                    this.sel[0] = this.watch;
                }
                while (this.sel[0] > 0)
                {
                    if (!char.IsLetterOrDigit(this.Text[this.sel[0] - 1]))
                    {
                        break;
                    }
                    this.sel[0]--;
                }
                if (this.sel[1] == -1)
                {
                    this.sel[1] = this.watch;
                    while (this.sel[1] < this.Text.Length)
                    {
                        this.sel[1]++;
                        if (!char.IsLetterOrDigit(this.Text[this.sel[1] - 1]))
                        {
                            break;
                        }
                    }
                }
                this.watch = this.sel[0];
            }
            else if (value == "Keys.Shift | Keys.Right")
            {
                if (this.Text.Length > this.watch)
                {
                    this.watch++;
                    this.sel[1] = this.watch;
                }
                if (this.sel[0] == -1)
                {
                    this.sel[0] = this.watch;
                    while (this.sel[0] > 0)
                    {
                        if (!char.IsLetterOrDigit(this.Text[this.sel[0] - 1]))
                        {
                            break;
                        }
                        this.sel[0]--;
                    }
                }
                while (this.sel[1] < this.Text.Length)
                {
                    this.sel[1]++;
                    if (!char.IsLetterOrDigit(this.Text[this.sel[1] - 1]))
                    {
                        break;
                    }
                }
                this.watch = this.sel[1];
            }
            else
            {
                // Typed text replaces any selection, then goes in at the caret. For example,
                // "hello" with selection [1, 3] and "X" becomes "hlo", then "hXlo", with the caret
                // at 2.
                if ((this.lastSelection[0] != -1) && (this.lastSelection[1] != -1))
                {
                    if (this.lastSelection[0] != this.lastSelection[1])
                    {
                        int count = this.lastSelection[1] - this.lastSelection[0];
                        this.Text = this.Text.Remove((this.lastSelection[0] < 0) ? 0 : this.lastSelection[0], count);
                        this.watch = this.lastSelection[0];
                    }
                }
                this.Text = this.Text.Insert((this.watch >= 0) ? this.watch : 0, value);
                this.watch += value.Length;
            }
            // The anchor follows the caret, so the next drag or Shift step starts here.
            this.tw = this.watch;
            // Only the Shift moves keep a selection; every other key clears it. lastSelection then
            // mirrors the result.
            if ((value != "Keys.Shift | Keys.Left") && (value != "Keys.Shift | Keys.Right"))
            {
                this.sel[0] = this.sel[1] = -1;
            }
            this.lastSelection[0] = this.sel[0];
            this.lastSelection[1] = this.sel[1];
        }
        /// <summary>
        /// Returns null when there is no selection, otherwise the text in [sel[0], sel[1]).
        /// </summary>
        public string GetSelectedItems()
        {
            if ((this.sel[0] == -1) && (this.sel[1] == -1))
            {
                return null;
            }
            return this.currentText.Substring(this.sel[0], this.sel[1] - this.sel[0]);
        }
        /// <summary>
        /// An empty value only repaints. Otherwise the edit is applied and a history step is
        /// offered before repainting.
        /// </summary>
        public override void Action(string value)
        {
            if (value != string.Empty)
            {
                this.InsertManager(value);
                this.HistoryManager(string.Empty);
            }
            this.PrePainter();
            this.RePainter();
        }
        public override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // PrePainter runs first if the layout arrays have not been built yet.
            if (this.words == null)
            {
                this.PrePainter();
            }
            this.paintedCaretPenIndex = 0;
            for (int i = 0; i < this.words.Length; i++)
            {
                // Selected words in a focused region get a background drawn with brush 2 and text
                // drawn with brush 3. The box includes the following space unless the next word is
                // a line break.
                if (this.wordSelected[i] && this.Focused)
                {
                    this.paintedCaretPenIndex = this.caretPenIndex;
                    this.caretPenIndex = 1;
                    this.backBrushIndex = 2;
                    this.textBrushIndex = 3;
                    SizeF spaceSize = e.Graphics.MeasureString(" ", this.Font);
                    SizeF wordSize = (this.words[i].Length <= 0) ? spaceSize : e.Graphics.MeasureString(this.words[i], this.Font);
                    if ((this.words.Length > (i + 1)) && (this.words[i + 1] != "\r"))
                    {
                        wordSize.Width += spaceSize.Width;
                    }
                    e.Graphics.FillRectangle(this.brush[this.backBrushIndex], (int)(e.ClipRectangle.X + this.wordPositions[i].X), (int)(e.ClipRectangle.Y + this.wordPositions[i].Y), (int)wordSize.Width, (int)wordSize.Height);
                }
                // Underlined text and links draw two "_" glyphs covering the width just left of
                // the word. This is skipped for words at the left edge.
                if ((this.Underline || !string.IsNullOrEmpty(this.link)))
                {
                    int underscoreWidth = (int)e.Graphics.MeasureString("_", this.Font).Width;
                    if ((this.wordPositions[i].X - underscoreWidth) >= 0)
                    {
                        e.Graphics.DrawString("_", this.Font, this.brush[this.textBrushIndex], (float)(e.ClipRectangle.X + (this.wordPositions[i].X - underscoreWidth)), (float)(e.ClipRectangle.Y + this.wordPositions[i].Y));
                        e.Graphics.DrawString("_", this.Font, this.brush[this.textBrushIndex], (float)(e.ClipRectangle.X + (this.wordPositions[i].X - (underscoreWidth / 2))), (float)(e.ClipRectangle.Y + this.wordPositions[i].Y));
                    }
                }
                e.Graphics.DrawString(this.words[i].ToString(), this.Font, this.brush[this.textBrushIndex], (float)(e.ClipRectangle.X + this.wordPositions[i].X), (float)(e.ClipRectangle.Y + this.wordPositions[i].Y));
                // Indexes return to their defaults after each word, so only selected words use the
                // highlight colours.
                this.caretPenIndex = 0;
                this.backBrushIndex = 1;
                this.textBrushIndex = 0;
            }
            // The caret is a vertical line one lineHeight tall, drawn only when the caret index is
            // valid and the region has focus.
            if ((this.watch >= 0) && this.Focused)
            {
                if ((this.sel[0] != -1) && (this.sel[1] != -1))
                {
                    this.caretPenIndex = 1;
                }
                e.Graphics.DrawLine(this.pen[this.paintedCaretPenIndex], (int)(e.ClipRectangle.X + this.caretPosition.X), (int)(e.ClipRectangle.Y + this.caretPosition.Y), (int)(e.ClipRectangle.X + this.caretPosition.X), ((e.ClipRectangle.Y + this.caretPosition.Y) + this.lineHeight) - 1);
            }
        }

        /// <summary>
        /// If the region's location, colours, font height or border differ from the current history
        /// step, pushes a plain HistoryStepBase. Otherwise, over a TextHistoryStep, it labels
        /// referer with the first changed field, checked in the order text, font, bold, italic,
        /// underline, and records nothing if none changed. Empty text is never recorded, and the
        /// very first step is labelled "text".
        /// </summary>
        public override void HistoryManager(string referer)
        {
            int index = this.UnReDoPoint;
            if (index >= 0)
            {
                if ((this.UnReDO[index].Location != this.Location) || ((((this.UnReDO[index].TextColor != this.TextColor) || (this.UnReDO[index].BackColor != this.BackColor)) || (this.UnReDO[index].FontHeight != this.FontHeight)) || (this.UnReDO[index].Border != this.Border)))
                {
                    this.referer = referer;
                    base.PushHistoryStep(new HistoryStepBase());
                    return;
                }
                if (this.UnReDO[index] is TextHistoryStep)
                {
                    TextHistoryStep step = (TextHistoryStep) this.UnReDO[index];
                    bool changed = false;
                    if (this.Text != step.Text)
                    {
                        this.referer = "text";
                        changed = true;
                    }
                    else if (this.FontName != step.FontName)
                    {
                        this.referer = "fontName";
                        changed = true;
                    }
                    else if (this.Bold != step.Bold)
                    {
                        this.referer = "bold";
                        changed = true;
                    }
                    else if (this.Italic != step.Italic)
                    {
                        this.referer = "italic";
                        changed = true;
                    }
                    else if (this.Underline != step.Underline)
                    {
                        this.referer = "underline";
                        changed = true;
                    }
                    if (!changed)
                    {
                        return;
                    }
                }
            }
            if (string.IsNullOrEmpty(this.Text))
            {
                return;
            }
            if (this.UnReDoPoint == -1)
            {
                this.referer = "text";
            }
            base.PushHistoryStep(new TextHistoryStep(this.Text, this.FontName, this.Bold, this.Italic, this.Underline, this.sel, this.watch));
        }
        /// <summary>
        /// Style fields are set directly instead of through their properties, so restoring a step
        /// does not push new history. The selection is copied element by element into the existing
        /// sel array. The base class then restores the common properties.
        /// </summary>
        protected override void AcceptHistoryStep(HistoryStepBase unReDo_Common)
        {
            if (unReDo_Common is TextHistoryStep)
            {
                TextHistoryStep step = (TextHistoryStep) unReDo_Common;
                this.Text = step.Text;
                this.fontName = step.FontName;
                this.bold = step.Bold;
                this.italic = step.Italic;
                this.underline = step.Underline;
                for (int i = 1; i >= 0; i--)
                {
                    this.sel[i] = step.Selection[i];
                }
                this.watch = step.Caret;
            }
            base.AcceptHistoryStep(unReDo_Common);
        }
        /// <summary>
        /// Clears only the current language's text, then resets the caret and selection before the
        /// base history reset.
        /// </summary>
        public override void InitHistory()
        {
            this.Text = string.Empty;
            this.watch = 0;
            this.sel = new int[] { -1, -1 };
            base.InitHistory();
        }
        public override RegionBase Clone()
        {
            return new TextRegion(this);
        }
        public override string ToString()
        {
            return this.currentText;
        }

        /// <summary>
        /// Returns false with a null bitmap when the region is focused or no other language has
        /// text. Otherwise each other non-empty translation becomes one row: a bold caption from
        /// column 1 of AvailableLanguages, and the text with "\r" turned into "\n" so that it draws
        /// on several lines.
        /// </summary>
        public bool TryGetTooltip(out Bitmap bmp)
        {
            bmp = null;
            if (!base.Focused)
            {
                List<TooltipLine> list = new List<TooltipLine>();
                int captionWidth = 0;
                int textWidth = 0;
                int height = 0;
                Font regularFont = new Font("Lucida Console", 8.25f, FontStyle.Regular);
                Font boldFont = new Font("Lucida Console", 8.25f, FontStyle.Bold);
                Graphics graphics = Graphics.FromImage(new Bitmap(1, 1));
                // Runs from the last language to the first, so rows appear in reverse order of
                // AvailableLanguages.
                for (int i = TalviMex.Manager.GlobalParams.AvailableLanguages.GetLength(0) - 1; i >= 0; i--)
                {
                    if (this.currentLang == TalviMex.Manager.GlobalParams.AvailableLanguages[i, 0])
                    {
                        continue;
                    }
                    string text = this.GetText(TalviMex.Manager.GlobalParams.AvailableLanguages[i, 0]);
                    if (!string.IsNullOrEmpty(text))
                    {
                        list.Add(new TooltipLine(TalviMex.Manager.GlobalParams.AvailableLanguages[i, 1] + "\x0002", text.Replace('\r', '\n'), graphics.MeasureString(TalviMex.Manager.GlobalParams.AvailableLanguages[i, 1] + "\x0002", boldFont), graphics.MeasureString(text.Replace('\r', '\n'), regularFont)));
                        if (captionWidth < list[list.Count - 1].CaptionSize.Width)
                        {
                            captionWidth = list[list.Count - 1].CaptionSize.Width;
                        }
                        if (textWidth < list[list.Count - 1].TextSize.Width)
                        {
                            textWidth = list[list.Count - 1].TextSize.Width;
                        }
                        height += list[list.Count - 1].TextSize.Height + 3;
                    }
                }
                if (list.Count == 0)
                {
                    return false;
                }
                // Width is the widest caption plus the widest text plus 5. Height is each text
                // height plus 3, plus 2. For example, rows 12 and 24 px tall give 12+3+24+3+2 =
                // 44.
                bmp = new Bitmap((captionWidth + textWidth) + 5, height + 2);
                using (Brush brush = new SolidBrush(SystemColors.InfoText))
                {
                    using (graphics = Graphics.FromImage(bmp))
                    {
                        graphics.Clear(SystemColors.Info);
                        int row = 0;
                        int top = 1;
                        while (row < list.Count)
                        {
                            graphics.DrawString(list[row].Caption, boldFont, brush, 1f, (float)top);
                            graphics.DrawString(list[row].Text, regularFont, brush, (float)(captionWidth + 4), (float)top);
                            top += list[row].TextSize.Height + 3;
                            row++;
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Snapshot of text, style, selection and caret for undo and redo.
        /// </summary>
        internal sealed class TextHistoryStep : HistoryStepBase
        {
            public string Text;
            public string FontName;
            public int[] Selection;
            public int Caret;
            private int index;
            public bool Bold;
            public bool Italic;
            public bool Underline;

            public TextHistoryStep(string text, string fontName, bool bold, bool italic, bool underline, int[] selection, int caret) : base()
            {
                this.Text = text;
                this.FontName = fontName;
                this.Bold = bold;
                this.Italic = italic;
                this.Underline = underline;
                // Copies the selection into a new array, so later changes to sel do not alter a
                // recorded step.
                this.Selection = new int[2];
                this.index = 1;
                while (this.index >= 0)
                {
                    this.Selection[this.index] = selection[this.index];
                    this.index--;
                }
                this.Caret = caret;
            }
        }

        /// <summary>
        /// One tooltip row, with float sizes truncated to whole pixels.
        /// </summary>
        private sealed class TooltipLine
        {
            public string Caption;
            public string Text;
            public Size CaptionSize;
            public Size TextSize;

            public TooltipLine(string caption, string text, SizeF captionSize, SizeF textSize)
            {
                this.Caption = caption;
                this.Text = text;
                this.CaptionSize = new Size((int) captionSize.Width, (int) captionSize.Height);
                this.TextSize = new Size((int) textSize.Width, (int) textSize.Height);
            }
        }
    }
}

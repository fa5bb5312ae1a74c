/*
 * Implements an editable, multi-language text item. It keeps one string per language code and
 * mirrors the active one in the text field. Typed strings and command keywords arrive through
 * Action, which calls InsertManager to edit the text, the caret (watch) and the selection (sel,
 * sl), then records an undo snapshot and repaints. PrePainter splits the text into space-separated
 * words, starts a new line at each '\r', and stores each word's origin, its selected flag and the
 * caret point; it also resizes the control. OnPaint draws only from that stored layout, so
 * PrePainter must run after every text or selection change. MousePlace uses the same layout rules
 * to turn a point back into a character index.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using TalviMex.Manager;

namespace TalviMex.Control
{
    public partial class TextControl : CommonControl
    {
        #region Field
        /// <summary>
        /// Maps language codes to their strings; strings set through Text are already normalized by
        /// StringModifier.
        /// </summary>
        Hashtable langText;
        string text;

        string fontName;
        bool bold;
        bool italic;
        bool underline;

		public string currentLang;

        public string link;
        /// <summary>
        /// Caret index into text, from 0 to text.Length; MousePlace also returns it when the point
        /// misses every line.
        /// </summary>
        public int watch;
        /// <summary>
        /// Anchor index where the mouse went down; keyboard edits reset it to the caret.
        /// </summary>
        public int tw;
        /// <summary>
        /// Mouse-down position; a drag selection starts only after the pointer moves more than 2
        /// pixels from here.
        /// </summary>
        public int X, Y;

        public bool isclicked;
        public bool bmpcreate, visi;
        /// <summary>
        /// Selection as [start, end) character indices; -1, -1 means no selection.
        /// </summary>
        public int[] sel;
        /// <summary>
        /// Last applied selection; InsertManager deletes this range, and OnMouseMove compares
        /// against it to skip redundant repaints.
        /// </summary>
        private int[] sl;

        private Point cur;
		private Graphics g;
		/// <summary>
		/// a, b and c index the brush array while painting, and LC picks the caret pen; Vert is the
		/// line height and Hor the width of a space.
		/// </summary>
		private int a, c, Vert, Hor, LC;
        private int b = 1;

        /// <summary>
        /// words, wor and selected are parallel arrays rebuilt by PrePainter and read by OnPaint.
        /// </summary>
        private string[] words;
        private Point[] wor;
        private bool[] selected;
        #endregion

        #region Property

        public String FontName
        {
            get { return fontName; }
            set
            {
                // An undo entry is recorded only when the value really changes; the same applies
                // to Bold, Italic and Underline.
                if (fontName != value)
                {
                    fontName = value;

                    UndoRedoManager("fontName");
                }
            }
        }

        public bool Bold
        {
            get { return bold; }
            set
            {
                if (bold != value)
                {
                    bold = value;

                    UndoRedoManager("bold");
                }
            }
        }

        public bool Italic
        {
            get { return italic; }
            set
            {
                if (italic != value)
                {
                    italic = value;

                    UndoRedoManager("italic");
                }
            }
        }

        public bool Underline
        {
            get { return underline; }
            set
            {
                if (underline != value)
                {
                    underline = value;

                    UndoRedoManager("underline");
                }
            }
        }

        public String Text
        {
            get { return text; }
            set
            {
                // Normalizes line breaks, then stores the value under currentLang so text and
                // langText stay in step; it neither repaints nor records undo.
                value = StringModifier(value);

                if (langText.ContainsKey(currentLang))
                    langText[currentLang] = value;
                else
                    langText.Add(currentLang, value);
                text = value;
            }
        }

        #endregion

        #region LangTextFunction

        public void SetText(String text, string lang)
        {
            currentLang = lang;

            Text = text;
        }

        /// <summary>
        /// Picks the language to show in this order: the current UI language if stored, then ENG,
        /// then the stored language listed first in AvailableLanguages (the loop runs backward, so
        /// idxLast ends on the lowest index), then "ENG". Example: stored {FIN, ENG} with UI
        /// language SWE selects ENG.
        /// </summary>
        public void SetCurrentText()
        {
            int idxEng = -1;
            int idxCur = -1;
            int idxLast = -1;
            string lang;
                
            for (int i = GlobalParams.AvailableLanguages.GetLength(0) - 1; i >= 0; i--)
            {
                if (langText.ContainsKey(GlobalParams.AvailableLanguages[i, 0]))
                {
                    idxLast = i;
                    if (GlobalParams.AvailableLanguages[i, 0] == "ENG")
                        idxEng = i;
                    if (GlobalParams.AvailableLanguages[i, 0] == GlobalParams.CurLang3Letter)
                        idxCur = i;
                }
            }

            if (idxCur != -1)
                lang = GlobalParams.AvailableLanguages[idxCur, 0];
            else
                if (idxEng != -1)
                    lang = GlobalParams.AvailableLanguages[idxEng, 0];
                else
                    if (idxLast != -1)
                        lang = GlobalParams.AvailableLanguages[idxLast, 0];
                    else
                        lang = "ENG";

            // Switches only when the choice differs and has a stored value; a Hashtable returns
            // null for a missing key, so the "ENG" fallback on an empty table switches nothing.
            if (currentLang != lang && langText[lang] != null)
            {
                currentLang = lang;
                text = langText[currentLang].ToString();
                PrePainter();
                RePainter();
            }

            // Caret and selection are reset even when the language stays the same.
            Init();
        }

        /// <summary>
        /// Unlike SetCurrentText, this switches unconditionally; a missing language goes through
        /// the Text setter, which adds an empty entry for it.
        /// </summary>
        public void ShowText(string lang)
        {
            currentLang = lang;
            
            if(langText.ContainsKey(lang))
                text = langText[currentLang].ToString();
            else
                Text = String.Empty;


            Init();
            PrePainter(); RePainter();
        }

        public String GetText(string lang)
        {
            if (langText.ContainsKey(lang))
                return langText[lang].ToString();
            else
                return String.Empty;
        }

        /// <summary>
        /// Refuses to remove the last remaining language, so this path never empties langText, then
        /// re-picks the shown language.
        /// </summary>
        public bool RemoveText()
        {
            if (langText.Count > 1)
            {
                langText.Remove(currentLang);
                SetCurrentText();

                return true;
            }
            else
                return false;
        }

        #endregion

        #region Constructors

        public TextControl()
        {
            langText = new Hashtable();
            currentLang = GlobalParams.CurLang3Letter;
            text = "";
            bold = false;
            underline = false;
            italic = false;
            link = "";
            fontName = "";

            Init();
        }

        public TextControl(TextControl value) : base(value)
        {
            langText = new Hashtable();
            // Only entries whose keys appear in AvailableLanguages are carried over.
            for (int i = GlobalParams.AvailableLanguages.GetLength(0) - 1; i >= 0; i--)
            {
                if (value.langText.ContainsKey(GlobalParams.AvailableLanguages[i, 0]))
                    langText.Add(GlobalParams.AvailableLanguages[i, 0], value.langText[GlobalParams.AvailableLanguages[i, 0]]);
            }

            currentLang = value.currentLang;
            text = value.text;
            bold = value.Bold;
            underline = value.Underline;
            italic = value.Italic;
            link = value.link;
            fontName = value.FontName;

            Init();
        }

        #endregion

        /// <summary>
        /// Resets the caret to 0, clears the selection and drag state, and creates a 1x1 bitmap
        /// graphics used only for measuring; PrePainter recomputes Vert and Hor after it rebuilds
        /// Font.
        /// </summary>
        private void Init()
        {
            cur = Point.Empty;
            isclicked = bmpcreate = false;
            visi = true;
            watch = 0;
            sel = new int[] { -1, -1 };
            sl = new int[] { -1, -1 };

            g = Graphics.FromImage(new Bitmap(1, 1));
            Vert = (int)(g.MeasureString("Х", Font).Height);
            Hor = (int)(g.MeasureString(" ", Font).Width);
        }

        #region Mouse/Keyboard Function
        public override CursorType GetCursorType(MouseEventArgs e)
        {
            return CursorType.Text;
        }

		public override void OnMouseMove(MouseEventArgs e)
		{
			// While the button is held, the selection spans from the anchor tw to the pointer.
			// When dragging backward, the start snaps back to its word start. The end always
			// extends past the rest of the word and its following separator. Example: in "ab cd"
			// with tw 0 and the pointer at 1, sel goes from [0,1] to [0,3].
			if (isclicked)
			{
                if (e.X < X - 2 || e.X > X + 2 || e.Y < Y - 2 || e.Y > Y + 2)
                {
					watch = MousePlace(e.X, e.Y);

					if (watch >= tw)
                    {
						sel[0] = tw;
						sel[1] = watch;
					}
					else
					{
						sel[0] = watch;
						sel[1] = tw;

                        while (sel[0] > 0)
                        {
                            if (Char.IsLetterOrDigit(Text[sel[0] - 1]))
                                sel[0]--;
                            else
                                break;
                        }
					}

                    while (sel[1] < Text.Length)
                    {
                        sel[1]++;
                        if (!Char.IsLetterOrDigit(Text[sel[1] - 1]))
                            break;
                    }

					if (sl[0] == sel[0] && sl[1] == sel[1])
						return;
                    
					sl[0] = sel[0];
					sl[1] = sel[1];

					PrePainter(); RePainter();
                }
			}
		}

		public override void OnMouseDown(MouseEventArgs e)
        {
            bool bl = false;
            if (sel[0] != -1 || sel[1] != -1)
                bl = true;

			isclicked = true;
            sel[0] = sel[1] = sl[0] = sl[1] = -1;
            
            X = e.X; Y = e.Y;
			tw = MousePlace(e.X, e.Y);

            // A second press at the same index while dblclick is still enabled from the previous
            // press selects from there to the word end.
            if (dblclick.Enabled && watch >= 0 && tw==watch)
            {
                bl = true;
                dblclick.Enabled = false;
                sel = new int[] { tw, tw };

                while (sel[1] < Text.Length)
                {
                    sel[1]++;
                    if (!Char.IsLetterOrDigit(Text[sel[1] - 1]))
                        break;
                }
            }
            dblclick.Enabled = true;

			// Repaints only when the caret moved, focus was gained, or a selection must be drawn
			// or cleared.
			if (watch != tw || !Focused || bl)
			{
				Focused = true;
				watch = tw;
				PrePainter(); RePainter();
			}
		}

		public override void OnMouseUp(MouseEventArgs e)
		{
			isclicked = false;

            // The link fires only for a left-button release inside the control's Right and Bottom
            // bounds.
            if (link != "" && e.X >= 0 && e.X < Right && e.Y > 0 && e.Y < Bottom && e.Button == MouseButtons.Left)
				LinkClick();
		}

		/// <summary>
		/// Each '\r' is padded into its own token, so it starts a new line but does not advance n.
		/// Every other token adds its length plus one for its separator. Example: "a\rb" gives
		/// ["a","\r","b"], and "b" starts at n = 2, matching its index in text.
		/// </summary>
		public int MousePlace(int x, int y)
		{
			string str = text.Replace("\r", " \r ");
			int plc = watch;
			Point pnt = new Point(0, 0);
			string[] items = str.Split(' ');
			int n = 0;
			int maxwidth = 0;

			for (int i = 0; i < items.Length; i++)
			{
				if (items[i] == "\r")
				{
					pnt.X = 0;
					pnt.Y += Vert;
				}
				else
				{
					SizeF size = g.MeasureString(items[i].ToString(), this.Font);
					// A word's hit box reaches 1.5 space widths to its left and half a space to
					// its right, so clicks in a gap snap to a nearby word.
					if (y >= pnt.Y && y <= pnt.Y + Vert && x >= pnt.X - Hor * 3 / 2 && x <= pnt.X + size.Width + Hor / 2)
					{
						bool isr = false;
						// Scans the prefix widths for the first caret slot within the same
						// tolerance; if none matches, the caret goes to the word start.
						for (int u = 0; u <= items[i].Length; u++)
						{
							int wsx = u > 0 ? (int)g.MeasureString(items[i].Substring(0, u).ToString(), this.Font).Width : 0;
							if (x >= pnt.X + wsx - Hor * 3 / 2 && x <= pnt.X + wsx + Hor / 2)
							{
								plc = n + u;
								isr = true;
								break;
							}
						}

						if (isr)
							break;
						else
						{
							plc = n;
							break;
						}
					}
					else if (y >= pnt.Y && y <= pnt.Y + Vert)
						plc = n + items[i].Length;

					pnt.X += (int)size.Width;

					if (pnt.X > maxwidth)
						maxwidth = pnt.X;
						
					pnt.X += Hor;

					n += items[i].Length + 1;
				}
			}
			return plc;
		}

		public string StringModifier(string value)
		{
			// Converts CRLF and lone LF to '\r', the only line break that the layout and
			// hit-testing recognize.
			return value.Replace("\r\n", "\r").Replace("\n", "\r");
		}

		/// <summary>
		/// The keywords below are commands; any other value is inserted literally at the caret.
		/// </summary>
		public void InsertManager(string value)
		{
			value = StringModifier(value);
			
			if (value == "DELETE" || value == "\b" || value == "BACK" || value == "CUT")
			{
				// Delete commands remove a non-empty sl range first; otherwise they remove one
				// character before or after the caret.
				if (sl[0] != -1 && sl[1] != -1 && sl[0] != sl[1])
				{
					if (Text.Length > 0)
					{
						int m = sl[1] - sl[0];
						Text = Text.Remove(sl[0] >= 0 ? sl[0] : 0, m);
						watch = sl[0];
					}
				}
				else if (value == "\b" || value == "BACK")
				{
					if (Text.Length > 0 && watch > 0)
					{
						Text = Text.Remove(watch - 1, 1);
						watch--;
					}
				}
				else
					if (value == "DELETE" && Text.Length > 0 && watch < Text.Length)
						Text = Text.Remove(watch, 1);
			}

			else if (value == "LEFT" || value == "UP")
			{
				if (Text.Length > 0 && watch > 0) watch--;
			}

			else if (value == "RIGHT" || value == "DOWN")
			{
				if (Text.Length > watch) watch++;
			}

            else if (value == "CLEFT")
            {
                if (Text.Length > 0 && watch > 0)
                    watch--;
                while (watch > 0)
                {
                    if (Char.IsLetterOrDigit(Text[watch - 1]))
                        watch--;
                    else
                        break;
                }
            }

            else if (value == "CRIGHT")
            {
                // Steps right past the word and its first following non-alphanumeric character.
                // Example: in "ab cd" with the caret at 0, the caret ends at 3.
                if (Text.Length > watch)
                    watch++;
                while (watch < Text.Length)
                {
                    watch++;
                    if (!Char.IsLetterOrDigit(Text[watch - 1]))
                        break;      
                }
            }

            else if (value == "SLEFT")
            {
                if (Text.Length > 0 && watch > 0)
                {
                    watch--;
                    sel[0] = watch;
                }
                while (sel[0] > 0)
                {
                    if (Char.IsLetterOrDigit(Text[sel[0] - 1]))
                        sel[0]--;
                    else
                        break;
                }

				if (sel[1] == -1)
				{
					sel[1] = watch;
					while (sel[1] < Text.Length)
					{
						sel[1]++;
						if (!Char.IsLetterOrDigit(Text[sel[1] - 1]))
							break;
					}
				}
				watch = sel[0];
            }

            else if (value == "SRIGHT")
            {
                if (Text.Length > watch)
                {
                    watch++;
                    sel[1] = watch;
                }

                if (sel[0] == -1)
                {
                    sel[0] = watch;
                    while (sel[0] > 0)
                    {
                        if (Char.IsLetterOrDigit(Text[sel[0] - 1]))
                            sel[0]--;
                        else
                            break;
                    }
                }

                while (sel[1] < Text.Length)
                {
                    sel[1]++;
                    if (!Char.IsLetterOrDigit(Text[sel[1] - 1]))
                        break;
                }
				watch = sel[1];
            } 
			
			else
			{
				// Typing over a non-empty selection replaces it.
				if (sl[0] != -1 && sl[1] != -1 && sl[0] != sl[1])
				{
					int cn = sl[1] - sl[0];
					Text = Text.Remove(sl[0] >= 0 ? sl[0] : 0, cn);
					watch = sl[0];
				}

				Text = Text.Insert(watch < 0 ? 0 : watch, value);
				watch += value.Length;
			}

			// Any command other than SLEFT or SRIGHT clears the selection; sl then copies sel so
			// the next delete or insert uses it.
			tw = watch;

			if (value != "SLEFT" && value != "SRIGHT")
                sel[0] = sel[1] = -1;
            sl[0] = sel[0];
            sl[1] = sel[1];
		}

        /// <summary>
        /// Returns null when nothing is selected; otherwise relies on sel holding a valid start
        /// that is not past the end.
        /// </summary>
        public string GetSelectedItems()
        {
            if (sel[0] == -1 && sel[1] == -1)
                return null;

            return text.Substring(sel[0], sel[1] - sel[0]);
        }

        public override void Action(String value)
        {
            // An empty value only repaints; the undo snapshot is skipped while InDate is true.
            if (value != "")
            {
                InsertManager(value);

                if (!InDate)
                    UndoRedoManager("");
            }
            PrePainter(); RePainter();
        }

        #endregion

        #region GDI Function

        public override void OnPaint(PaintEventArgs e)
        {
            // Builds the layout lazily if PrePainter has not run yet.
            if (words == null)
                PrePainter();

			LC = 0;

			if (Focused || BackColor.ToArgb() != Color.White.ToArgb())
				e.Graphics.FillRectangle(brush[1], e.ClipRectangle.X - 1, e.ClipRectangle.Y - 1, Size.Width - 6, Size.Height - 6);

            for (int i = 0; i < words.Length; i++)
            {
                // Selected words switch to brush 2 (selected background) and brush 3 (selected
                // text); the highlight covers one extra space width to bridge the gap to the next
                // word.
                if (selected[i] && Focused)
                {
					LC = a; a = 1;
					b = 2; c = 3;

					SizeF spaceSize = e.Graphics.MeasureString(" ", this.Font);
					SizeF size = words[i].Length > 0 ? e.Graphics.MeasureString(words[i], this.Font) : spaceSize;
					e.Graphics.FillRectangle(brush[b], e.ClipRectangle.X + wor[i].X, e.ClipRectangle.Y + wor[i].Y, (int)size.Width + (int)spaceSize.Width, (int)size.Height);
                }

                // Words are already underlined by the font style, so two underscores are drawn in
                // the gap before each word to join the underlines. They are skipped when the
                // word's X is smaller than an underscore width, as for a line's first word.
                if (Underline || !String.IsNullOrEmpty(link))
                {
                    int hsx = (int)e.Graphics.MeasureString("_", this.Font).Width;
                    if (wor[i].X - hsx >= 0)
                    {
                        e.Graphics.DrawString("_", this.Font, this.brush[c], (int)e.ClipRectangle.X + wor[i].X - hsx, (int)e.ClipRectangle.Y + wor[i].Y);
			            e.Graphics.DrawString("_", this.Font, this.brush[c], (int)e.ClipRectangle.X + wor[i].X - hsx/2, (int)e.ClipRectangle.Y + wor[i].Y);
                    }
                }
			
                e.Graphics.DrawString(words[i].ToString(), this.Font, this.brush[c], (int)e.ClipRectangle.X + wor[i].X, (int)e.ClipRectangle.Y + wor[i].Y);
				a = 0; b = 1; c = 0;
            }

			// The caret is a vertical line Vert-1 pixels tall at the point PrePainter stored in
			// cur.
			if (watch >= 0 && Focused)
			{
                if (sel[0] != -1 && sel[1] != -1)
	                a = 1;
			
				e.Graphics.DrawLine(pen[LC], e.ClipRectangle.X + cur.X, e.ClipRectangle.Y + cur.Y, e.ClipRectangle.X + cur.X, e.ClipRectangle.Y + cur.Y + Vert - 1);
			}
        }

        public override void PrePainter()
		{
			Graphics g = Graphics.FromImage(new Bitmap(1, 1));
            words = text.Replace("\r", " \r ").Split(' ');
            wor = new Point[words.Length];
            selected = new bool[words.Length];

            FontStyle style = FontStyle.Regular;
            if (Bold) style |= FontStyle.Bold;
            if (Underline || !String.IsNullOrEmpty(link)) style |= FontStyle.Underline;
            if (Italic) style |= FontStyle.Italic;

			// Rebuilds Font from FontName (defaulting to "Courier New"), FontHeight and the style
			// flags; brush order is 0 text (dark blue for links), 1 background, 2 selected
			// background, 3 selected text.
			Font = new Font(!String.IsNullOrEmpty(FontName) ? FontName : "Courier New", (float)FontHeight, style);
			Vert = (int)(g.MeasureString("Х", Font).Height);
			Hor = (int)(g.MeasureString(" ", Font).Width);
            
            int n = 0;
            int maxwidth = 0;
            bool oneselected = false;
            brush = new SolidBrush[] {
                new SolidBrush(link != "" ? Color.DarkBlue : TextColor),
				new SolidBrush(BackColor),
				new SolidBrush(SelectedBackColor),
				new SolidBrush(SelectedTextColor)
			};
            Point pnt = new Point(0, 0);

            for (int i = 0; i < words.Length; i++)
            {
                if (words[i] == "\r")
                {
                    pnt.X = 0;
                    pnt.Y += Vert;
                }
                else
                {
                    SizeF size = g.MeasureString(words[i].ToString(), this.Font);
                    wor[i] = new Point(pnt.X, pnt.Y);

                    // A word counts as selected when its end reaches sel[0] and it starts before
                    // sel[1]. The first such word's start becomes the new sel[0] and sl[0].
                    // Example: in "ab cd" with sel [2,5], both words are selected and sel[0] snaps
                    // to 0.
                    if (n + words[i].Length >= this.sel[0] && n < this.sel[1])
                    {
                        if (!oneselected)
                        {
                            sel[0] = sl[0] = n;
                            oneselected = true;
                        }

						selected[i] = true;
                    }
                    else
						selected[i] = false;

                    // The caret sits one pixel left of the prefix width at offset watch, clamped
                    // to 0.
                    for (int k = 0; k <= words[i].Length; k++)
                    {
                        int wsx = k > 0 ? (int)g.MeasureString(words[i].Substring(0, k).ToString(), this.Font).Width : 0;

                        if (n + k == watch)
                        {
                            cur = new Point(pnt.X + wsx - 1 >= 0 ? pnt.X + wsx - 1 : 0, pnt.Y);
                            break;
                        }
                    }

                    pnt.X += (int)size.Width;

                    if (pnt.X > maxwidth)
                        maxwidth = pnt.X;
                    
                    pnt.X += Hor;

                    n += words[i].Length + 1;
                }
            }

            // Width is the widest line plus 8, so at least 9 for empty text; height is the line
            // count times Vert plus 8.
            Size = new Size((maxwidth == 0 ? 1 : maxwidth) + 8, pnt.Y + Vert + 8);
            
			base.PrePainter();
        }

        #endregion

        #region UnReDO Function

        public override void UndoRedoManager(String referer)
        {
            // Pushes a plain UnReDO_Common snapshot when the top one differs in location, colors,
            // font height or border. If the top snapshot is a text snapshot, a new one is pushed
            // only when text or a font field changed. referer is set to the first differing field,
            // checked in the order text, fontName, bold, italic, underline.
            if (UnReDoPoint >= 0)
            {
                if (UnReDO[UnReDoPoint].Location != Location || UnReDO[UnReDoPoint].TextColor != TextColor || UnReDO[UnReDoPoint].BackColor != BackColor || UnReDO[UnReDoPoint].FontHeight != FontHeight || UnReDO[UnReDoPoint].Border != Border)
                {
                    this.referer = referer;
                    UnReDoPush(new UnReDO_Common());
                    return;
                }
                else if (UnReDO[UnReDoPoint] is UnReDO_TextMemory)
                {
                    UnReDO_TextMemory un = (UnReDO_TextMemory)UnReDO[UnReDoPoint];

                    bool isChanged = false;
                    if (Text != un.value)
                    {
                        this.referer = "text";
                        isChanged = true;
                    }
                    else if (FontName != un.fontName)
                    {
                        this.referer = "fontName";
                        isChanged = true;
                    }
                    else if (Bold != un.bold)
                    {
                        this.referer = "bold";
                        isChanged = true;
                    }
                    else if (Italic != un.italic)
                    {
                        this.referer = "italic";
                        isChanged = true;
                    }
                    else if (Underline != un.underline)
                    {
                        this.referer = "underline";
                        isChanged = true;
                    }

                    if (!isChanged)
                        return;
                }
            }

            // Empty text is never recorded as a text snapshot.
            if (String.IsNullOrEmpty(Text))
                return;

            // With UnReDoPoint at -1, the first snapshot is labeled "text".
            if (UnReDoPoint == -1)
                this.referer = "text";

            UnReDoPush(new UnReDO_TextMemory(Text, FontName, Bold, Italic, Underline, sel, watch));
        }

        protected override void UnReDoAccept(UnReDO_Common unReDo_Common)
        {
            // Font fields are assigned directly rather than through the properties, whose setters
            // would record new undo entries; the text goes through the setter so it is stored
            // under currentLang.
            if (unReDo_Common is UnReDO_TextMemory)
            {
                UnReDO_TextMemory un = (UnReDO_TextMemory)unReDo_Common;
                Text = un.value;
                fontName = un.fontName;
                bold = un.bold;
                italic = un.italic;
                underline = un.underline;
                for (int i = 1; i >= 0; i--)
                    sel[i] = un.sel[i];
                watch = un.watch;
            }

            base.UnReDoAccept(unReDo_Common);
        }

        public override void UnReInit()
        {
            // Clears only the current language's string, plus the caret and selection, before the
            // base reset.
            Text = "";
            watch = 0;
            sel = new int[] { -1, -1 };
            base.UnReInit();
        }

        public override CommonControl Clone()
        {
            return new TextControl(this);
        }

        #endregion

        #region Служебные методы

        public override string ToString()
        {
            return text;
        }

        #endregion

        #region Вложенные классы

        /// <summary>
        /// Snapshot of the text state. sel is copied into its own two-element array, so later edits
        /// to the control's selection do not alter it.
        /// </summary>
        internal class UnReDO_TextMemory : UnReDO_Common
        {
            public string value;
            public string fontName;
            public bool bold, italic, underline;
            public int[] sel = new int[2];
            public int watch;
            private int inc;

            public UnReDO_TextMemory(String text, String fontName, bool bold, bool italic, bool underline, int[] sel, int watch)
            {
                value = text;
                this.fontName = fontName;
                this.bold = bold;
                this.italic = italic;
                this.underline = underline;
                inc = 1;
                // Copies index 1 and then index 0: the left-hand index is evaluated before
                // sel[inc--] decrements inc.
                while (inc >= 0)
                    this.sel[inc] = sel[inc--];
                this.watch = watch;
            }
        }
        #endregion
    }
}

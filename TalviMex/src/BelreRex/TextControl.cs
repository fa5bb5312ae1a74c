using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

namespace BelreRex
{
	/// <summary>
	/// Summary description for TextControl.
	/// </summary>
	public class TextControl : CommonControl
	{
		#region Свойства
		private Hashtable langText;
		/// <summary>
		/// Свойство хранения текста ТекстКонтрола.
		/// </summary>		
		private string text="";
		/// <summary>
		/// Текст ТекстКонтрола.
		/// Используется для работы с текстом вне ТекстКонтрола, например AutoSize.
		/// </summary>
		public string Text
		{
			get 
			{ 
				return text;
			}
			set 
			{ 
				value=StringModifier(value);
				// Every assignment also stores the text under the current language, so switching
				// languages keeps the edit.
				if(langText.ContainsKey(currentLang))
					langText[currentLang]=value;
				else
					langText.Add(currentLang,value);
				text=value; 
			}
		}
		/// <summary>
		/// Текущий язык интерфейса.
		/// </summary>		
		public string currentLang;
		/// <summary>
		/// Строка присоединенной ссылки
		/// </summary>
		public string link;
		/// <summary>
		/// Ключ прорисовки/скрытия курсора
		/// </summary>
		public int watch;
		/// <summary>
		/// Штамп слежения
		/// </summary>
		public int tw;
		/// <summary>
		/// Координата х мыши при нажатии левой клавиц
		/// </summary>
		public int X;
		/// <summary>
		/// Координата y мыши при нажатии левой клавиц
		/// </summary>
		public int Y;
		/// <summary>
		/// Ключ нажатия левой клавиц мыши
		/// </summary>
		public bool isclicked;
		/// <summary>
		/// Печать Болдом
		/// </summary>
		public bool bold;
		/// <summary>
		/// Будет ли текст помешаться в BMP и кэшироваться.
		/// </summary>
		public bool bmpcreate;
		/// <summary>
		/// На данном этапе рамку и бэкграунд снимать курсором не требуется
		/// </summary>
		public bool visi;
		/// <summary>
		/// Штамп выделенных слов
		/// </summary>
		public int[] sel;
		/// <summary>
		/// Штамп выделенных слов со старыми координатами
		/// </summary>
		private int[] sl;
		/// <summary>
		/// Координаты курсора
		/// </summary>
		private Point cur;
		/// <summary>
		/// Графика для очистки курсора
		/// </summary>
		private Graphics g;
		/// <summary>
		/// Ключ прорисовка выделения (1 - рисовать невидимым)
		/// </summary>
		private int a=0;
		/// <summary>
		/// Кисть/карандаш выделенного слова
		/// </summary>
		private int b=1;
		/// <summary>
		/// Кисть/карандаш невыделенного слова
		/// </summary>
		private int c=0;
		/// <summary>
		/// Вертикальный отступ курсора (высота слова)
		/// </summary>
		private int Vert;
		/// <summary>
		/// Горизонтальный отступ курсора (пробел * 2)
		/// </summary>
		private int Hor;
		/// <summary>
		/// Индекс последнего выделенного карандаша из массива карандашей Canvas.
		/// Нужен для перерисовки курсора в неактивном состоянии.
		/// </summary>
		private int LC;
		/// <summary>
		/// Массив отформатированных слов
		/// </summary>
		private string[] words;
		/// <summary>
		/// Массив координат слов
		/// </summary>
		private Point[] wor;
		/// <summary>
		/// Массив выделенных/невыделенных слов
		/// </summary>
		private bool[] selected;
		#endregion
		#region Конструкторы
		/// <summary>
		/// Основной конструктор TextControl
		/// </summary>
		public TextControl()
			:base()
		{
			currentLang=torronex.LangSelection.CurLang3Letter;
			langText=new Hashtable();
			text="";
			bold=false;
			link="";
			Init();
		}
		/// <summary>
		/// Конструктор на основе TextControl
		/// </summary>
		public TextControl(TextControl value)
			:base(value)
		{
			langText=new Hashtable();
			// Only texts whose keys are in the known language table are copied; other keys are
			// dropped.
			for(int i=torronex.LangSelection.Languages.GetLength(0)-1;i>=0;i--)
			{
				if(value.langText.ContainsKey(torronex.LangSelection.Languages[i,0]))
					langText.Add(torronex.LangSelection.Languages[i,0],value.langText[torronex.LangSelection.Languages[i,0]]);
			}
			currentLang=value.currentLang;
			text=value.text;
			bold=value.bold;
			link=value.link;
			Init();
		}
		#endregion
		public void SetText(string text, string lang)
		{
			currentLang=lang;
			Text=text;
		}
		public void SetCurrentText()
		{
			int enginIndEng=-1,enginInd=-1,enginIndAny=-1;
			string s;
			// The loop runs downward, so enginIndAny ends on the lowest index that has text.
			for(int i=torronex.LangSelection.Languages.GetLength(0)-1;i>=0;i--)
			{
				if(langText.ContainsKey(torronex.LangSelection.Languages[i,0]))
				{
					enginIndAny=i;
					if(torronex.LangSelection.Languages[i,0]=="ENG")
						enginIndEng=i;
					if(torronex.LangSelection.Languages[i,0]==torronex.LangSelection.CurLang3Letter)
						enginInd=i;
				}
			}
			if(enginInd!=-1)
			{
				//если у нас есть текущий язык, присваиваем текущий интерфейса.
				s=torronex.LangSelection.Languages[enginInd,0];
			}
			else if(enginIndEng!=-1)
			{
				//если нет, пробую Английский как язык интерцонтрола по умолчанию.
				s=torronex.LangSelection.Languages[enginIndEng,0];
			}
			else if(enginIndAny!=-1)
			{
				//если не получается даже загрузить Английский, пробую любой контрола.
				s=torronex.LangSelection.Languages[enginIndAny,0];
			}
			else
			{
				//если ничего не получается, присоединяю текст внутри контрола.
				s="ENG";
			}
			// The stored text is reloaded only when the chosen language changed; the "ENG"
			// fallback is taken when langText is empty, and then no "ENG" entry exists for the
			// lookup.
			if(currentLang!=s)
			{
				currentLang=s;
				text=langText.ContainsKey(currentLang)?langText[currentLang].ToString():text;
				PrePainter();
				RePainter();
			}
			Init();
		}
		public void ShowText(string lang)
		{
			currentLang=lang;
			if(langText.ContainsKey(lang))
				text=langText[currentLang].ToString();
			else
				Text=string.Empty;
			Init();
			PrePainter();
			RePainter();
		}
		public string GetText(string lang)
		{
			return langText.ContainsKey(lang)?langText[lang].ToString():string.Empty;
		}
		public bool RemoveText()
		{
			// The last remaining language text is never removed.
			if(langText.Count>1)
			{
				langText.Remove(currentLang);
				SetCurrentText();
				return true;
			}
			return false;
		}
		#region Init
		/// <summary>
		/// Инициализация контрола
		/// </summary>
		private void Init()
		{
			cur=new Point();
			isclicked=false;
			bmpcreate=false;
			visi=true;
			watch=0;
			sel=new int[]{-1,-1};
			sl=new int[]{-1,-1};
			g=System.Drawing.Graphics.FromImage(new Bitmap(1,1));
			Vert=(int)g.MeasureString("Х",Font).Height;
			Hor=(int)g.MeasureString(" ",Font).Width;
		}
		#endregion
		#region Cursor
		/// <summary>
		/// Идентификатор курсора при наведении.
		/// </summary>
		public override CursorType GetCursorType(MouseEventArgs e)
		{
			return CursorType.Text;
		}
		#endregion
		#region On...
		/// <summary>
		/// Перемещение мыши
		/// Выделение слов
		/// </summary>
		public override void OnMouseMove(MouseEventArgs e)
		{
			if(isclicked)
			{
				//Условие: при микроколебании мышки не создавать выделение
				if(e.X<X-2||e.X>X+2||e.Y<Y-2||e.Y>Y+2)
				{
					//опознаю место курсора
					watch=MousePlace(e.X,e.Y);
					//формирую выделенные слова в порядке увеличения
					if(watch>=tw)
					{
						sel[0]=tw;
						sel[1]=watch;
					}
					else
					{
						sel[0]=watch;
						sel[1]=tw;
					}
						// Repainting is skipped while the drag leaves the selection unchanged.
						if(sl[0]==sel[0]&sl[1]==sel[1])
							return;
						sl[0]=sel[0];
						sl[1]=sel[1];
					//очистка фона и холста
					PrePainter();
					//отрисовка слов и рамки
					RePainter();
				}
			}
		}
		/// <summary>
		/// На нажатие левой клавиц мыши
		/// </summary>
		public override void OnMouseDown(MouseEventArgs e)
		{
			//clear of marking of words
			bool NeedtoCleaning=false;
			if(sel[0]!=-1||sel[1]!=-1)
				NeedtoCleaning=true;
			isclicked=true;
			sel[0]=sel[1]=sl[0]=sl[1]=-1;
			X=e.X;
			Y=e.Y;
			tw=MousePlace(e.X,e.Y);

			// A second press on the same cursor position while dblclick is still running counts as
			// a double click and selects at that point.
			if(dblclick.Enabled)
			{
				if(watch>=0 && tw==watch)
				{
					NeedtoCleaning=true;
					dblclick.Enabled=false;
					sel=new int[]{tw,tw};
				}
			}
				
			dblclick.Enabled=true;
					
			if(watch!=tw || Focused==false || NeedtoCleaning==true)
			{
				Focused=true;
				watch=tw;
				PrePainter();
				RePainter();
			}
		}
		/// <summary>
		/// На отпускание левой клавиц мыши
		/// </summary>
		public override void OnMouseUp(MouseEventArgs e)
		{
			isclicked=false;
			// The link fires only for a left-button release inside the control bounds.
			if(link!="" && e.X>=0 && e.X<this.Right && e.Y>0 && e.Y<this.Bottom && e.Button==MouseButtons.Left)
				LinkClick();
		}		
		#endregion
		#region MousePlace
		/// <summary>
		/// Опознание места курсора - места вписки символа или первого выделенного символа
		/// </summary>
		public int MousePlace(int x, int y)
		{
			// Each line break becomes its own space-separated token, so the split below yields
			// "\r" as a word and the position counter wx stays aligned with the characters of
			// text.
			string txt=text.Replace("\r"," \r ");
			int _watch=watch;
			g=System.Drawing.Graphics.FromImage(new Bitmap(1,1));
			Point p=new Point(0,0);
			int Vert=(int)g.MeasureString("Х",Font).Height;
			int Hor=(int)g.MeasureString(" ",Font).Width;
			string[] words=txt.Split(' ');
			int wx=0,width=0;
			for(int i=0;i<words.Length;i++)
			{
				if(words[i]=="\r")
				{
					p.X=0;
					p.Y+=Vert;
				}
				else
				{
					SizeF r=g.MeasureString(words[i].ToString(),Font);		
					// The hit box of a word reaches one and a half spaces to its left and half a
					// space to its right, so a click in the gap between words still lands on one
					// of them.
					if(y>=p.Y && y<=p.Y+Vert && x>=p.X-Hor*3/2 && x<=p.X+r.Width+Hor/2)
					{
						//координата внутри слова
						bool find=false;
						//по буквам
						for(int j=0;j<=words[i].Length;j++)
						{
							// j runs up to the word length, so the cursor can also land after the
							// last letter; j of 0 measures as width 0 because MeasureString of an
							// empty string is not used.
							int twd = j <= 0 ? 0 : (int)g.MeasureString(words[i].Substring(0,j).ToString() , Font).Width;
							if(x>=p.X + twd -Hor*3/2 && x<=p.X + twd +Hor/2)
							{
								//если попала в букву в слове там ставим курсор перед напавленой буквой
								_watch=wx+j;
								find=true;
								break;
							}
						}
						//если не попала в букву в слове ставим курсор в начале слова
						if(!find)
							_watch=wx;
						break;
					}
					else if(y>=p.Y && y<=p.Y+Vert)
					{
						//координата на строке слова
						_watch=wx+words[i].Length;
					}
					p.X+=(int)r.Width;
					if(p.X>width)width=p.X;
					p.X+=Hor;
					// The extra 1 counts the space removed by Split; for "ab cd", wx is 0 then 3.
					wx+=words[i].Length+1;
				}
			}
			return _watch;
		}
		#endregion
		#region StringModifier
		public string StringModifier(string value)
		{
			// Every line break is brought to a single "\r", which is what MousePlace and the
			// painting split on; "\r\n" must be replaced before "\n" or it would become two
			// breaks.
			return value.Replace("\r\n","\r").Replace("\n","\r");
		}
		#endregion
		#region InsertManager
		public void InsertManager(string value)
		{
			value=StringModifier(value);
			// DELETE, BACK, "\b" and CUT all come here, so a mouse selection is removed first
			// whichever of them is sent.
			if(value=="DELETE"||value=="\b"||value=="BACK"||value=="CUT")       //DELETE
			{
                #region Если мышкой выделены какие то слова!!!
                if (sl[0] != -1 && sl[1] != -1 && sl[0] != sl[1])                      
				{
					if(Text.Length> 0 && watch>0)									//и если текст не нулевой, положение курсора не первое
					{
						// The removed length is the selection width. With sl of 2 and 5 on a
						// 10-char text it removes 3 characters starting at index 2.
						int Textlenght=sl[1]-sl[0];
						Text=Text.Remove(sl[0],Textlenght);		//удалить символ(ы) с позиции watch-1 на кол-во цифер выделенных слов
						watch=sl[0];											//поставить курсор в начало выделения
					}
				}
                #endregion
                else if (value=="\b"||value=="BACK")									//BACK
				{
					if(Text.Length> 0 && watch>0)									//и если текст не нулевой, положение курсора не первое
					{
						Text=Text.Remove(watch-1,1);								//удалить символ слева от положения курсора на 1
						watch--;													//уменьшить положение курсора на 1
					}
				}
                else if (value=="DELETE") //DELETE
				{
					if(Text.Length> 0 && watch<Text.Length)							//и если текст не нулевой, положение курсора не перед последниим
					{
						Text=Text.Remove(watch,1);									//удалить символ справа от положения курсора на 1
					}
				}
			}
            else if (value == "LEFT" || value == "UP")
            {
                if (Text.Length > 0 && watch > 0)									                    //и если текст не нулевой, положение курсора не первое
                    watch--;												            //уменьшить положение курсора на 1
            }
            else if (value == "RIGHT" || value == "DOWN")
            {
                if (Text.Length > watch)							                    //и если текст не нулевой, положение курсора не перед последниим
                    watch++;													        //увеличить положение курсора на 1
            }
            else if (value == "CLEFT")
            {
                if (Text.Length > 0 && watch > 0)									                    //и если текст не нулевой, положение курсора не первое
                    watch--;												            //уменьшить положение курсора на 1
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
                if (Text.Length > watch)							                    //и если текст не нулевой, положение курсора не перед последниим
                    watch++;													        //увеличить положение курсора на 1
                // Ctrl+Right moves past the run of letters and digits and stops just after the
                // first other character.
                while (watch < Text.Length)
                {
                    watch++;
                    if (!Char.IsLetterOrDigit(Text[watch - 1]))
                        break;
                }
            }
            else
			{
				//SLEFT
                if (value == "SLEFT")
                {
                    // The first Shift step anchors both selection ends at the cursor; later steps
                    // move only the end the cursor is on.
                    if (sel[1] == -1)
                        sel[0] = sel[1] = watch;

                    if (Text.Length > 0 && watch > 0)				                    //если текст не нулевой, положение курсора не первое
                        watch--;												//уменьшить положение курсора на 1
                    while (watch > 0)
                    {
                        if (Char.IsLetterOrDigit(Text[watch - 1]))
                            watch--;
                        else
                            break;
                    }
                    if (sel[0] < watch)
                        sel[1] = watch;
                    else
                        sel[0] = watch;
                }
                else if (value == "SRIGHT")
                {
                        if (sel[0] == -1)
                            sel[0] = sel[1] = watch;

                        if (Text.Length > watch)                                          //если текст не нулевой, положение курсора не перед последниим
                            watch++;                                                //увеличить положение курсора на 1
                        while (watch < Text.Length)
                        {
                            watch++;
                            if (!Char.IsLetterOrDigit(Text[watch - 1]))
                                break;
                        }
                        if (sel[1] > watch)
                            sel[0] = watch;
                        else
                            sel[1] = watch;
                }
                    
				#region Если мышкой выделены буквы и они введены
				else
				{
                    // Typed input replaces a mouse selection: the selected span is removed before
                    // insertion.
                    if (sl[0] != -1 && sl[1] != -1 && sl[0] != sl[1])
                    {
                        Text = Text.Remove(sl[0], sl[1] - sl[0]);
                        watch = sl[0];
                    }
					#endregion
					Text=Text.Insert(((watch>=0)?watch:0),value);	//вставить символ или слово в текст на позиции watch
					watch+=value.Length;												//увеличить положение курсора на кол-во вставленных символов
				}
			}
			// The new cursor becomes the anchor for the next mouse drag; Shift steps keep their
			// selection, every other command clears it.
			tw=watch;
			if(value!="SLEFT" && value!="SRIGHT")
			    sel[0]=sel[1]=sl[0]=sl[1]=-1;
		}

        public string GetSelectedItems()
        {
            if (sel[0] == -1 && sel[1] == -1)
                return null;
            // sel holds start and end positions of the text, so the result is the span from sel[0]
            // up to sel[1], not including sel[1].
            string retstr = this.text.Substring(sel[0],sel[1]-sel[0]);
            return retstr;
        }
		#endregion
        #region Set()
        /// <summary>
		/// Управление введенными константами
		/// </summary>
		/// <param name="value">вводимое значение</param>
        public override void Action(string value)
		{
            if (value != "")
			{
				InsertManager(value);
			    if(InDate==false)
			        UndoRedoManager();	   
			}
			PrePainter();
			RePainter();
		}
        #endregion
		#region OnPaint
		public override void OnPaint(PaintEventArgs e)
		{
			if(words==null)
				PrePainter();
			LC=0;
			if(Focused||BackColor.ToArgb()!=Color.White.ToArgb())
				e.Graphics.FillRectangle(brush[1],
					e.ClipRectangle.X-1,
					e.ClipRectangle.Y-1,
					this.Size.Width-6,
					this.Size.Height-6);

			for(int i=0;i<words.Length;i++)
			{
				if(selected[i] && Focused)
				{
					// LC keeps the previous value of a, so the cursor pen index follows the
					// selection state of the last painted word.
					LC=a;
					a=1;b=2;c=3;
					SizeF addSpace=e.Graphics.MeasureString(" ",Font);
					SizeF r1=words[i].Length<=0?addSpace:e.Graphics.MeasureString(words[i],Font);
					e.Graphics.FillRectangle(brush[b],
						e.ClipRectangle.X+wor[i].X,
						e.ClipRectangle.Y+wor[i].Y,
						(int)r1.Width+(int)addSpace.Width,
						(int)r1.Height);
				}
				if(link!="")
				{
					int diff=(int)e.Graphics.MeasureString("_",Font).Width;
					if(wor[i].X-diff>=0)
					{
						e.Graphics.DrawString("_",Font,brush[c],
							e.ClipRectangle.X+wor[i].X-diff,
							e.ClipRectangle.Y+wor[i].Y);
						e.Graphics.DrawString("_",Font,brush[c],
							e.ClipRectangle.X+wor[i].X-diff/2,
							e.ClipRectangle.Y+wor[i].Y);
					}
				}
				e.Graphics.DrawString(words[i].ToString(),
					Font,brush[c],
					e.ClipRectangle.X+wor[i].X,
					e.ClipRectangle.Y+wor[i].Y);
				// Brush indexes return to their unselected values after each word.
				a=0;b=1;c=0;
			}
			if(watch>=0 && Focused)
			{
				if(sel[0]!=-1 && sel[1]!=-1)
					a=1;
				e.Graphics.DrawLine(pen[LC],e.ClipRectangle.X+cur.X,e.ClipRectangle.Y+cur.Y,e.ClipRectangle.X+cur.X,e.ClipRectangle.Y+cur.Y+Vert-1);
			}
		}
		#endregion
		protected override void UndoRedoManager()
		{
            // A change of location, colors or font height is recorded as a plain history entry,
            // not as a text entry.
            if (UnReDoPoint>=0 && ((UnReDoPoint >= 0 && this.UnReDO[this.UnReDoPoint].Location != this.Location) ||
                    this.UnReDO[this.UnReDoPoint].TextColor != this.TextColor ||
                    this.UnReDO[this.UnReDoPoint].BackColor != this.BackColor ||
                    this.UnReDO[this.UnReDoPoint].FontHeight != this.FontHeight))
            {
                this.UnReDoPush(new UnReDO_Common());
                return;
            }
            else if (UnReDoPoint >= 0 && this.UnReDO[this.UnReDoPoint] is UnReDO_TextMemory && Text == ((UnReDO_TextMemory)this.UnReDO[this.UnReDoPoint]).value)
			{
				return;
			}
			if(Text==null || Text=="")
				return;
			UnReDoPush(new UnReDO_TextMemory(Text,sel,watch));
		}
        protected override void UnReDoAccept(UnReDO_Common unReDo_Common)
		{
			if(unReDo_Common is UnReDO_TextMemory)
			{
				UnReDO_TextMemory t=(UnReDO_TextMemory)unReDo_Common;
				Text=t.value;
				// Values are copied into the existing sel array instead of sharing the stored one.
				for(int i=1;i>=0;i--)
					sel[i]=t.sel[i];
				watch=t.watch;
			}
			base.UnReDoAccept(unReDo_Common);
		}
		public override void UnReInit()
		{
			Text="";
			watch=0;
			sel=new int[]{-1,-1};
			base.UnReInit();
		}
	}
	public class UnReDO_TextMemory : UnReDO_Common
	{
		public string value;//text
		/// <summary>
		/// Both selection ends are copied, so later edits to the control's array do not alter the
		/// stored state.
		/// </summary>
		public int[] sel=new int[2];		//текущие символы - там, тут
		public int watch;	//курсор
		private int inc;	//итерация
		public UnReDO_TextMemory(string text,int[] sel,int watch)
		{
			value=text;
            inc=1;
			while(inc>=0)
            {
                this.sel[inc]=sel[inc];inc--;
            }
			this.watch=watch;
		}
	}
}

/*
 * Converts formula text to a postfix array of tokens and back again, and cuts the arguments of one
 * token out of such an array. String2ArrayOfEquImage lets the inherited ToPostfix call its Push
 * overrides and collects EquImage tokens. ArrayOfEquImage2String walks the array with a stack of
 * partial strings and merges the top ChildCount entries at each operator, bracket or function.
 * Localizer uses the same rule, that a token consumes ChildCount earlier results.
 */
using System;
using TalviMex.Math.Numeric;
using System.Collections;
using torronex;

namespace NuLib
{
	/// <summary>
	/// One postfix token; ChildCount is how many earlier results it consumes, 0 for operands.
	/// </summary>
	public class EquImage
	{
		public string Text;
		public EquType Type;
		public int ChildCount;

        public EquImage(string Text, EquType Type, int ChildCount)
        {
            this.Text = Text;
            this.Type = Type;
            this.ChildCount = ChildCount;
        }
        public EquImage(EquImage value)
        {
            this.Text = value.Text;
            this.Type = value.Type;
            this.ChildCount = value.ChildCount;
        }
    }

	public class OPZAlg
	{
		public EquImage[] arr;

		public OPZAlg(EquImage[] arr)
		{
			this.arr=arr;
		}


		/// <summary>
		/// Walks back from the token at i and gives each of its ChildCount argument subexpressions,
		/// in their original order, as a copied token array; globalrev counts the copied tokens.
		/// Example: for "a b +" with i=2, iter starts at 2, then b brings it to 1 and yields
		/// retval[1]=[b], then a brings it to 0 and yields retval[0]=[a].
		/// </summary>
		public static OPZAlg[] Localizer(EquImage[] value,int i,out int globalrev)
		{
			globalrev=0;

			int iter=value[i].ChildCount;			
			int iter0=iter;

			int indI=iter-1;

			int endIndex=i-1;

			OPZAlg[] retval=new OPZAlg[iter];

			for(int j=i-1;j>=0 && iter>0;j--)
			{
				// iter is the number of results still needed; an operand takes one away and a
				// binary operator adds one, so reaching iter0-1 means j..endIndex is one complete
				// argument.
				iter += value[j].ChildCount-1;

				if(iter==iter0-1)
				{
					retval[indI]=new OPZAlg(new EquImage[endIndex-j+1]);

					int j1=j;
					int I1=0;
					while(j1<=endIndex)
					{
						retval[indI].arr[I1]=new EquImage(value[j1]);
						j1++;
						I1++;
						globalrev++;
					}
					iter0--;
					indI--;
					endIndex=j-1;
				}
			}

			return retval;
		}
		public static OPZAlg[] Localizer(EquImage[] value,int i)
		{
            int a;
			return Localizer(value, i, out a);
		}
	}

	public class String2ArrayOfEquImage : Conversion
	{
        protected override void PushOperand(ref string value)
        {
            result.Push(
                    new EquImage(value, EquType.Operand, 0)
                    );
        }
        protected override void PushOperator(ref string value, int child)
        {
            stack.Push(
                    new EquImage(value, EquType.Operator, child)
                    );
        }
        protected override void PushFunction(ref string value)
        {
            stack.Push(
                    new EquImage(value, EquType.Function, 1)
                    );
        }
        protected override void PushBracket(ref string value)
        {
            stack.Push(
                    new EquImage(value, EquType.Bracket, 1)
                    );
        }
        protected override void PushFromStack()
        {
            EquImage t = (EquImage)stack.Pop();
            // The base class pushes a closing bracket's argument count on stk, and it is stored on
            // the function that owns the bracket.
            EquImage t1 = stack.Count > 0 ? (EquImage)stack.Peek() : null;
            if (stack.Count > 0
             && t1.Type == EquType.Function
             && t.Type == EquType.Bracket)
            {
                (t1 as EquImage).ChildCount = (int)stk.Pop();
            }
            // "{" is only a grouping mark and is never output.
            if (t.Text != "{")
            {
                result.Push(t);
            }
            prior = stack.Count > 0 ? Priority((stack.Peek() as EquImage).Text) : 0;
        }

		public EquImage[] Convert(string value)
		{
			Stack t = new String2ArrayOfEquImage().ToPostfix(ref value);
			EquImage[] ret = new EquImage[t.Count];
			// ToPostfix leaves the last token on top, so filling from the end keeps the postfix
			// order.
			for(int i=ret.Length-1;i>=0;i--)
			{
                ret[i] = (EquImage)t.Pop();
			}
			return ret;
		}
	}

	public class ArrayOfEquImage2String
	{
		/// <summary>
		/// Partial infix text. scob asks for visible parentheses, inc for braces, and prev is the
		/// operator that built it.
		/// </summary>
		private class FinImage
		{
			public int inc;
			public bool scob;
			public string equ;
			public string prev;

			public FinImage(string equ)
			{
				this.equ=equ;
				this.scob=false;
				this.inc=0;
			}

			public FinImage(string equ,bool scob,string prev)
			{
				this.equ=equ;
				this.scob=scob;
				this.prev=prev;
				// inc starts at 0, so this gives 1 and marks the text as built from an operator.
				this.inc++;
			}
		}

        FinImage[] finish;
        int finishNum;

		/// <summary>
		/// Text that came straight from an operand keeps inc at 0 and gets no braces.
		/// </summary>
		private string InvisBrackets(FinImage value)
		{
			if(value.inc>0)
				return "{"+value.equ+"}";
			else
				return value.equ;
		}
		private string VisBrackets(FinImage value)
		{
			if(value.scob)
				return "("+value.equ+")";
			else
				return value.equ;
		}

		private void Splitter(EquImage value)
		{
			// операторы
			if(value.Type==EquType.Operator)
			{
				// двухместные операторы
				if(value.ChildCount==2)  
				{
					if(value.Text=="*" || value.Text=="†" || value.Text=="&" || value.Text=="|" || value.Text=="¤")
					{
						// Products and similar operators put parentheses around an operand built
						// by "+", "-" and similar: "a-b" with c gives "(a-b)*c".
						finish[finishNum-2]=new FinImage(VisBrackets(finish[finishNum-2])+value.Text+VisBrackets(finish[finishNum-1])
                            , false, value.Text);
					}
					else
					if(value.Text=="/")
					{
						// Each side of a division that an operator built is put in braces, e.g.
						// "{a+b}/c".
						finish[finishNum-2]=new FinImage(InvisBrackets(finish[finishNum-2])+value.Text+InvisBrackets(finish[finishNum-1])
                            , false, value.Text);
					}
					else
					if(value.Text=="^")
					{
						// A quotient used as a base gets visible parentheses; the exponent only
						// gets braces.
						if(finish[finishNum-2].prev=="/")
							finish[finishNum-2].scob=true;
						finish[finishNum-2]=new FinImage(VisBrackets(finish[finishNum-2])+value.Text+InvisBrackets(finish[finishNum-1])
                            , false, value.Text);
					}
					else
					if(value.Text=="-" || value.Text=="±" || value.Text=="%")
					{
						// Only the right side is put in parentheses, so "a-(b+c)" keeps its
						// meaning.
						finish[finishNum-2]=new FinImage(finish[finishNum-2].equ+value.Text+VisBrackets(finish[finishNum-1])
                            , true, value.Text);
					}
					else
						finish[finishNum-2]=new FinImage(finish[finishNum-2].equ+value.Text+finish[finishNum-1].equ
                            , true, value.Text);
				}
				else
				// одноместные операторы
				if(value.ChildCount==1)
				{
					if(value.Text=="!")
						finish[finishNum-1]=new FinImage(VisBrackets(finish[finishNum-1])+value.Text
                            , true, value.Text);
					else
						finish[finishNum-1]=new FinImage(value.Text+VisBrackets(finish[finishNum-1])
                            , true, value.Text);
				}
			}
			else
			// скобочки
			if (value.Type==EquType.Bracket)
			{
				finish[finishNum-1]=new FinImage("("+finish[finishNum-1].equ+")",false,value.Text);
				// The new FinImage set inc to 1; reset it so that parenthesized text gets no extra
				// braces.
				finish[finishNum-value.ChildCount].inc=0;
			}
			else
			// функции
			if(value.Type==EquType.Function)
			{
				string t = value.Text + "(" + finish[finishNum - value.ChildCount].equ;
				for(int m=1;m<value.ChildCount;m++)
				{
					// Arguments are joined with the separator from LangSelection.fun.
					t+= LangSelection.fun.ToString() + finish[finishNum-value.ChildCount+m].equ;
				}
				finish[finishNum-value.ChildCount]=new FinImage(t + ")",false,value.Text);
				finish[finishNum-value.ChildCount].inc=0;
			}
		}

		public string Convert(EquImage[] value)
		{
            finishNum = 0;

			// The array acts as a stack whose size is finishNum; at most one entry per token is
			// needed.
			finish=new FinImage[value.Length];

			for(int i=0;i<value.Length;i++)
			{
				// операнды
				if(value[i].Type==EquType.Operand)
				{
					finish[finishNum++]=new FinImage(value[i].Text);
				}
				// операторы и функции
				else
				{
					Splitter(value[i]);
					// Splitter wrote its result over the lowest of the ChildCount entries it
					// consumed, so the stack shrinks by ChildCount-1.
					finishNum-=value[i].ChildCount-1;
				}
			}

			// For well-formed postfix one entry is left; an empty input array has no finish[0] and
			// throws.
			return finish[0].equ;
		}
	}
}

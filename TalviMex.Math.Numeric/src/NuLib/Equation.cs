/*
 * Evaluates an expression already laid out in postfix order as an array of EquImage tokens, using
 * an array of TNumber values as a stack. Calculate walks the tokens left to right: it parses and
 * pushes operands, and hands operators and functions to DecisionPostfixOperator and
 * DecisionPostfixFunction. Those two read their arguments from the top of the stack and write the
 * result into the lowest argument slot. Calculate then shrinks the stack by the token's ChildCount
 * minus one, so the result ends up on top. The fields image, finish, finishNum and i are shared by
 * all methods, and the helpers rely on Calculate having set them first.
 */
using System;
using System.Collections;
using torronex;
using TalviMex.Math.Numeric;
namespace NuLib
{
	/// <summary>
	/// Holds evaluation state in fields rather than locals, so one instance evaluates one token
	/// array at a time and each Calculate call resets that state.
	/// </summary>
	public class Equation
	{
		/// <summary>
		/// The postfix token array passed to Calculate, kept so the loop index i can address it.
		/// </summary>
		EquImage[] image;
		/// <summary>
		/// The value stack, sized to the token count; each token pushes at most one value, so the
		/// stack can never need more slots than there are tokens.
		/// </summary>
		TNumber[] finish;
		/// <summary>
		/// Count of live stack entries, which is also the index of the next free slot; the top
		/// value is finish[finishNum-1].
		/// </summary>
		int finishNum;
		/// <summary>
		/// Index of the token being evaluated; a field rather than a loop local so the exception
		/// helpers can report which token failed.
		/// </summary>
		int i;
		//вызов исключения для операторов
		void CallOperatorException(EquImage value)
		{
			// The token text is joined with Error.NotDefined, and the token position i travels as
			// the message of the inner exception, so callers can locate the failing token.
			throw (new Exception(value.Text+Error.NotDefined,new Exception(i.ToString())));
		}
		//вызов исключения для функций
		void CallFunctionException(EquImage value)
		{
			// Builds a placeholder argument list for the message: for ChildCount 3 it is #
			// followed twice by LangSelection.fun and #, giving one # per argument.
			string param="#";
			for (int j=1;j<value.ChildCount;j++)
				param+=LangSelection.fun.ToString()+"#";
			// As with operators, the failing token position i is carried as the inner exception's
			// message.
			throw (new Exception(value.Text+"("+param+")"+Error.FunctionNotDefined,
			                     new Exception(i.ToString())));
		}
		//проверка операторов для польского преобразования
		void DecisionPostfixOperator(EquImage value)
		{
            // ChildCount picks the arity: 1 acts on the top value in place, 2 combines the two top
            // values into the lower slot, and any other count is rejected.
            switch(value.ChildCount)
            {
                case 1: //унарные операторы
                    switch(value.Text)
                    {
                        case "+":
                            // Unary plus leaves the top value as it is.
                            finish[finishNum-1]=finish[finishNum-1];
                            break;
                        case "-":
                            // Negation is done as 0 minus the value, so it follows whatever
                            // TNumber subtraction does for the value's kind.
                            finish[finishNum-1]=new TNumber(0) - finish[finishNum-1];
                            break;
                        // Unary ± turns the top value into a system holding the original matrices
                        // followed by their negations; a value that is not already a system is
                        // first wrapped as a one-matrix system, so 5 becomes the system {5, -5}.
                        case "±":
                            int k=1;
                            TSystem ss;
                            if (finish[finishNum-1].obj is TSystem)
                            {
                            	ss=(TSystem)finish[finishNum-1];
                            	k=ss.matrix.Length;
                            }
                        	else
                        		ss=new TSystem(finish[finishNum-1]);
                        	
                        	// The new array is twice the input length: slots 0 to k-1 keep the
                        	// originals, and slots k to 2k-1 get the negated copies in the same
                        	// order.
                        	TMatrix[] sar=new TMatrix[k*2];
                        	for (int it=0;it<k;it++)
                        		sar[it]=(TMatrix)(TNumber)ss.matrix[it];
                        	int cur=k,curind=0;
                        	while (cur<k*2)
                        	{
                        		sar[cur]=(TMatrix)(new TNumber(0) - (TNumber)ss.matrix[curind]);
                        		cur++;
                        		curind++;
                        	}
                        	// The finished system replaces the operand in its own slot, so the
                        	// stack depth does not change.
                        	finish[finishNum-1]=new TNumber(new TSystem(sar));
                            break;
                        // Works like ± but with the halves swapped: negations come first, then the
                        // originals, so 5 becomes {-5, 5}.
                        case "%":
                            int l=1;
                            TSystem s;
                            if (finish[finishNum-1].obj is TSystem)
                            {
                            	s=(TSystem)finish[finishNum-1];
                            	l=s.matrix.Length;
                            }
                        	else
                        		s=new TSystem(finish[finishNum-1]);
                        	
                        	TMatrix[] sa=new TMatrix[l*2];
                        	for (int it=0;it<l;it++)
                        		sa[it]=(TMatrix)(new TNumber(0) - (TNumber)s.matrix[it]);
                        	int curr=l,currin=0;
                        	while (curr<l*2)
                        	{
                        		sa[curr]=(TMatrix)(TNumber)s.matrix[currin];
                        		curr++;
                        		currin++;
                        	}
                        	finish[finishNum-1]=new TNumber(new TSystem(sa));
                            break;
                        case "~":
                            // Logical not: yields 1 when the value equals 0 and 0 for anything
                            // else.
                            finish[finishNum-1]=(new TNumber((finish[finishNum-1]==new TNumber(0))?1:0));
                            break;
                        case "!":
                            finish[finishNum-1]=finish[finishNum-1].Factorial();
                            break;
                        default:
                            CallOperatorException(value);
                            break;
                    }
                    break;
                // Binary results are written to finishNum-2; Calculate then lowers finishNum by
                // one, which drops the right operand and leaves the result on top.
                case 2: //бинарные операторы
                    switch(value.Text)
                    {
                        case "+":
                            finish[finishNum-2]=finish[finishNum-2]+finish[finishNum-1];
                            break;
                        case "-":
                            finish[finishNum-2]=finish[finishNum-2]-finish[finishNum-1];
                            break;
                        case "*":
                            finish[finishNum-2]=finish[finishNum-2]*finish[finishNum-1];
                            break;
                        case "/":
                            finish[finishNum-2]=finish[finishNum-2]/finish[finishNum-1];
                            break;
                        // Binary ± builds the same two-part system from the right operand as unary
                        // ± does, then adds the left operand to it, so the outcome rests on
                        // TNumber addition with a system.
                        case "±":
                            int k=1;
                            TSystem ss;
                            if (finish[finishNum-1].obj is TSystem)
                            {
                            	ss=(TSystem)finish[finishNum-1];
                            	k=ss.matrix.Length;
                            }
                        	else
                        		ss=new TSystem(finish[finishNum-1]);
                        	
                        	TMatrix[] sar=new TMatrix[k*2];
                        	for (int it=0;it<k;it++)
                        		sar[it]=(TMatrix)(TNumber)ss.matrix[it];
                        	int cur=k,curind=0;
                        	while (cur<k*2)
                        	{
                        		sar[cur]=(TMatrix)(new TNumber(0) - (TNumber)ss.matrix[curind]);
                        		cur++;
                        		curind++;
                        	}
                        	finish[finishNum-2]=finish[finishNum-2]+new TNumber(new TSystem(sar));
                            break;
                        case "%":
                            int l=1;
                            TSystem s;
                            if (finish[finishNum-1].obj is TSystem)
                            {
                            	s=(TSystem)finish[finishNum-1];
                            	l=s.matrix.Length;
                            }
                        	else
                        		s=new TSystem(finish[finishNum-1]);
                        	
                        	TMatrix[] sa=new TMatrix[l*2];
                        	for (int it=0;it<l;it++)
                        		sa[it]=(TMatrix)(new TNumber(0) - (TNumber)s.matrix[it]);
                        	int curr=l,currin=0;
                        	while (curr<l*2)
                        	{
                        		sa[curr]=(TMatrix)(TNumber)s.matrix[currin];
                        		curr++;
                        		currin++;
                        	}
                        	// Same as binary ± except the system from the right operand lists
                        	// negations first.
                        	finish[finishNum-2]=finish[finishNum-2]+new TNumber(new TSystem(sa));
                            break;
                        // Comparison and logic operators return 1 for true and 0 for false as
                        // TNumber values, so their results can feed straight into arithmetic.
                        case "≡":
                            finish[finishNum-2]=new TNumber((finish[finishNum-2]==finish[finishNum-1])?1:0);
                            break;
                        case "≠":
                            finish[finishNum-2]=new TNumber((finish[finishNum-2]!=finish[finishNum-1])?1:0);
                            break;
                        case ">":
                            finish[finishNum-2]=new TNumber((finish[finishNum-2]>finish[finishNum-1])?1:0);
                            break;
                        case "<":
                            finish[finishNum-2]=new TNumber((finish[finishNum-2]<finish[finishNum-1])?1:0);
                            break;
                        case "≥":
                            // Greater-or-equal is computed as not less-than, and the next case
                            // computes less-or-equal as not greater-than.
                            finish[finishNum-2]=new TNumber((!(finish[finishNum-2]<finish[finishNum-1]))?1:0);
                            break;
                        case "≤":
                            finish[finishNum-2]=new TNumber((!(finish[finishNum-2]>finish[finishNum-1]))?1:0);
                            break;
                        // Any nonzero value counts as true for the logical operators.
                        case "&":
                            finish[finishNum-2]=new TNumber(((finish[finishNum-2]!=new TNumber(0)) &&
                                                          (finish[finishNum-1]!=new TNumber(0)))?1:0);
                            break;
                        case "|":
                            finish[finishNum-2]=new TNumber(((finish[finishNum-2]!=new TNumber(0)) ||
                                                          (finish[finishNum-1]!=new TNumber(0)))?1:0);
                            break;
                        // Exclusive or: yields 1 when exactly one operand is zero, for example 0
                        // and 3 give 1 while 2 and 3 give 0.
                        case "¤":
                            finish[finishNum-2]=new TNumber(((
                                                                   ((finish[finishNum-2]==new TNumber(0)) &&
                                                                   (finish[finishNum-1]!=new TNumber(0)))) ||
                                                                  ((finish[finishNum-2]!=new TNumber(0)) &&
                                                                  (finish[finishNum-1]==new TNumber(0)))
                                                               )?1:0);
                            break;
                        case "†":
                            finish[finishNum-2]=finish[finishNum-2].VMultiplication(finish[finishNum-1]);
                            break;
                        case "^":
                            finish[finishNum-2]=finish[finishNum-2].Power(finish[finishNum-1]);
                            break;
                        // This operator symbol is never evaluated; it raises Error.EmptyOperators
                        // with the token position.
                        case "$":
                        	throw (new Exception(Error.EmptyOperators.ToString(),
			                     new Exception(i.ToString())));
                        default:
                            CallOperatorException(value);
                            break;
                    }
                    break;
                default:
                    CallOperatorException(value);
                    break;
            }
		}
		//проверка функций для польского преобразования
		void DecisionPostfixFunction(EquImage value)
		{
			// Stack and Augment take a variable number of arguments: the first sits at
			// finishNum-ChildCount and the rest are gathered in stack order.
			if(value.Text==Function.Stack)
			{
				// For ChildCount 3, tn gets finish[finishNum-2] and then finish[finishNum-1], and
				// the base value is finish[finishNum-3].
				TNumber[] tn=new TNumber[value.ChildCount-1];
				for (int it=value.ChildCount-1,curr=0;it>0;it--,curr++)
					tn[curr]=finish[finishNum-it];
				// The result overwrites the first argument's slot; Calculate then lowers finishNum
				// by ChildCount-1 so it becomes the new top.
				finish[finishNum-value.ChildCount] = new TNumber(finish[finishNum-value.ChildCount].Stack(tn));
				return;
			}
			if(value.Text==Function.Augment)
			{
				TNumber[] tn=new TNumber[value.ChildCount-1];
				for (int it=value.ChildCount-1,curr=0;it>0;it--,curr++)
					tn[curr]=finish[finishNum-it];
				finish[finishNum-value.ChildCount] = new TNumber(finish[finishNum-value.ChildCount].Augment(tn));
				return;
			}
			// One-argument functions replace the top value in place; two-argument ones write into
			// finishNum-2. Names not matched in either group fall through to Vminor, Minor, Alg
			// and El, which are matched by name alone and read three slots, then to Submatrix, Mat
			// and Sys.
			if(value.ChildCount==1)
			{
                if(value.Text==Function.Ln)
                    finish[finishNum-1] = finish[finishNum-1].Ln();
                else if(value.Text==Function.Sh)
                    finish[finishNum-1] = finish[finishNum-1].SinH();
                else if(value.Text==Function.Ch)
                    finish[finishNum-1] = finish[finishNum-1].CosH();
                else if(value.Text==Function.Th)
                    finish[finishNum-1] = finish[finishNum-1].TanH();
                else if(value.Text==Function.Cth)
                    finish[finishNum-1] = finish[finishNum-1].CotH();
                else if(value.Text==Function.Sech)
                    finish[finishNum-1] = new TNumber(1)/finish[finishNum-1].CosH();
                else if(value.Text==Function.CosecH)
                    finish[finishNum-1] = new TNumber(1)/finish[finishNum-1].SinH();
                else if(value.Text==Function.Arsh)
                    finish[finishNum-1] = finish[finishNum-1].ASinH();
                else if(value.Text==Function.Arch)
                    finish[finishNum-1] = finish[finishNum-1].ACosH();
                else if(value.Text==Function.Arth)
                    finish[finishNum-1] = finish[finishNum-1].ATanH();
                else if(value.Text==Function.Arcth)
                    finish[finishNum-1] = finish[finishNum-1].ACotH();
                else if(value.Text==Function.Arcsin)
                    finish[finishNum-1] = finish[finishNum-1].ASin();
                else if(value.Text==Function.Arccos)
                    finish[finishNum-1] = finish[finishNum-1].ACos();
                else if(value.Text==Function.Arctg)
                    finish[finishNum-1] = finish[finishNum-1].ATan();
                else if(value.Text==Function.Arcctg)
                    finish[finishNum-1] = finish[finishNum-1].ACot();
                else if(value.Text==Function.Arcsec)
                    finish[finishNum-1] = finish[finishNum-1].ASec();
                else if(value.Text==Function.Arccosec)
                    finish[finishNum-1] = finish[finishNum-1].ACosec();
                else if(value.Text==Function.Sin)
                    finish[finishNum-1] = finish[finishNum-1].Sin();
                else if(value.Text==Function.Cos)
                    finish[finishNum-1] = finish[finishNum-1].Cos();
                else if(value.Text==Function.Tg)
                    finish[finishNum-1] = finish[finishNum-1].Tan();
                else if(value.Text==Function.Ctg)
                    finish[finishNum-1] = finish[finishNum-1].Cot();
                else if(value.Text==Function.Sec)
                    finish[finishNum-1] = new TNumber(1)/finish[finishNum-1].Cos();
                else if(value.Text==Function.Cosec)
                    finish[finishNum-1] = new TNumber(1)/finish[finishNum-1].Sin();
                else if(value.Text==Function.Lg)
                    finish[finishNum-1] = finish[finishNum-1].Log(new TNumber(10));
                else if(value.Text==Function.Sqrt)
                    finish[finishNum-1] = finish[finishNum-1].Power(new TNumber(new TDrob(1,2)));
                else if(value.Text==Function.Tr)
                    finish[finishNum-1] = finish[finishNum-1].Trace();
                else if(value.Text==Function.Abs)
                    finish[finishNum-1] = finish[finishNum-1].Abs();
                else if(value.Text==Function.Sign)
                    finish[finishNum-1] = finish[finishNum-1].Sign();
                else if(value.Text==Function.Det)
                    finish[finishNum-1] = finish[finishNum-1].Determinant();
                else if(value.Text==Function.Rank)
                    finish[finishNum-1] = finish[finishNum-1].Rank();
                else if(value.Text==Function.Invert)
                    finish[finishNum-1] = new TNumber(1)/finish[finishNum-1];
                else if(value.Text==Function.Transpose)
                    finish[finishNum-1] = finish[finishNum-1].Transpose();
                else if(value.Text==Function.Arg)
                    finish[finishNum-1] = finish[finishNum-1].Arg();
                else if(value.Text==Function.Rows)
                    finish[finishNum-1] = finish[finishNum-1].Rows();
                else if(value.Text==Function.Cols)
                    finish[finishNum-1] = finish[finishNum-1].Cols();
                else if(value.Text==Function.Re)
                    finish[finishNum-1] = finish[finishNum-1].Re();
                else if(value.Text==Function.Im)
                    finish[finishNum-1] = finish[finishNum-1].Im();
                else if(value.Text==Function.Identity)
                    finish[finishNum-1] = finish[finishNum-1].Identity();
                else if(value.Text==Function.Length)
                    finish[finishNum-1] = finish[finishNum-1].Length();
                else if(value.Text==Function.Trunc)
                    finish[finishNum-1] = finish[finishNum-1].Trunc();
                else if(value.Text==Function.Random)
                	finish[finishNum-1] = finish[finishNum-1].Random();
                else if(value.Text==Function.Xy2pol)
                	finish[finishNum-1] = finish[finishNum-1].xy2pol();
                else if(value.Text==Function.Polyroots)
                	finish[finishNum-1] = finish[finishNum-1].PolyRoots();
                else if(value.Text==Function.Exp)
                	finish[finishNum-1] = new TNumber(Math.E).Power(finish[finishNum-1]);
                else if(value.Text==Function.Max)
                	finish[finishNum-1] = finish[finishNum-1].Max();
                else if(value.Text==Function.Min)
                	finish[finishNum-1] = finish[finishNum-1].Min();
                else if(value.Text==Function.Numden)
                	finish[finishNum-1] = finish[finishNum-1].Numden();
                else if(value.Text==Function.Diag)
                	finish[finishNum-1] = finish[finishNum-1].Diag();
                else
                    CallFunctionException(value);
                // Returning here keeps the three-argument and matrix-building branches below from
                // being tried for a one-argument token.
                return;
			}
			else if(value.ChildCount==2)
			{
                // Integer arguments for Row and Col are taken via ToString and Convert.ToInt16, so
                // the value must print as a whole number in Int16 range, or a FormatException or
                // OverflowException is thrown.
                if(value.Text==Function.Log)
                    finish[finishNum-2] = finish[finishNum-2].Log(finish[finishNum-1]);
                else if(value.Text==Function.Perc)
                    finish[finishNum-2] = finish[finishNum-2]*finish[finishNum-1]/100;
                else if(value.Text==Function.Nthroot)
                    finish[finishNum-2] = finish[finishNum-2].Power(new TNumber(1)/finish[finishNum-1]);
                else if(value.Text==Function.Row)
                    finish[finishNum-2] = finish[finishNum-2].Row(Convert.ToInt16(finish[finishNum-1].ToString()));
                else if(value.Text==Function.Col)
                    finish[finishNum-2] = finish[finishNum-2].Col(Convert.ToInt16(finish[finishNum-1].ToString()));
                else if(value.Text==Function.Matrix)
                    finish[finishNum-2] = finish[finishNum-2].Matrix(finish[finishNum-1]);
                else if(value.Text==Function.Xy2pol)
                	finish[finishNum-2] = finish[finishNum-2].xy2pol(finish[finishNum-1]);
                else if(value.Text==Function.Pol2xy)
                	finish[finishNum-2] = finish[finishNum-2].pol2xy(finish[finishNum-1]);
                else if(value.Text==Function.Mod)
                	finish[finishNum-2] = finish[finishNum-2].Mod(finish[finishNum-1]);
                else if(value.Text==Function.Round)
                	finish[finishNum-2] = finish[finishNum-2].Round(finish[finishNum-1]);
                else
                    CallFunctionException(value);
                // Returning keeps two-argument tokens from reaching the three-argument and
                // matrix-building branches below.
                return;
			}
            else if(value.Text==Function.Vminor)
                finish[finishNum-3] = finish[finishNum-3].VMinor(Convert.ToInt16(finish[finishNum-2].ToString()),
                                                              Convert.ToInt16(finish[finishNum-1].ToString()));
            else if(value.Text==Function.Minor)
                finish[finishNum-3] = finish[finishNum-3].Minor(Convert.ToInt16(finish[finishNum-2].ToString()),
                                                              Convert.ToInt16(finish[finishNum-1].ToString()));
            else if(value.Text==Function.Alg)
                finish[finishNum-3] = finish[finishNum-3].Alg(Convert.ToInt16(finish[finishNum-2].ToString()),
                                                              Convert.ToInt16(finish[finishNum-1].ToString()));
            else if(value.Text==Function.El)
                finish[finishNum-3] = finish[finishNum-3].El(Convert.ToInt16(finish[finishNum-2].ToString()),
                                                              Convert.ToInt16(finish[finishNum-1].ToString()));
            
            else if(value.Text==Function.Submatrix && value.ChildCount==5)
            	finish[finishNum-5] = finish[finishNum-5].Submatrix(Convert.ToInt16(finish[finishNum-4].ToString()),
                                                            Convert.ToInt16(finish[finishNum-3].ToString()),
                                                            Convert.ToInt16(finish[finishNum-2].ToString()),
                                                            Convert.ToInt16(finish[finishNum-1].ToString()));
            
            else if(value.Text==Function.Mat && value.ChildCount>=3 && 
                    (value.ChildCount==(Convert.ToInt16(finish[finishNum-2].ToDouble()*finish[finishNum-1].ToDouble())+2)))
            {
            	// Mat expects n*m elements followed by n and m, so ChildCount must equal n*m+2;
            	// when n*m is 1 this block writes nothing, the single element stays in the base
            	// slot, and it becomes the result once Calculate lowers finishNum.
            	if(finish[finishNum-1].ToDouble()*finish[finishNum-2].ToDouble()!=1)
            	{
	            	// The row count is the second-to-top value and the column count is the top
	            	// value; Convert.ToInt16 rounds each to the nearest integer.
	            	int n=Convert.ToInt16(finish[finishNum-2].ToDouble());
	            	int m=Convert.ToInt16(finish[finishNum-1].ToDouble());
	            	// The element array is allocated as n rows by m columns before being filled
	            	// from the stack.
	            	TMatrix tmatrix=new TMatrix(new TComplex[n,m]);
	            	for(int i1=0;i1<m;i1++)
	            		for (int i2=0;i2<n;i2++)
	            	{
	            		// Elements lie in row-major order starting at finishNum-(n*m+2); for n=2,
	            		// m=3, row 1, column 2 reads base+1*3+2, the sixth element.
	            		int c=i2*m+i1+finishNum-(n*m+2);
	            		tmatrix.unit[i2,i1]=(TComplex)finish[c];
	            	}
	            	// The new matrix is staged in the free slot finishNum and then copied down to
	            	// the base slot where Calculate expects the result.
	            	finish[finishNum] = new TNumber(tmatrix);
	            	finish[finishNum-(n*m+2)] = finish[finishNum];
                	return;
            	}
            }
            else if(value.Text==Function.Sys && value.ChildCount>=3 && value.ChildCount==(Convert.ToInt16(finish[finishNum-2].ToDouble())+2))
            {
            	// Sys expects n1 items followed by n1 and one more value, so ChildCount must equal
            	// n1+2; as with Mat, a product of 1 makes this block write nothing.
            	if(finish[finishNum-1].ToDouble()*finish[finishNum-2].ToDouble()!=1)
            	{
            		// A first pass counts the final system length: plain items count one each and
            		// nested systems add all their matrices, so a plain value plus a two-matrix
            		// system gives l = 3.
            		int n1=Convert.ToInt16(finish[finishNum-2].ToDouble());
            		int l=0;
                	int m1=0;
	            	for(int i1=0;i1<n1;i1++)
	            	{
	            		if (finish[i1+finishNum-(n1+2)].obj is TSystem)
	            		{
                			TSystem curTsys=(TSystem)finish[i1+finishNum-(n1+2)];
	            			for (int i2=0;i2<curTsys.matrix.Length;i2++)
	            				l++;
	            		}
	            		else
	            			l++;
	            	}
	            	
	            	// The second pass copies into the array sized by the first pass, flattening
	            	// nested systems in order; m1 is the next free position.
	            	TSystem tsystem=new TSystem(new TMatrix[l]);
	            	for(int i1=0;i1<n1;i1++)
	            	{
	            		if (finish[i1+finishNum-(n1+2)].obj is TSystem)
	            		{
                			TSystem curTsys=(TSystem)finish[i1+finishNum-(n1+2)];
	            			for (int i2=0;i2<curTsys.matrix.Length;i2++)
	            				tsystem.matrix[m1++]=curTsys.matrix[i2];
	            		}
	            		else
	            			tsystem.matrix[m1++]=(TMatrix)finish[i1+finishNum-(n1+2)];
	            	}
	            	// As with Mat, the result is staged in the free slot and moved down to the
	            	// base slot of the arguments.
	            	finish[finishNum] = new TNumber(tsystem);
	            	finish[finishNum-(n1+2)] = finish[finishNum];
                	return;
            	}
            }
            else
                CallFunctionException(value);
		}
		//вычисление postfix записи
		public TNumber Calculate(EquImage[] value)
		{
			// Setting the fields here is what prepares the helper methods; finish is reallocated
			// on every call, so no values carry over between evaluations.
			image=value;
			finish = new TNumber[image.Length];
			
			// After each token finishNum drops by ChildCount-1. If an operand's ChildCount is 0
			// the stack grows by one; a binary operator shrinks it by one. For tokens 2 3 +,
			// finishNum goes 1, 2, then 1 with the sum in finish[0].
			for(i=0,finishNum=0;i<image.Length;finishNum-=image[i].ChildCount-1,i++)
			{
                // Tokens of type Bracket match no case and leave the stack untouched apart from
                // the finishNum adjustment.
                switch(image[i].Type)
                {
                    case EquType.Operand:   //операнд
                        // Text must be non-empty, since its first character is read; a leading
                        // minus marks a negative literal.
                        bool neg=(image[i].Text[0]=='-');
                        // TrimStart removes every leading minus, so a text such as --2 is read as
                        // 2 with neg set once.
                        string v=image[i].Text.TrimStart('-');
                        if(v=="∞")
                        {
                            // Infinity skips the numeric parse, and neg is not applied to it;
                            // continue still runs the loop's iterator, so finishNum is adjusted as
                            // for any operand.
                            finish[finishNum] = new TNumber(InfType.inf);
                            continue;
                        }
                        else if(v=="e")
                            v=((double)Math.E).ToString();
                        else if(v=="π")
                            v=Math.PI.ToString();
                        else if(!MathMethods.IsNumber(v))
                        {
                        	// A bare # marks an empty element and is reported as
                        	// Error.EmptyElements rather than as an undefined name.
                        	if(v=="#")
                        		throw (new Exception(Error.EmptyElements.ToString(),
			                     new Exception(i.ToString())));
                            // Any other text that is not a number is reported as undefined, with
                            // the token position as the inner exception's message.
                            throw (new Exception(v+Error.NotDefined,
			                     new Exception(i.ToString())));
                        }
                        finish[finishNum] = (v=="i")?new TNumber(new TComplex(0,(neg?-1:1))): new TNumber((neg?-Convert.ToDouble(v):Convert.ToDouble(v)));
                        break;
                    case EquType.Operator:  //оператор
                        DecisionPostfixOperator(image[i]);
                        break;
                    case EquType.Function:  //функция
                        DecisionPostfixFunction(image[i]);
                        break;
                }
			}
			// For a well-formed postfix sequence only one value remains, at the bottom of the
			// stack, and that is the result.
			return finish[0];
		}
	}
}

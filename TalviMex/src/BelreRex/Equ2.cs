/*
 * Evaluates an expression given as an array of postfix tokens and returns one TNumber. Equs walks
 * the tokens in order and pushes each operand onto the `finish` stack. Each operator or function
 * token goes to DecisionPostfix, which reads its `rev` arguments from the top of the stack and
 * writes the result into the lowest of those slots. Equs then drops `rev - 1` entries. IsNumber
 * checks and formats numeric text, and EquImage is the token type both methods consume.
 */
using System;
using System.Windows.Forms;

namespace BelreRex
{
	/// <summary>
	/// Postfix evaluator. Each Equs call resets all four fields, so one instance holds the state of
	/// one evaluation at a time.
	/// </summary>
	public class Equ
    {
    	public Equ() { }
    	
    	/// <summary>
    	/// Token array of the current evaluation, stored by Equs.
    	/// </summary>
    	private EquImage[] image;
    	/// <summary>
    	/// Operand stack. It is sized to the token count, because each token pushes at most one
    	/// value.
    	/// </summary>
    	private TNumber[] finish;
    	/// <summary>
    	/// Current stack height. The top value is finish[finishNum-1].
    	/// </summary>
    	private int finishNum;
    	/// <summary>
    	/// Index of the token being processed. It is a field so that DecisionPostfix can put the
    	/// failing position into an inner exception's message.
    	/// </summary>
    	private int i;
    	
    	/// <summary>
    	/// Applies one operator or function token to the stack: Type is checked first, then arity
    	/// (`rev`), then Text. The result replaces finish[finishNum-rev] and finishNum is left
    	/// unchanged, because Equs pops afterwards. Unknown symbols, and names used with the wrong
    	/// arity, throw an exception whose inner message is the token index.
    	/// </summary>
    	private void DecisionPostfix(EquImage value)
    	{
    		if(value.Type == EquType.Operator)
    		{
	    		if(value.rev == 1)
	    		{
	    			if(value.Text == "+")
	        		{
	        			finish[finishNum-1] = finish[finishNum-1];
	        		}
	        		else if(value.Text == "-")
	        		{
	        			// Unary minus is computed as 0 - x, so it relies on TNumber's binary
	        			// subtraction.
	        			finish[finishNum-1] = (TNumber)0.0 - (TNumber)finish[finishNum-1];
	        		}
	        		else if(value.Text == "±")
	        		{
	        			
	        			// Unary ± builds a system holding the value followed by its negation. If
	        			// the value is already a system, each of its matrices is doubled this way:
	        			// {a, b} becomes {a, b, -a, -b}.
	        			TSystem X = new TSystem(0.0);
	        			int X2 = 1;
	        			if(finish[finishNum-1].type == EquVar.TSystem)
	        			{
	        				X = (TSystem)finish[finishNum-1];
	        				X2 = X.matrix.Length;
	        			}
	        			else
	        			{
	        				X = new TSystem(finish[finishNum-1]);
	        			}
	        			TMatrix[] T = new TMatrix[X2*2];
	        			int I;
	        			for(I = 0; I < X2; I++)
 						{
 							T[I] = (TMatrix)(TNumber)X.matrix[I];
 						}
 						int I2 = X2;
 						int T2 = 0;
 						while(I2 < (X2*2))
 						{
 							T[I2] = (TMatrix)((TNumber)0.0 - (TNumber)X.matrix[T2]);
 							I2++;
 							T2++;
 						}
	        			finish[finishNum-1] = (TNumber)new TSystem(T);
	        		}
	        		else if(value.Text == "%")
	        		{
	        			
	        			// Same construction as ±, but with the halves swapped: {a, b} becomes {-a,
	        			// -b, a, b}.
	        			TSystem X = new TSystem(0.0);
	        			int X2 = 1;
	        			if(finish[finishNum-1].type == EquVar.TSystem)
	        			{
	        				X = (TSystem)finish[finishNum-1];
	        				X2 = X.matrix.Length;
	        			}
	        			else
	        			{
	        				X = new TSystem(finish[finishNum-1]);
	        			}
	        			TMatrix[] T = new TMatrix[X2*2];
	        			int I;
	        			for(I = 0; I < X2; I++)
 						{
 							T[I] = (TMatrix)((TNumber)0.0 - (TNumber)X.matrix[I]);
 						}
 						int I2 = X2;
 						int T2 = 0;
 						while(I2 < (X2*2))
 						{
 							T[I2] = (TMatrix)(TNumber)X.matrix[T2];
 							I2++;
 							T2++;
 						}
	        			finish[finishNum-1] = (TNumber)new TSystem(T);
	        		}
	        		else if(value.Text == "~")
	        		{
	        			// Logical not gives 1 only when the value equals zero, and 0 otherwise.
	        			finish[finishNum-1] = (TNumber)(((TNumber)finish[finishNum-1] == (TNumber)0.0)?1:0);
	        		}
	        		else if(value.Text == "!")
	        		{
	        			finish[finishNum-1] = finish[finishNum-1].Factorial();
	        		}
	        		else throw new Exception(value.Text + torronex.LangSelection.LanguageCanvas[2], new Exception(i.ToString()));
	    		}
	    		else if(value.rev == 2)
	    		{
	    			if(value.Text == "+")
	        		{
	        			// Binary operators combine the second-from-top value (left operand) with
	        			// the top value (right operand) and store the result in the left slot.
	        			finish[finishNum-2] = (TNumber) finish[finishNum-2] + finish[finishNum-1];
	        		}
	        		else if(value.Text == "-")
	        		{
	        			finish[finishNum-2] = (TNumber)finish[finishNum-2] - finish[finishNum-1];
	        		}
	        		else if(value.Text == "*")
	        		{
	        			finish[finishNum-2] = (TNumber)finish[finishNum-2] * finish[finishNum-1];
	        		}
	        		else if(value.Text == "/")
	        		{
	        			finish[finishNum-2] = (TNumber)finish[finishNum-2] / finish[finishNum-1];
	        		}
	        		else if(value.Text == "±")
	        		{
	        			// Binary a ± b builds the system {b, -b} from the right operand and adds
	        			// the left operand to it, so 5 ± 2 is computed as 5 + {2, -2} by TNumber's
	        			// addition.
	        			TSystem X = new TSystem(0.0);
	        			int X2 = 1;
	        			if(finish[finishNum-1].type == EquVar.TSystem)
	        			{
	        				X = (TSystem)finish[finishNum-1];
	        				X2 = X.matrix.Length;
	        			}
	        			else
	        			{
	        				X = new TSystem(finish[finishNum-1]);
	        			}
	        			TMatrix[] T = new TMatrix[X2*2];
	        			int I;
	        			for(I = 0; I < X2; I++)
 						{
 							T[I] = (TMatrix)(TNumber)X.matrix[I];
 						}
 						int I2 = X2;
 						int T2 = 0;
 						while(I2 < (X2*2))
 						{
 							T[I2] = (TMatrix)((TNumber)0.0 - (TNumber)X.matrix[T2]);
 							I2++;
 							T2++;
 						}
	        			finish[finishNum-2] = (TNumber)finish[finishNum-2] + (TNumber)new TSystem(T);
	        		}
	        		else if(value.Text == "%")
	        		{
	        			// Binary a % b is a + {-b, b}, the same as ± with the halves reversed.
	        			TSystem X = new TSystem(0.0);
	        			int X2 = 1;
	        			if(finish[finishNum-1].type == EquVar.TSystem)
	        			{
	        				X = (TSystem)finish[finishNum-1];
	        				X2 = X.matrix.Length;
	        			}
	        			else
	        			{
	        				X = new TSystem(finish[finishNum-1]);
	        			}
	        			TMatrix[] T = new TMatrix[X2*2];
	        			int I;
	        			for(I = 0; I < X2; I++)
 						{
 							T[I] = (TMatrix)((TNumber)0.0 - (TNumber)X.matrix[I]);
 						}
 						int I2 = X2;
 						int T2 = 0;
 						while(I2 < (X2*2))
 						{
 							T[I2] = (TMatrix)(TNumber)X.matrix[T2];
 							I2++;
 							T2++;
 						}
	        			finish[finishNum-2] = (TNumber)finish[finishNum-2] + (TNumber)new TSystem(T);
	        		}
	        		else if(value.Text == "≡")
	        		{
	        			// Comparison and logic operators yield the number 1 for true and 0 for
	        			// false.
	        			finish[finishNum-2] = (TNumber)(((TNumber)finish[finishNum-2] == (TNumber)finish[finishNum-1])?1:0);
	        		}
	        		else if(value.Text == "≠")
	        		{
	        			finish[finishNum-2] = (TNumber)(((TNumber)finish[finishNum-2] != (TNumber)finish[finishNum-1])?1:0);
	        		}
	        		else if(value.Text == ">")
	        		{
	        			finish[finishNum-2] = (TNumber)(((TNumber)finish[finishNum-2] > (TNumber)finish[finishNum-1])?1:0);
	        		}
	        		else if(value.Text == "<")
	        		{
	        			finish[finishNum-2] = (TNumber)(((TNumber)finish[finishNum-2] < (TNumber)finish[finishNum-1])?1:0);
	        		}
	        		else if(value.Text == "≥")
	        		{
	        			// ≥ is computed as "not less than" and ≤ as "not greater than", so each
	        			// uses only TNumber's < and > operators.
	        			finish[finishNum-2] = (TNumber)(((TNumber)finish[finishNum-2] < (TNumber)finish[finishNum-1])?0:1);
	        		}
	        		else if((string)value.Text == "≤")
	        		{
	        			finish[finishNum-2] = (TNumber)(((TNumber)finish[finishNum-2] > (TNumber)finish[finishNum-1])?0:1);
	        		}
	        		else if((string)value.Text == "&")
	        		{
	        			// & and | treat any non-zero value as true.
	        			finish[finishNum-2] = (TNumber)((((TNumber)finish[finishNum-2] != (TNumber)0) && ((TNumber)finish[finishNum-1] != (TNumber)0))?1:0);
	        		}
	        		else if((string)value.Text == "|")
	        		{
	        			finish[finishNum-2] = (TNumber)((((TNumber)finish[finishNum-2] != (TNumber)0) || ((TNumber)finish[finishNum-1] != (TNumber)0))?1:0);
	        		}
	        		else if((string)value.Text == "¤")
	        		{
	        			// ¤ is 1 when exactly one operand is non-zero: 0 ¤ 3 gives 1, while 2 ¤ 3
	        			// and 0 ¤ 0 give 0.
	        			finish[finishNum-2] = (TNumber)((((TNumber)finish[finishNum-2] == (TNumber)0) && ((TNumber)finish[finishNum-1] != (TNumber)0) || ((TNumber)finish[finishNum-2] != (TNumber)0) && ((TNumber)finish[finishNum-1] == (TNumber)0))?1:0);
	        		}
	        		else if(value.Text == "~")
	        		{
	        			finish[finishNum-1] = (TNumber)(((TNumber)finish[finishNum-1] == (TNumber)0.0)?1:0);
	        		}
	        		else if(value.Text == "†")
	        		{
	        			finish[finishNum-2] = finish[finishNum-2].VMultiplication(finish[finishNum-1]);
	        		}
	        		else if(value.Text == "^")
	        		{
	        			finish[finishNum-2] = finish[finishNum-2].Power(finish[finishNum-1]);
	        		}
	        		else if(value.Text == "!")
	        		{
	        			finish[finishNum-1] = finish[finishNum-1].Factorial();
	        		}
	        		else if(value.Text == "$")
	        		{
	        			// The $ operator always throws, with LanguageCanvas[1] as the message.
	        			throw new Exception(torronex.LangSelection.LanguageCanvas[1], new Exception(i.ToString()));
	        		}
	        		else throw new Exception(value.Text + torronex.LangSelection.LanguageCanvas[2], new Exception(i.ToString()));
	    		}
	    		else throw new Exception(value.Text + torronex.LangSelection.LanguageCanvas[2], new Exception(i.ToString()));
    		}
	    	else if(value.Type == EquType.Function)
	    	{
	    		// Function names are matched against entries of the localized Functions list, and
	    		// the arity must match too. A known name with another argument count falls through
	    		// to the final else, which reports the expected signature.
	    		if(value.Text == torronex.LangSelection.Functions[3] && value.rev == 1) //Ln
	    		{
	    			finish[finishNum-1] = (TNumber)finish[finishNum-1].Ln();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[4] && value.rev == 1) //Sinh
	    		{
	    			finish[finishNum-1] = finish[finishNum-1].SinH();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[5] && value.rev == 1) //Cosh
	    		{
	    			finish[finishNum-1] = finish[finishNum-1].CosH();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[6] && value.rev == 1) //Tanh
	    		{
	    			finish[finishNum-1] = finish[finishNum-1].TanH();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[7] && value.rev == 1) //Coth
	    		{
	    			finish[finishNum-1] = finish[finishNum-1].CotH();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[8] && value.rev == 1) //Sech
	    		{
	    			// Sech is computed as 1 / cosh and Csch as 1 / sinh, in the same way Sec and
	    			// Csc use cos and sin below.
	    			finish[finishNum-1] = (TNumber)1.0 / (TNumber)(finish[finishNum-1].CosH());
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[9] && value.rev == 1) //Csch
	    		{
	    			finish[finishNum-1] = (TNumber)1.0 / (TNumber)(finish[finishNum-1].SinH());
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[10] && value.rev == 1) //ASinh
	    		{
	    			finish[finishNum-1] = (TNumber)finish[finishNum-1].ASinH();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[11] && value.rev == 1) //ACosh
	    		{
	    			finish[finishNum-1] = (TNumber)finish[finishNum-1].ACosH();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[12] && value.rev == 1) //ATanh
	    		{
	    			finish[finishNum-1] = (TNumber)finish[finishNum-1].ATanH();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[13] && value.rev == 1) //ACoth
	    		{
	    			finish[finishNum-1] = (TNumber)finish[finishNum-1].ACotH();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[15] && value.rev == 1) //Asin
	    		{
	    			finish[finishNum-1] = (TNumber)finish[finishNum-1].ASin();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[16] && value.rev == 1) //Acos
	    		{
	    			finish[finishNum-1] = (TNumber)finish[finishNum-1].ACos();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[17] && value.rev == 1) //Atan
	    		{
	    			finish[finishNum-1] = (TNumber)finish[finishNum-1].ATan();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[18] && value.rev == 1) //Acot
	    		{
	    			finish[finishNum-1] = (TNumber)finish[finishNum-1].ACot();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[19] && value.rev == 1) //Sin
	    		{
	    			finish[finishNum-1] = (TNumber)finish[finishNum-1].Sin();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[20] && value.rev == 1) //Cos
	    		{
	    			finish[finishNum-1] = finish[finishNum-1].Cos();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[21] && value.rev == 1) //Tan
	    		{
	    			finish[finishNum-1] = (TNumber)finish[finishNum-1].Tan();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[22] && value.rev == 1) //Сot
	    		{
	    			finish[finishNum-1] = (TNumber)finish[finishNum-1].Cot();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[23] && value.rev == 1) //Sec
	    		{
	    			finish[finishNum-1] = (TNumber)1.0 / (TNumber)(finish[finishNum-1].Cos());
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[24] && value.rev == 1) //Csc
	    		{
	    			finish[finishNum-1] = (TNumber)1.0 / (TNumber)(finish[finishNum-1].Sin());
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[25] && value.rev == 1) //Lg
	    		{
	    			// Lg passes 10 to Log.
	    			finish[finishNum-1] = (TNumber)finish[finishNum-1].Log((TNumber)10);
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[26] && value.rev == 2) //Log
	    		{
	    			// Log with two arguments calls Log on the first value, with the second as its
	    			// argument.
	    			finish[finishNum-2] = (TNumber)finish[finishNum-2].Log((TNumber)finish[finishNum-1]);
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[27] && value.rev == 2) //Perc
	    		{
	    			// Perc(a, b) is a * b / 100, so Perc(200, 15) gives 30.
	    			finish[finishNum-2] = (TNumber)finish[finishNum-2] * finish[finishNum-1] / (TNumber)100;
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[28] && value.rev == 1) //Sqrt
	    		{
	    			// The square root is a power of the exact fraction 1/2 built as a TDrob.
	    			finish[finishNum-1] = (TNumber)finish[finishNum-1].Power((TNumber)new TDrob(1.0, 2.0));
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[29] && value.rev == 2) //Pow
	    		{
	    			// Pow(a, b) takes the b-th root, a^(1/b): Pow(8, 3) is 8^(1/3) = 2.
	    			finish[finishNum-2] = (TNumber)finish[finishNum-2].Power((TNumber)1.0/(TNumber)finish[finishNum-1]);
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[30] && value.rev == 1) //Tr
	    		{
	    			finish[finishNum-1] = finish[finishNum-1].Trace();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[31] && value.rev == 1) //Abs
	    		{
	    			finish[finishNum-1] = finish[finishNum-1].Abs();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[14] && value.rev == 1) //Sign
	    		{
	    			finish[finishNum-1] = (TNumber)finish[finishNum-1].Sign();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[32] && value.rev == 1) //Det
	    		{
	    			finish[finishNum-1] = (TNumber)finish[finishNum-1].Determinant();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[33] && value.rev == 1) //Rank
	    		{
	    			finish[finishNum-1] = finish[finishNum-1].Rank();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[34] && value.rev == 1) //Inv
	    		{
	    			// Inv is 1 / x, so for a matrix its result depends on TNumber's division.
	    			finish[finishNum-1] = (TNumber)1.0 / (TNumber)finish[finishNum-1];
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[35] && value.rev == 1) //TP
	    		{
	    			finish[finishNum-1] = finish[finishNum-1].Transpose();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[36] && value.rev == 1) //Arg
	    		{
	    			finish[finishNum-1] = (TNumber)finish[finishNum-1].Arg();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[37] && value.rev == 3) //VMin
	    		{
	    			// Index arguments pass through ToString and then Convert.ToInt16. They must
	    			// print as whole numbers within Int16 range, or Convert throws; for example,
	    			// 2.5 throws a FormatException.
	    			finish[finishNum-3] = (TNumber)finish[finishNum-3].VMinor(Convert.ToInt16(finish[finishNum-2].ToString()), Convert.ToInt16(finish[finishNum-1].ToString()));
	    		}
	    		else if((string)value.Text == torronex.LangSelection.Functions[38] && value.rev == 3) //Min
	    		{
	    			finish[finishNum-3] = (TNumber)finish[finishNum-3].Minor(Convert.ToInt16(finish[finishNum-2].ToString()), Convert.ToInt16(finish[finishNum-1].ToString()));
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[39] && value.rev == 3) //Alg
	    		{
	    			finish[finishNum-3] = (TNumber)finish[finishNum-3].Alg(Convert.ToInt16(finish[finishNum-2].ToString()), Convert.ToInt16(finish[finishNum-1].ToString()));
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[46] && value.rev == 2) //Row
	    		{
	    			finish[finishNum-2] = finish[finishNum-2].Row(Convert.ToInt16(finish[finishNum-1].ToString()));
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[47] && value.rev == 2) //Col
	    		{
	    			finish[finishNum-2] = finish[finishNum-2].Col(Convert.ToInt16(finish[finishNum-1].ToString()));
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[48] && value.rev == 3) //El
	    		{
	    			finish[finishNum-3] = finish[finishNum-3].El(Convert.ToInt16(finish[finishNum-2].ToString()), Convert.ToInt16(finish[finishNum-1].ToString()));
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[49] && value.rev == 1) //Rows
	    		{
	    			finish[finishNum-1] = finish[finishNum-1].Rows();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[50] && value.rev == 1) //Cols
	    		{
	    			finish[finishNum-1] = finish[finishNum-1].Cols();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[55] && value.rev == 1) //Re
	    		{
	    			finish[finishNum-1] = (TNumber)finish[finishNum-1].Re();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[56] && value.rev == 1) //Im
	    		{
	    			finish[finishNum-1] = (TNumber)finish[finishNum-1].Im();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[66] && value.rev == 1) //Eye
	    		{
	    			finish[finishNum-1] = finish[finishNum-1].Identity();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[75] && value.rev == 2) //Mul
	    		{
	    			finish[finishNum-2] = finish[finishNum-2].Matrix(finish[finishNum-1]);
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[67] && value.rev == 1) //Length
	    		{
	    			finish[finishNum-1] = (TNumber)finish[finishNum-1].Length();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[63] && value.rev == 1) //Ent
	    		{
	    			finish[finishNum-1] = (TNumber)finish[finishNum-1].Trunc();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[69] && value.rev == 1) //Rnd
	    		{
	    			finish[finishNum-1] = (TNumber)finish[finishNum-1].Random();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[51] && value.rev == 1) //XYtoPol
	    		{
	    			// XYtoPol accepts either one argument or two, and each form calls a different
	    			// xy2pol overload.
	    			finish[finishNum-1] = finish[finishNum-1].xy2pol();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[51] && value.rev == 2) //XYtoPol
	    		{
	    			finish[finishNum-2] = finish[finishNum-2].xy2pol(finish[finishNum-1]);
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[52] && value.rev == 2) //PolToXY
	    		{
	    			finish[finishNum-2] = finish[finishNum-2].pol2xy(finish[finishNum-1]);
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[57] && value.rev == 1) //Roots
	    		{
	    			finish[finishNum-1] = finish[finishNum-1].Polyroots();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[58] && value.rev == 1) //Exp
	    		{
	    			// Exp raises the literal value of Math.E to the argument's power.
	    			finish[finishNum-1] = ((TNumber)2.718281828459045).Power(finish[finishNum-1]);
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[65] && value.rev == 2) //Rem
	    		{
	    			finish[finishNum-2] = (TNumber)finish[finishNum-2].Mod(finish[finishNum-1]);
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[64] && value.rev == 2) //Round
	    		{
	    			finish[finishNum-2] = (TNumber)finish[finishNum-2].Round(finish[finishNum-1]);
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[59] && value.rev == 1) //Max
	    		{
	    			finish[finishNum-1] = (TNumber)finish[finishNum-1].Max();
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[60] && value.rev == 1) //Min
	    		{
	    			finish[finishNum-1] = (TNumber)finish[finishNum-1].Min();
	    		}
	    		else if(value.Text == "writefile" && value.rev == 1) //Записать в файл остаток в памяти
	    		{
	    			try
	    			{
						System.IO.StreamWriter file = new System.IO.StreamWriter("writefile.txt", false, System.Text.Encoding.UTF8);
						if(finish[finishNum-1].type == EquVar.TMatrix)
						{
							TMatrix M = new TMatrix((TMatrix)finish[finishNum-1]);
							string X = M.Export();
							
							string[] XArr = X.Split('\n');
							
							for (int i = 0; i < XArr.Length; i++)
							{
								file.WriteLine(XArr[i]);
							}
						
						}
						else
						{
							string X = finish[finishNum-1].ToString();
							file.Write(X);
						}
						file.Close();
						finish[finishNum-1] = (TNumber)1.0;
	    			}
	    			catch
	    			{
	    				finish[finishNum-1] = (TNumber)0.0;
	    				throw new Exception();
	    			}
	    		}
	    		else if(value.Text == "readfile" && value.rev == 1) //Считать из файла матрицу
	    		{
	    			try
	    			{
						String2ArrayOfEquImage SAEI = new String2ArrayOfEquImage();
						Equ EQU = new Equ();
						
						System.IO.StreamReader file = new System.IO.StreamReader("writefile.txt", System.Text.Encoding.UTF8);
						string X = file.ReadToEnd();

						string[] XArr = X.Split('\n');
						// Each line that WriteLine wrote ends with a newline, so the last piece
						// after the split is empty and is not counted. For example, "1 2\r\n3
						// 4\r\n" splits into three pieces, giving two rows.
						int XArrLength = XArr.Length - 1;
						// The column count comes from the space-separated fields of the first
						// line. In the example above, "1 2\r" gives two columns.
						int MHere = XArr[0].Split(' ').Length;
						
						TMatrix M = new TMatrix(new TComplex[XArrLength, MHere]);
						
						for (int i = 0; i < XArr.Length - 1; i++)
						{
							// TrimEnd removes the carriage return that a "\r\n" line ending leaves
							// after splitting on '\n'.
							string[] MArr = XArr[i].TrimEnd('\r').Split(' ');
							
							for (int j = 0; j < MArr.Length; j++)
							{
								// Each cell is converted to tokens and evaluated by a separate
								// Equ. Calling Equs on this instance would reset its stack and
								// fields during the current evaluation.
								M.unit[i, j] = (TComplex)EQU.Equs(SAEI.Convert(MArr[j]));
							}
						}

						
						file.Close();
						finish[finishNum-1] = (TNumber)M;
	    			}
	    			catch
	    			{
	    				finish[finishNum-1] = (TNumber)0.0;
	    				throw new Exception();
	    			}
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[40] && value.rev >= 3 && value.rev == Convert.ToInt16(finish[finishNum-2].ToDouble()*finish[finishNum-1].ToDouble())+2) //Matrix
	    		{
	    			// A 1×1 request leaves the single element in place as the result, because
	    			// Equs' pop of rev - 1 = 2 entries leaves it on top.
	    			if(finish[finishNum-1].ToDouble() * finish[finishNum-2].ToDouble() != 1.0)
	    			{
		    			int rows = Convert.ToInt16(finish[finishNum-2].ToDouble());
	    				int cols = Convert.ToInt16(finish[finishNum-1].ToDouble());
	    				TMatrix P = new TMatrix(new TComplex[rows, cols]);
		    			for(int i = 0; i < cols; i++)
	    				{
	    					for(int j = 0; j < rows; j++)
	    					{
	    					// Element (j, i) lies j*cols + i slots above the first argument. With
	    					// rows = 2 and cols = 3, element (1, 2) is at base + 5, the last
	    					// element.
	    					int NP = j*cols+i+finishNum-(rows*cols+2);
	    					P.unit[j, i] = (TComplex)(finish[NP]);
	    					}
	    				}
	    				// The matrix is built in the slot just above the stack, which is in range
	    				// because the stack height at token i is at most i. It is then copied to
	    				// the first argument's slot, where it is left after Equs pops.
	    				finish[finishNum] = new TNumber(P);
	    				finish[finishNum-((rows*cols)+2)] = finish[finishNum];
	    			}
	    			
	    		}
	    		else if(value.Text == torronex.LangSelection.Functions[41] && value.rev >= 3 && value.rev == Convert.ToInt16(finish[finishNum-2].ToDouble())+2) //SMatrix
	    		{
	    			if(finish[finishNum-1].ToDouble() * finish[finishNum-2].ToDouble() != 1.0)
	    			{
	    			
	    				int n = Convert.ToInt16(finish[finishNum-2].ToDouble());
	    				int nsize = 0;
	    				int p = 0;
	    				// First pass counts the matrices: a system item adds all of its matrices,
	    				// and any other item adds one. A 2-matrix system plus a scalar gives nsize
	    				// = 3.
	    				for(int i = 0; i < n; i++)
	    				{
	    					if(finish[i+finishNum-(n+2)].type == EquVar.TSystem)
	    					{
	    						TSystem SPH = (TSystem)finish[i+finishNum-(n+2)];
	    						for(int j = 0; j < SPH.matrix.Length; j++)
	    						{
	    							nsize++;
	    						}
	    					}
	    					else nsize++;
	    				}
	    				TSystem PP = new TSystem(new TMatrix[nsize]);
	    				// Second pass copies the matrices in stack order, casting non-system items
	    				// to TMatrix.
	    				for(int i = 0; i < n; i++)
	    				{
	    					if(finish[i+finishNum-(n+2)].type == EquVar.TSystem)
	    					{
	    						TSystem SPH = (TSystem)finish[i+finishNum-(n+2)];
	    						for(int j = 0; j < SPH.matrix.Length; j++)
	    						{
	    							PP.matrix[p++] = SPH.matrix[j];
	    						}
	    					}
	    					else PP.matrix[p++] = (TMatrix)finish[i+finishNum-(n+2)];
	    				}
	    				finish[finishNum] = new TNumber(PP);
	    				finish[finishNum-(n+2)] = finish[finishNum];
	    			}
	    		}
	    		else
	    		{
	    			// Builds the expected-argument pattern for the error message, with one # per
	    			// argument: rev = 3 gives "#;#;#".
	    			string Text = "#";
	    			
	    			for(int i = 1; i < value.rev; i++)
	    			{
	    				Text += ";#";
	    			}
	    			
	    			throw new Exception(value.Text + "(" + Text + ")" + torronex.LangSelection.LanguageCanvas[42], new Exception(i.ToString()));
	    		}
	    	}
    	}
    	
    	/// <summary>
    	/// Evaluates the postfix tokens and returns the bottom stack value. For example, [2, 3, +,
    	/// 4, *], with both operators of rev 2, leaves 20 in finish[0]. An empty array gives a
    	/// zero-length stack, so reading finish[0] throws IndexOutOfRangeException.
    	/// </summary>
    	public TNumber Equs(EquImage[] value)
 		{
 			image = value;
 			finish = new TNumber[image.Length];
 			finishNum = 0;
 			
 			// The field `i` is the loop counter, so exceptions thrown deeper in the evaluation
 			// report the current token's index.
 			for(i = 0; i < image.Length; i++)
 			{
 				if(image[i].Type == EquType.Operand)
 				{
 					// A token with no Text carries a ready-made value in `num`.
 					if(image[i].Text == null)
 					{
 						finish[finishNum++] = image[i].num;
 					}
 					else
 					{	
 						string X = image[i].Text;
 						
 						if(X == "∞")
 						{
 							finish[finishNum++] = new TNumber(InfType.inf);
 						}
 						else
 						{
 							// e and π are turned into text with the current culture's formatting,
 							// then parsed like typed literals.
 							if(X == "e")
 							{
 								double EE = Math.E;
 								X = EE.ToString();
 							}
 							if(X == "π")
 							{
 								X = Math.PI.ToString();
 							}
 							// "#" is treated as an unfilled placeholder and has its own message;
 							// any other non-numeric text is reported as unknown.
 							if(IsNumber.WII(X) != true)
 							{
 								if(X == "#")
 								{
 									throw new Exception(torronex.LangSelection.LanguageCanvas[0], new Exception(i.ToString()));
 								}
 								else
 								{
 									throw new Exception(X + torronex.LangSelection.LanguageCanvas[2], new Exception(i.ToString()));
 								}
 							}
 							finish[finishNum++]=new TNumber((X == "i")?new TNumber((TComplex)new TComplex(0.0, 1.0)):(TNumber)Convert.ToDouble(X));
 						}
 					}
 				}
 				else
 				{
 					DecisionPostfix(image[i]);
 					// The operator's result sits in the lowest of its rev slots, so removing rev -
 					// 1 entries leaves it on top. A binary operator lowers the height by one.
 					finishNum = finishNum - ((image[i].rev)-1);
 				}
 			}
 			
 			return (TNumber)finish[0];
 		}
    
  }
  
	/// <summary>
	/// Static helpers for recognizing and formatting numeric text.
	/// </summary>
	public class IsNumber
	{
	
		public IsNumber(){}
		
		/// <summary>
		/// Returns true when every character is a digit (Char.IsNumber, which includes other
		/// Unicode digits), the language separator, or 'i'. Signs and exponent letters make it
		/// false, and null returns true.
		/// </summary>
		public static bool WII(string value)
		{
			if(value != null)
			{
				for(int i = 0; i < value.Length; i++)
				{
					if(Char.IsNumber(value[i]) != true)
					{
						if(value[i] != torronex.LangSelection.sep && value[i] != 'i')
						{	
							return false;
						}
					}
				}
			}
			return true;
		}
		
		public static string LongNumber(string D)
		{
			return LongNumber(Convert.ToDouble(D));
		}
		
		/// <summary>
		/// Prints 99 fixed decimals, then trims trailing zeros and finally a trailing separator.
		/// With '.' as the separator, 2.5 gives "2.5" and 100 gives "100." then "100"; the
		/// separator stops the trim from reaching the integer's own zeros.
		/// </summary>
		public static string LongNumber(double D)
		{
			return D.ToString("f99").TrimEnd('0').TrimEnd(torronex.LangSelection.sep);
		}
	}
    
    /// <summary>
    /// One postfix token: a literal or named operand, an operator or a function. `rev` is its
    /// argument count.
    /// </summary>
    public class EquImage
    {
    	/// <summary>
    	/// Operand text such as digits, "e", "π", "i" or "∞", or an operator or function name. A
    	/// null value means `num` holds the operand.
    	/// </summary>
    	public string Text;
    	public TNumber num;
 		public EquType Type;
 		/// <summary>
 		/// Number of stack values an operator or function consumes. Equs does not read it for
 		/// operands.
 		/// </summary>
 		public int rev;
 		
 		public EquImage(string Text, EquType Type, int rev)
 		{
 			this.Text = Text;
 			num = null;
 			this.Type = Type;
 			this.rev = rev;
 		}
 		
 		/// <summary>
 		/// Leaves Text null, which makes Equs push `num` directly.
 		/// </summary>
 		public EquImage(TNumber num, EquType Type, int rev)
 		{
 			Text = null;
 			this.num = num;
 			this.Type = Type;
 			this.rev = rev;
 		}
 		
 		/// <summary>
 		/// Sets both fields. For an operand, Equs uses Text whenever it is non-null and ignores
 		/// `num`.
 		/// </summary>
 		public EquImage(string Text, TNumber num, EquType Type, int rev)
 		{
 			this.Text = Text;
 			this.num = num;
 			this.Type = Type;
 			this.rev = rev;
 		}
 		
 		/// <summary>
 		/// Copies field by field, so the copy refers to the same `num` object as the source.
 		/// </summary>
 		public EquImage(EquImage value)
 		{
 			this.Text = value.Text;
 			this.num = value.num;
 			this.Type = value.Type;
 			this.rev = value.rev;
 		}
    }
}

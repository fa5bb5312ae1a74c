using System;
using System.Collections.Generic;
using TalviMex.Manager;
using TalviMex.Math;
using TalviMex.Math.Numeric;

namespace SpecialFunctions
{
	/// <summary>
	/// The plugin the program loads: Decision hands it the functions it names, and each goes to
	/// the Approximations method that computes it.
	/// </summary>
	public class SpecialFunctions : IPluginLowLevelEvaluation
	{
		#region members
		private AssemblyInfo[] dependences;
		private TermInfo[] termsHandled;
		#endregion

		#region IPluginLowLevelEvaluation
		bool IPluginLowLevelEvaluation.ExpressionEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
		{
			string name = root.Text;
			int count = args.Length;

			if(name == Functions.Gamma || name == "Gamma")
			{
				CheckArguments(count == 1);
				result = ToTerms(Approximations.GammaFunction(args[0], context));
			}
			else if(name == Functions.Int)
			{
				CheckArguments(count == 4);
				result = ToTerms(Approximations.NumericIntegration(args[0], args[1], args[2], args[3], context));
			}
			else if(name == Functions.Solve)
			{
				CheckArguments(count == 2 || count == 4);
				if(count == 4)
				{
					result = ToTerms(Approximations.NumericSolve(args[0], args[1], args[2], args[3], context));
				}
				else if(args[1][args[1].Length - 1].Text == Functions.Mat)
				{
					// A vector of unknowns: the system is solved by Newton's method.
					result = ToTerms(Approximations.NumericSolve(args, ref context));
				}
				else
				{
					// One unknown: its roots in the program's default range.
					result = ToTerms(Approximations.NumericSolve(args[0], args[1], context));
				}
			}
			else if(name == Functions.If || name == "if")
			{
				CheckArguments(count == 3);
				result = Approximations.IfFunction(args[0], args[1], args[2], context);
			}
			else if(name == Functions.Range)
			{
				CheckArguments(count == 2 || count == 3);
				result = Approximations.Range(args[0], args[1], count == 3 ? args[2] : null, context);
			}
			else if(name == Functions.Diff)
			{
				CheckArguments(count == 2 || count == 3);
				result = Approximations.Differentiate(args, context);
			}
			else if(name == Functions.Sum || name == Functions.Product)
			{
				CheckArguments(count == 1 || count == 4);
				Term funcOperator = new Term(name == Functions.Sum ? "+" : "*", TermType.Operator, 2);
				if(count == 1)
				{
					// The elements of a vector or matrix, which may be given by name.
					result = Approximations.ForIterationFunc(Decision.Preprocessing(args[0], ref context),
						funcOperator, ref context);
				}
				else
				{
					result = Approximations.ForIterationFunc(args[0], args[1], args[2], args[3],
						funcOperator, ref context);
				}
			}
			else if(name == Functions.For || name == Functions.While)
			{
				if(name == Functions.While)
				{
					CheckArguments(count == 2);
					Approximations.WhileIteration(args[0], args[1], ref context);
				}
				else if(count == 3)
				{
					Approximations.ForIteration(args[0], args[1], args[2], ref context);
				}
				else
				{
					CheckArguments(count == 4);
					Approximations.ForIteration(args[0], args[1], args[2], args[3], ref context);
				}
				// A loop works through the definitions it changes; in the expression it stands
				// for 0.
				result = new Term[] {new Term("0", TermType.Operand, 0)};
			}
			else
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Hands a computed number back as terms the way Approximations.P2F hands numbers to the
		/// evaluator: a real value is one operand with its sign and in decimals, a matrix its
		/// elements so, then its rows, columns and mat. Other values keep their written form.
		/// </summary>
		private static Term[] ToTerms(TNumber value)
		{
			TMatrix matrix = value.obj as TMatrix;
			if(matrix == null)
			{
				if(value.obj is TDouble || value.obj is TFraction)
				{
					return new Term[] {new Term(MathMethods.LongNumber(value.obj.ToDouble()), TermType.Operand, 0)};
				}
				return value.obj.ToTerms();
			}
			int rows = matrix.unit.GetLength(0), cols = matrix.unit.GetLength(1);
			List<Term> res = new List<Term>();
			for(int i = 0; i < rows; i++)
			{
				for(int j = 0; j < cols; j++)
				{
					res.AddRange(ToTerms(matrix.unit[i, j]));
				}
			}
			res.Add(new Term(rows.ToString(), TermType.Operand, 0));
			res.Add(new Term(cols.ToString(), TermType.Operand, 0));
			res.Add(new Term(Functions.Mat, TermType.Function, rows * cols + 2));
			return res.ToArray();
		}

		/// <summary>
		/// Throws the program's error for a wrong number of arguments.
		/// </summary>
		private static void CheckArguments(bool valid)
		{
			if(!valid)
			{
				throw new EvaluationException(Errors.WrongArguments);
			}
		}
		#endregion

		#region IPluginHandleEvaluation
		TermInfo[] IPluginHandleEvaluation.TermsHandled
		{
			get
			{
				// Built on first use, for the names come from the language file. Each takes any
				// number of arguments (none listed), so a wrong count reaches CheckArguments.
				if(termsHandled == null)
				{
					List<TermInfo> res = new List<TermInfo>();
					// "Gamma" and "if" are the names GlobalParams.BuiltInFunctions gives them.
					foreach(string name in new string[] {Functions.Gamma, "Gamma", Functions.Int,
						Functions.Solve, Functions.If, "if", Functions.Range, Functions.Diff,
						Functions.Sum, Functions.Product, Functions.For, Functions.While})
					{
						if(!res.Exists(ti => ti.Text == name))
						{
							res.Add(new TermInfo(name, TermType.Function, string.Empty,
								FunctionSections.SpecialFunctions, true));
						}
					}
					termsHandled = res.ToArray();
				}
				return termsHandled;
			}
		}
		#endregion

		#region IPlugin
		AssemblyInfo[] IPlugin.Dependences
		{
			get { return dependences; }
		}

		void IPlugin.Initialize()
		{
			dependences = new AssemblyInfo[] {GlobalParams.Info};
		}
		#endregion

		void IDisposable.Dispose()
		{
		}
	}
}

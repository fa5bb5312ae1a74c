/*
 * Holds a matrix of TComplex values as a two-dimensional array indexed [row,col]. Its arithmetic
 * operators accept two operands of the same shape, or a 1×1 operand that is spread over the other
 * operand, and they return TNumber. MatDec runs one elimination routine that serves the
 * determinant, minor, algebraic complement, augmented inverse and rank, and it reports through the
 * shared fields det, detrev and rank, which Determinant, Minor and Alg read after calling it.
 * GetInverse takes a separate path: it calls rmatrixlu, then rmatrixluinverse, and the latter
 * calls rmatrixtrinverse. The remaining members use 1-based element access, join matrices, take
 * submatrices and convert to text or EquImage sequences.
 */
using System;
using System.Collections;
using torronex;

namespace NuLib
{
	/// <summary>
	/// Arbitrary matrix class.
	/// Класс "матрица" - для работы с числами, выраженными в матричной форме.
	/// </summary>
	public partial class TMatrix
	{
		/// <summary>
		/// rmatrixlu takes its blocked path only when n &gt; 1 and min(rows, cols) exceeds this
		/// value, and each block is at most this many columns wide.
		/// </summary>
		public const int lunb=8;	// Length of Unblocked		
		/// <summary>
		/// Public and shared by reference: the constructors store the given array as is, so writes
		/// through unit are seen by every TMatrix holding the same array.
		/// </summary>
		public TComplex[,] unit;	// unit[row,col]
		/// <summary>
		/// Running product of the factors by which MatDec's row operations scaled the determinant,
		/// including -1 for each row swap; the final det is divided by it.
		/// </summary>
		private TComplex detrev = 1;
		/// <summary>
		/// Output of the last MatDec call; Determinant, Minor and Alg return it after calling
		/// MatDec, so it is only meaningful right after such a call.
		/// </summary>
		private TComplex det = 1;
		/// <summary>
		/// Set by MatDec when type is "rank"; it is counted from the reduced rows.
		/// </summary>
		private int rank = 1;

		/// <summary>Initializes a new instance of the <see cref="TMatrix"/> class</summary>
		/// <param name="unit">The arrays of data.</param>
		public TMatrix (TComplex[,] unit)
		{
			// No copy is made, so a caller that later changes the array also changes this matrix.
			this.unit = unit;
		}

		/// <summary>Initializes a new instance of the <see cref="TMatrix"/> class by using another matrix</summary>
		/// <param name="value">The matrix.</param>
		public TMatrix (TMatrix value) : this (value.unit) { }

		#region Conversion

		/// <summary>Converts a double-precision floating-point number in to matrix.</summary>
		public static implicit operator TMatrix (double value)
		{
			return new TMatrix (value);
		}

		/// <summary>Converts a <see cref="TDouble"/> number in to matrix.</summary>
		public static implicit operator TMatrix (TDouble value)
		{
			return new TMatrix (value);
		}

		/// <summary>Converts a <see cref="TDrob"/> number in to matrix.</summary>
		public static implicit operator TMatrix (TDrob value)
		{
			return new TMatrix (value);
		}

		/// <summary>Converts a <see cref="TInfinity"/> number in to matrix.</summary>
		public static implicit operator TMatrix (TInfinity value)
		{
			return new TMatrix (value);
		}

		/// <summary>Converts a <see cref="TComplex"/> number in to matrix.</summary>
		public static implicit operator TMatrix (TComplex value)
		{
			return new TMatrix (value);
		}

		/// <summary>Converts a <see cref="TNumber"/> number in to matrix.</summary>
		public static implicit operator TMatrix (TNumber value)
		{
			// Dispatches on the runtime type of the wrapped value and reuses the matching implicit
			// conversion above; a wrapped TMatrix is returned as is, and any other type throws
			// TypeConversionError.
			if (value.obj is TDouble)
			{
				return (TDouble)value.obj;
			}
			else if (value.obj is TDrob)
			{
				return (TDrob)value.obj;
			}
			else if (value.obj is TInfinity)
			{
				return (TInfinity)value.obj;
			}
			else if (value.obj is TComplex)
			{
				return (TComplex)value.obj;
			}
			else if (value.obj is TMatrix)
			{
				return (TMatrix)value.obj;
			}
			else
			{
				throw (new Exception (Error.TypeConversionError));
			}
		}

		#endregion
		#region Operators

		/// <summary>Performs operation of the addition.</summary>
		public static TNumber operator + (TMatrix c1, TMatrix c2)
		{
			// The result takes the larger size in each dimension, so a 1×1 operand added to a 2×3
			// operand yields a 2×3 result; the element-wise branch keeps the common shape.
			TMatrix result = new TMatrix (new TComplex[Math.Max (c1.unit.GetLength (0), c2.unit.GetLength (0)), Math.Max (c1.unit.GetLength (1), c2.unit.GetLength (1))]);
			// Because && binds tighter than ||, this reads as (same shape and not 1×1) or (both
			// 1×1), so every case with matching shapes goes element-wise.
			if(	(c1.unit.GetLength(0)==c2.unit.GetLength(0)) && (c1.unit.GetLength(1)==c2.unit.GetLength(1)) &&
				!((c1.unit.GetLength(0)==1) && (c1.unit.GetLength(1)==1)) ||
				(c1.unit.Length == 1 && c2.unit.Length == 1)
			  )
			{
				// Each element is lifted to TNumber for the arithmetic and then cast back to
				// TComplex for storage.
				for (int j = 0; j < result.unit.GetLength (1); j++)
					for (int i = 0; i < result.unit.GetLength (0); i++)
						result.unit[i,j] =  (TComplex)((TNumber)c1.unit[i,j] + (TNumber)c2.unit[i,j]);
			}
			else if (c1.unit.GetLength (0)*c1.unit.GetLength (1) == 1 && c2.unit.GetLength (0)*c2.unit.GetLength (1) != 1)
			{
				// The single element of c1 is added to every element of c2.
				for (int j = 0; j < result.unit.GetLength (1); j++)
					for (int i = 0; i < result.unit.GetLength (0); i++)
						result.unit[i,j] =  (TComplex)((TNumber)c1.unit[0,0] + (TNumber)c2.unit[i,j]);
			}
			else if (c2.unit.GetLength (0)*c2.unit.GetLength (1) == 1 && c1.unit.GetLength (0)*c1.unit.GetLength (1) != 1)
			{
				// The single element of c2 is added to every element of c1.
				for (int j = 0; j < result.unit.GetLength (1); j++)
					for (int i = 0; i < result.unit.GetLength (0); i++)
						result.unit[i,j] =  (TComplex)((TNumber)c1.unit[i,j] + (TNumber)c2.unit[0,0]);
			}
			else
			{
				// Reached when the shapes differ and neither operand is 1×1, for example 2×3 plus
				// 3×2.
				throw (new Exception (Error.NumberOfRowsOrColumnsDoNotMatch));
			}

			return new TNumber (result);
		}

		/// <summary>Performs operation of the subtraction.</summary>
		public static TNumber operator - (TMatrix c1, TMatrix c2)
		{
			TMatrix result = new TMatrix (new TComplex[Math.Max (c1.unit.GetLength (0), c2.unit.GetLength (0)), Math.Max (c1.unit.GetLength (1), c2.unit.GetLength (1))]);
			// Same dispatch as addition: element-wise when the shapes agree and the operands are
			// not 1×1, otherwise one side is spread as a scalar.
			if(	(c1.unit.GetLength(0)==c2.unit.GetLength(0)) && (c1.unit.GetLength(1)==c2.unit.GetLength(1)) &&
				!((c1.unit.GetLength(0)==1) && (c1.unit.GetLength(1)==1))
			  )
			{
				for (int j = 0; j < result.unit.GetLength (1); j++)
					for (int i = 0; i < result.unit.GetLength (0); i++)
						result.unit[i,j] =  (TComplex)((TNumber)c1.unit[i,j] - (TNumber)c2.unit[i,j]);
			}
			else if (c1.unit.GetLength (0)*c1.unit.GetLength (1) == 1 && c2.unit.GetLength (0)*c2.unit.GetLength (1) != 1)
			{
				// The scalar stays on the left, so 5 minus [1,2] gives [4,3], not [-4,-3].
				for (int j = 0; j < result.unit.GetLength (1); j++)
					for (int i = 0; i < result.unit.GetLength (0); i++)
						result.unit[i,j] =  (TComplex)((TNumber)c1.unit[0,0] - (TNumber)c2.unit[i,j]);
			}
			else if (c2.unit.GetLength (0)*c2.unit.GetLength (1) == 1 && c1.unit.GetLength (0)*c1.unit.GetLength (1) != 1)
			{
				// The scalar is taken from every element: [5,6] minus 1 gives [4,5].
				for (int j = 0; j < result.unit.GetLength (1); j++)
					for (int i = 0; i < result.unit.GetLength (0); i++)
						result.unit[i,j] =  (TComplex)((TNumber)c1.unit[i,j] - (TNumber)c2.unit[0,0]);
			}
			else
			{
				throw (new Exception (Error.NumberOfRowsOrColumnsDoNotMatch));
			}

			return new TNumber (result);
		}

		/// <summary>Performs operation of the multiplication.</summary>
		public static TNumber operator * (TMatrix c1, TMatrix c2)
		{
			// This max-shaped result is used only by the scalar branches below; the matrix-product
			// branch replaces it.
			TMatrix result = new TMatrix (new TComplex[Math.Max (c1.unit.GetLength (0), c2.unit.GetLength (0)), Math.Max (c1.unit.GetLength (1), c2.unit.GetLength (1))]);

			// Standard product when the inner dimensions agree and c1 is not a 1×1 scalar. For
			// example, 2×3 times 3×4 gives a 2×4 result.
			if (c1.unit.GetLength (1) == c2.unit.GetLength (0) && !(c1.unit.GetLength (0) == 1 && c1.unit.GetLength (1) == 1))
			{
				result = new TMatrix (new TComplex[c1.unit.GetLength (0), c2.unit.GetLength (1)]);
				for (int j = 0; j < result.unit.GetLength (1); j++)
					for (int i = 0; i < result.unit.GetLength (0); i++)
					{
						// The accumulator starts at zero and gains c1[i,n]*c2[n,j] for each n
						// across the shared dimension.
						result.unit[i,j] = new TComplex (0, 0);
						for (int n = 0; n < c1.unit.GetLength (1); n++)
							result.unit[i,j] =  (TComplex)((TNumber)result.unit[i,j] + (TNumber)c1.unit[i,n]*(TNumber)c2.unit[n,j]);
					}
			}
			else if (c1.unit.Length == 1 && c2.unit.Length != 1)
			{
				// c1 is 1×1, so every element of c2 is scaled by it.
				for (int j = 0; j < result.unit.GetLength (1); j++)
					for (int i = 0; i < result.unit.GetLength (0); i++)
						result.unit[i,j] =  (TComplex)((TNumber)c1.unit[0,0]*(TNumber)c2.unit[i,j]);
			}
			else if (c2.unit.Length == 1 && c1.unit.Length != 1)
			{
				// c2 is 1×1, so every element of c1 is scaled by it.
				for (int j = 0; j < result.unit.GetLength (1); j++)
					for (int i = 0; i < result.unit.GetLength (0); i++)
						result.unit[i,j] =  (TComplex)((TNumber)c1.unit[i,j]*(TNumber)c2.unit[0,0]);
			}
			else
			{
				// As a fallback, two column vectors of the same length give their dot product as a
				// scalar: [1;2;3] and [4;5;6] give 1·4+2·5+3·6 = 32.
				if( (c2.unit.GetLength (1)==1) && (c1.unit.GetLength (1)==1) && (c2.unit.GetLength (0)==c1.unit.GetLength (0)))
				{
					TComplex sum = new TComplex (0, 0);
					for (int i=0; i<result.unit.GetLength (0); i++)
						sum = (TComplex)((TNumber)sum + (TNumber)c1.unit[i,0]*(TNumber)c2.unit[i,0]);
					return new TNumber(sum);
				}
				else
					throw (new Exception (Error.MatricesDoNotMatch));
			}

			return new TNumber (result);
		}

		/// <summary>Performs operation of the division.</summary>
		public static TNumber operator / (TMatrix c1, TMatrix c2)
		{
			TMatrix result = new TMatrix (new TComplex[Math.Max (c1.unit.GetLength (0), c2.unit.GetLength (0)), Math.Max (c1.unit.GetLength (1), c2.unit.GetLength (1))]);
			// This covers matching non-scalar shapes, and a scalar divided by a matrix, which
			// becomes the scalar times the inverse (2 / A gives 2·A⁻¹ through the scalar branch of
			// *).
			if(	(c1.unit.GetLength(0)==c2.unit.GetLength(0)) && (c1.unit.GetLength(1)==c2.unit.GetLength(1)) &&
					!((c1.unit.GetLength(0)==1) && (c1.unit.GetLength(1)==1)) ||
				(c1.unit.GetLength (0)*c1.unit.GetLength (1) == 1 && c2.unit.GetLength (0)*c2.unit.GetLength (1) != 1)
			  )
			{
				// GetInverse throws MatrixNoninvertible when the divisor's LU factorization cannot
				// be inverted.
				result = (TMatrix)((TNumber)c1 * (TNumber)c2.GetInverse ());
			}
			else if (c2.unit.Length == 1 && c1.unit.Length != 1)
			{
				// A matrix divided by a 1×1 divisor: each element is divided by the divisor's
				// single value.
				for (int j = 0; j < result.unit.GetLength (1); j++)
					for (int i = 0; i < result.unit.GetLength (0); i++)
						result.unit[i,j] =  (TComplex)((TNumber)c1.unit[i,j]/(TNumber)c2.unit[0,0]);
			}
			else if (c2.unit.GetLength (0) != c2.unit.GetLength (1))
			{
				// Non-square divisors are reported as such before the general mismatch error.
				throw (new Exception (Error.DivisorMatrixMustBeSquare));
			}
			else
			{
				throw (new Exception (Error.MatricesDoNotMatch));
			}

			return new TNumber (result);
		}

		/// <summary>Determines whether two matrices are equal.</summary>
		public static bool operator == (TMatrix c1, TMatrix c2)
		{
			// Matrices of different shapes are never equal; otherwise the elements are compared
			// one pair at a time with TComplex's != operator.
			if (!(c1.unit.GetLength (0) == c2.unit.GetLength (0)) || !(c1.unit.GetLength (1) == c2.unit.GetLength (1)))
				return false;
			for (int j=0; j<c1.unit.GetLength (1); j++)
				for (int i=0; i<c1.unit.GetLength (0); i++)
					if (c1.unit[i,j] != c2.unit[i,j])
						return false;
			return true;
		}

		/// <summary>Determines whether two matrices are not equal </summary>
		public static bool operator != (TMatrix c1, TMatrix c2)
		{
			return !(c1 == c2);
		}

		/// <summary>
		/// Equals and GetHashCode defer to the base implementation, not to the element-wise ==
		/// above.
		/// </summary>
		public override bool Equals (object obj)
		{
			return base.Equals (obj);
		}

		public override int GetHashCode ()
		{
			return base.GetHashCode ();
		}

		/// <summary>Returns the matrix raised to an power</summary>
		public TNumber Power (TNumber value)
		{
			// Only TDouble exponents are accepted; any other wrapped type throws CanNotCalculate.
			if (value.obj is TDouble)
			{
				TDouble power = (TDouble)value.obj;
				// result starts sharing this.unit; the branches below replace its array when the
				// exponent is negative or zero.
				TMatrix result = new TMatrix (unit);
				if (power.D < 0)
				{
					// For a negative exponent the base becomes the inverse, and the loop below
					// multiplies by |power|: for -2, res = A⁻¹ and one pass gives A⁻¹·A⁻¹.
					result.unit = new TMatrix (this.unit).GetInverse ().unit;
				}
				else if (power.D == 0)
				{
					// For exponent 0, an identity of the same shape is built, with 1 where i == j;
					// the loop below then does not run because 1 < 0 fails.
					result.unit = new TComplex[this.unit.GetLength (0), this.unit.GetLength (1)];
					for (int j=0; j < this.unit.GetLength (1); j++)
						for (int i=0; i < this.unit.GetLength (0); i++)
							if (j == i)
								result.unit[i,j] = (TComplex)1;
							else
								result.unit[i,j] = (TComplex)0;
				}
				TMatrix res = new TMatrix (result.unit);
				// Starting from one copy, the loop makes |power| − 1 multiplications, so exponent
				// 3 gives A·A·A.
				for (int i = 1; i < Math.Abs (power.D); i++)
					res = (TMatrix)(res*result);
				return (TNumber)res;
			}
			else
				throw (new Exception (Error.CanNotCalculate));
		}

		#endregion
		#region Methods

		/// <summary>Performs decomposition of a matrix into elementary divisors</summary>
		/// <param name="type">Type of decomposition: det (Determinant), alg (Algebraic complement), minor, vminor (Vector of minors), obr (Inverse matrix) and rank.</param>
		/// <param name="row">Specific value, used by alg, minor and vminor.</param>
		/// <param name="col">Specific value, used by alg, minor and vminor.</param>
		private TMatrix MatDec (string type, int row, int col)
		{
			// The shared fields are reset first so that results from an earlier call do not carry
			// into this one.
			detrev = 1;
			det= 1;
			rank = 1;

			// Every mode except "rank" needs a square matrix.
			if ((type=="det") || (type=="alg") || (type=="vminor") || (type=="minor") || (type=="obr"))
				if (this.unit.GetLength (0) != this.unit.GetLength (1))
					throw (new Exception (Error.MatrixMustBeSquare));
			int m = this.unit.GetLength (0), n = this.unit.GetLength (1);
			// For the inverse, the working array is widened to m×2m so that an identity block can
			// sit beside the matrix.
			if (type == "obr")
				n = 2*this.unit.GetLength (1);
			if (type == "vminor" || type == "minor" || type == "alg")
			{
				// Minor-type modes work on the (m−1)×(n−1) matrix left after removing one row and
				// one column.
				--n; --m;
			}
			// res is the array being reduced, and rev is a mirror that the elimination steps read
			// from and then resynchronise.
			TComplex[,] res = new TComplex[m, n];
			TComplex[,] rev = new TComplex[m, n];
			TComplex[,] result = new TComplex[1, 1];

			if (type == "vminor" || type == "minor" || type == "alg")
			{
				if (type == "alg")
					det = (TComplex)Math.Pow (-1, row+col);
				// Copies every element except the given 1-based row and column. k indexes rows of
				// the reduced matrix and h indexes its columns. For a 3×3 matrix with row=2 and
				// col=2, it keeps source rows 0 and 2 and columns 0 and 2.
				int k = 0, h = 0;
				for (int j = 0; j < n+1; j++)
				{
					k = 0;
					if (j != col-1)
					{
						for (int i = 0; i < m+1; i++)
						{
							if (i != row-1)
							{
								rev[k,h] = res[k,h] = this.unit[i,j];
								k++;
							}
						}
						h++;
					}
				}
				// "vminor" only wants the reduced matrix itself, so it returns before any
				// elimination.
				if (type == "vminor")
					return new TMatrix (res);
				// Minor and algebraic complement continue as the determinant of the reduced
				// matrix.
				type = "det";
			}
			else if (type == "rank")
			{
				for (int j = 0; j < n; j++)
					for (int i = 0; i < m; i++)
						rev[i,j] = res[i,j] = this.unit[i,j];
			}
			else
			{
				// The left m columns copy the matrix, and position j == m+i receives the identity.
				// For m=2, row 0 becomes [a00, a01, 1, 0].
				for (int j = 0; j < n; j++)
					for (int i = 0; i < m; i++)
						if (j < m)
							rev[i,j] = res[i,j] = this.unit[i,j];
						else if (j == m+i)
							rev[i,j] = res[i,j] = 1;
						else
							rev[i,j] = res[i,j] = 0;
			}
			// Forward elimination: for each pivot column l, every nonzero entry below the diagonal
			// is cleared.
			for (int l = 0; l < m; l++)
			{
				// For the rank, a column that is zero from row l down is swapped with a later
				// column, since column swaps do not change the rank.
				for (int j = l+1; type == "rank" && j < n && ZeroFrom (res, l, l, m); j++)
					for (int i = 0; i < m; i++)
					{
						TComplex t = res[i,l];
						rev[i,l] = res[i,l] = res[i,j];
						rev[i,j] = res[i,j] = t;
					}
				for (int k = l+1; k < m; k++)
				{
					// Zero tests here and below compare the string form of an element with "0".
					if (rev[k,l].ToString () != "0")
					{
						// When the pivot is zero, the search scans from the bottom row upward for
						// a row with a nonzero entry in column l, swaps it into row l, and leaves
						// the search.
						if (res[l,l].ToString () == "0")
						{
							for (int i = 0; i < m-l; i++)
							{
								if (res[m-1-i,l].ToString () != "0")
								{
									// The swap reads both rows from rev, so neither row is
									// overwritten before it has been copied.
									for (int j = 0; j < n; j++)
									{
										res[l,j] = rev[m-1-i,j];
										res[m-1-i,j] = rev[l,j];
									}
									// k is stepped back so that the same row below is examined
									// again against the new pivot.
									k--;
									// rev is resynchronised with res after the swap so that later
									// steps read the swapped rows.
									for (int j3 = 0; j3 < n; j3++)
										for (int i3 = 0; i3 < m; i3++)
											rev[i3,j3] = res[i3,j3];
									// Each row swap flips the sign of the determinant, so detrev
									// records the −1 that det is later divided by.
									detrev = (TComplex)((TNumber)detrev*(-1));
									i = m;
								}
							}
						}
						else
							res = Gauss (res, rev, k, l, n, m, l).unit;
					}
				}
			}

			// det is the product of the diagonal divided by detrev. For [[2,1],[4,3]], the
			// elimination makes row 1 equal to 2·[4,3] − 4·[2,1] = [0,2] with detrev = 2, so det =
			// 2·2/2 = 2, which equals 2·3 − 1·4.
			for (int i = 0; i < m; i++)
				det = (TComplex)((TNumber)det*(TNumber)res[i,i]);
			det = (TComplex)((TNumber)det/(TNumber)detrev);
			if (type == "obr" || type == "rank")
			{
				// A zero determinant means there is no inverse, so the inverse mode stops here.
				if (det.ToString () == "0" && type == "obr")
					throw (new Exception (Error.MatrixNoninvertible));

				// Backward elimination clears the entries above each diagonal, from the last
				// column up. Column start 0 applies each row operation to the whole row, including
				// the identity half.
				for (int l = m-1; l >= 0; l--)
				{
					for (int k = l-1; k >= 0; k--)
					{
						if (rev[k,l].ToString () != "0" && res[l,l].ToString () != "0")
							Gauss (res, rev, k, l, n, m, 0);
					}
				}

				// Each row is divided by its diagonal value. The divisor is read from rev because
				// res[k,k] is overwritten at the first step j = k. Rows whose diagonal is already
				// 1 or is zero are skipped.
				for (int k = m-1; k >= 0; k--)
				{
					if ((res[k,k].ToString () != "1") && (rev[k,k].ToString () != "1") && (rev[k,k].ToString () != "0"))
					{
						for (int j = k; j < n; j++)
						{
							res[k,j] = (TComplex)((TNumber)res[k,j] / (TNumber)rev[k,k]);
						}
					}
				}

				if (type == "obr")
				{
					// After normalisation the left half is the identity and the right half holds
					// the inverse, so only columns n/2 onwards are kept.
					result = new TComplex[m, n/2];
					for (int j = 0; j < n; j++)
						for (int i = 0; i < m; i++)
							if (j >= n/2)
								result[i, j-n/2] = res[i, j];
				}
				else if (type == "rank")
				{
					// The rank is the number of rows of the reduced matrix that have at least one
					// element other than "0".
					rank = 0;
					for (int i = 0; i < m; i++)
						for (int j = 0; j < n; j++)
							if (res[i, j].ToString () != "0")
							{
								rank++;
								break;
							}
					// The count is returned as a 1×1 matrix through the double conversion; Rank
					// reads it back from element [0,0].
					return (TMatrix)((double)rank);
				}
			}
			else
				result = res;
			// For det, minor and alg, the returned array is the reduced upper-triangular matrix;
			// callers use det instead.
			return new TMatrix (result);
		}

		/// <summary>Tells whether column col is zero from row "row" down to row m-1.</summary>
		private static bool ZeroFrom (TComplex[,] a, int col, int row, int m)
		{
			// Called in the loop condition of the rank column swaps, so column l keeps being
			// exchanged with later columns until it has a nonzero entry at or below row l.
			for (int i = row; i < m; i++)
				if (a[i,col].ToString () != "0")
					return false;
			return true;
		}

		/// <summary>Eliminates an element of the matrix. It is used to calculate the determinant, rank and inverse of a matrix. Performs transformation: (y-th row of the matrix) = (y-th row) * (rev2[z, z]) - (z-th row) * (rev3[y, z])</summary>
		private TMatrix Gauss (TComplex[,] rev2, TComplex[,] rev3, int y, int z, int ss, int pp, int k)
		{
			// Row y of rev2 is rewritten from column k onward, reading its old values from rev3,
			// so rev2 can be updated in place.
			for (int i = k; i < ss; i++)
				rev2[y,i] = (TComplex)((TNumber)rev2[z,z]*(TNumber)rev3[y,i] - (TNumber)rev3[y,z]*(TNumber)rev2[z,i]);
			// Row y was multiplied by the pivot rev2[z,z], which scales the determinant by the
			// same amount, so detrev records that factor.
			detrev = (TComplex)((TNumber)detrev*rev2[z,z]);
			// rev3 is resynchronised from rev2 so that the next elimination step reads the updated
			// rows.
			for (int j = 0; j < ss; j++)
				for (int i = 0; i < pp; i++)
					rev3[i,j] = rev2[i,j];
			return new TMatrix (rev2);
		}

		/// <summary>
		/// Inverts a matrix whose LU factors and pivots came from rmatrixlu: U is inverted in
		/// place, then the unit lower factor stored below the diagonal is solved out column by
		/// column, and finally the pivot interchanges are undone as column swaps.
		/// </summary>
		public bool rmatrixluinverse (ref TComplex[,] a, ref int[] pivots, int n)
		{
			bool result = new bool ();
			TComplex[] work = new TComplex[0];
			int i = 0;
			int j = 0;
			int jp = 0;
			TComplex v = 0;

			result = true;
			// An empty matrix is treated as trivially invertible.
			if( n==0 )
			{
				return result;
			}
			
			//
			// inverse right part
			//
			work = new TComplex[n-1+1];
			// Inverts the upper triangle, including its diagonal; false means a zero diagonal
			// element, which the caller reports as noninvertible.
			if( !rmatrixtrinverse(ref a, n, true, false) )
			{
				result = false;
				return result;
			}
			j = n-1;
			// Columns are processed from right to left so that columns j+1..n−1 are already final
			// when column j subtracts their combination.
			while( j>=0 )
			{
				
				//
				// Copy upper part of column to WORK, set upper part to zero.
				//
				i = j+1;
				// The multipliers of the lower factor in column j are moved to work and zeroed in
				// a, leaving only the inverse of U in that column.
				while( i<n )
				{
					work[i] = a[i,j];
					a[i,j] = 0;
					i = i+1;
				}
				
				//
				// Handle rest of array
				//
				if( j<n-1 )
				{
					// Each row i loses the sum of a[i,jp]·work[jp] over the finished columns to
					// the right.
					i = 0;
					while( i<n )
					{
						v = 0;
						for(jp=j+1; jp<n; jp++)
						{
							v = (TComplex)((TNumber)v + (TNumber)a[i,jp] * (TNumber)work[jp]);
						}
						a[i,j] = (TComplex)((TNumber)a[i,j] - (TNumber)v);
						i = i+1;
					}
				}
				j = j-1;
			}
			
			//
			// inverse left part
			//
			j = n-2;
			while( j>=0 )
			{
				i = pivots[j];
				if( i!=j )
				{
					jp = 0;
					while( jp<n )
					{
						work[jp] = a[jp,j];
						jp = jp+1;
					}
					jp = 0;
					while( jp<n )
					{
						a[jp,j] = a[jp,i];
						jp = jp+1;
					}
					jp = 0;
					while( jp<n )
					{
						a[jp,i] = work[jp];
						jp = jp+1;
					}
				}
				j = j-1;
			}
			return result;
		}

		/// <summary>
		/// Inverts a triangular matrix in place and returns false on a zero diagonal when the
		/// diagonal is not taken as unit.
		/// </summary>
		public bool rmatrixtrinverse(ref TComplex[,] a, int n, bool isupper, bool isunittriangular)
		{
			bool result = new bool ();
			bool nounit = new bool ();
			int i = 0;
			int j = 0;
			TComplex v = 0;
			TComplex ajj = 0;
			TComplex[] t = new TComplex[0];
			int i_ = 0;

			result = true;
			// t holds the original part of the current column while that column is overwritten.
			t = new TComplex[n-1+1];
			nounit = !isunittriangular;
			// For an upper triangle, columns go left to right; each column's entries above the
			// diagonal depend only on the already inverted leading block.
			if( isupper )
			{
				
				//
				// Compute inverse of upper triangular matrix.
				//
				j = 0;
				while( j<=n-1 )
				{
					if( nounit )
					{
						// A zero diagonal makes the triangle singular; an upper-triangle call
						// exits here with diagonals before column j already replaced by
						// reciprocals.
						if( a[j,j]==0 )
						{
							result = false;
							return result;
						}
						// The diagonal becomes its reciprocal, and ajj holds its negative; each
						// finished column entry is scaled by ajj.
						a[j,j] = (TComplex)((TComplex)1d/a[j,j]);
						ajj = (TComplex)((TNumber)0-(TNumber)a[j,j]);
					}
					else
					{
						// With a unit diagonal, the diagonal is taken as 1 and is not read, so the
						// scale factor is −1.
						ajj = -1;
					}
					
					//
					// Compute elements 1:j-1 of j-th column.
					//
					if( j>0 )
					{
						// The column is copied first because the loop below writes a[i,j] while
						// later rows still need the original values.
						for(i_=0; i_<=j-1;i_++)
						{
							t[i_] = a[i_,j];
						}
						i = 0;
						while( i<=j-1 )
						{
							// For row i, v sums a[i,j3]·t[j3] over the already inverted entries
							// between i and j; row j−1 has no such terms.
							if( i<j-1 )
							{
								v = (TComplex)0d;
								for(int j3=i+1; j3<=j-1; j3++)
								{
									v = (TComplex)((TNumber)v + (TNumber)a[i,j3] * (TNumber)t[j3]);
								}
							}
							else
							{
								v = (TComplex)0d;
							}
							if( nounit )
							{
								a[i,j] = (TComplex)((TNumber)v + (TNumber)a[i,i] * (TNumber)t[i]);
							}
							else
							{
								a[i,j] = (TComplex)((TNumber)v + (TNumber)t[i]);
							}
							i = i+1;
						}
						// The column is scaled by −1/a[j,j] to finish the off-diagonal entries of
						// the inverse.
						for(i_=0; i_<=j-1;i_++)
						{
							a[i_,j] = (TComplex)((TNumber)ajj * (TNumber)a[i_,j]);
						}
					}
					j = j+1;
				}
			}
			else
			{
				
				//
				// Compute inverse of lower triangular matrix.
				//
				j = n-1;
				// For a lower triangle the same scheme runs from the last column back to the
				// first, filling the entries below the diagonal.
				while( j>=0 )
				{
					if( nounit )
					{
						if( a[j,j]==0 )
						{
							result = false;
							return result;
						}
						a[j,j] = (TComplex)((TComplex)1d/a[j,j]);
						ajj = (TComplex)((TNumber)0-(TNumber)a[j,j]);
					}
					else
					{
						ajj = -1;
					}
					// The last column has no entries below its diagonal, so only its diagonal is
					// inverted.
					if( j<n-1 )
					{
						
						//
						// Compute elements j+1:n of j-th column.
						//
						i_ = j+1;
						for(i_=j+1; i_<=n-1;i_++)
						{
							t[i_] = a[i_,j];
						}
						i = j+1;
						while( i<=n-1 )
						{
							if( i>j+1 )
							{
								v = (TComplex)0d;
								for(int j3=j+1; j3<=i-1; j3++)
								{
									v = (TComplex)((TNumber)v + (TNumber)a[i,j3] * (TNumber)t[j3]);
								}
							}
							else
							{
								v = (TComplex)0d;
							}
							if( nounit )
							{
								a[i,j] = (TComplex)((TNumber)v + (TNumber)a[i,i] * (TNumber)t[i]);
							}
							else
							{
								a[i,j] = (TComplex)((TNumber)v + (TNumber)t[i]);
							}
							i = i+1;
						}
						for(i_=j+1; i_<=n-1; i_++)
						{
							a[i_,j] = (TComplex)((TNumber)ajj * (TNumber)a[i_,j]);
						}
					}
					j = j-1;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns a new matrix; the factorization works on a copy, so this matrix is left
		/// unchanged.
		/// </summary>
		public TMatrix GetInverse ()
		{
			// Each element is copied through the TComplex constructor before the in-place LU work.
			TComplex[,] res = new TComplex[this.unit.GetLength (0), this.unit.GetLength (1)];
			for (int i = 0; i < this.unit.GetLength (0); i++)
				for (int j = 0; j < this.unit.GetLength (1); j++)
					res[i,j] = new TComplex (this.unit[i,j]);
			// The row count is used for both dimensions of the factorization.
			int n = this.unit.GetLength (0);
			int[] piv = new int[0];
			// rmatrixlu allocates pivots, so the empty array given here is replaced.
			rmatrixlu (ref res, n, n, ref piv);
			if (!rmatrixluinverse (ref res, ref piv, n))
				throw (new Exception (Error.MatrixNoninvertible));
			return new TMatrix (res);
		}

		/// <summary>
		/// Factorizes a into unit lower L, stored below the diagonal, and U, stored on and above
		/// it, with row pivoting; pivots[j] is the row swapped into row j at step j.
		/// </summary>
		public void rmatrixlu (ref TComplex[,] a, int m, int n, ref int[] pivots)
		{
			TComplex[,] blub = new TComplex[0, 0];
			TComplex[] t1 = new TComplex[0];
			int[] tp = new int[0];
			int mn = 0;
			int j = 0;
			int jp = 0;
			int jb = 0;
			int jjmax = 0;
			int pb1 = 0;
			TComplex v = 0;
			int i_ = 0;

			// Larger matrices are factored in column blocks of lunb. For 20×20 with lunb 8, the
			// blocks cover columns 0–7, 8–15 and 16–19.
			if (n > 1 && System.Math.Min (m, n) > lunb && lunb != 1)
			{
				//
				// Blocked algorithm.
				//
				blub = new TComplex[m-1+1, lunb-1+1];
				// t1 is scratch for row swaps and is sized to hold a full row.
				t1 = new TComplex[n-1+1];
				pivots = new int[System.Math.Min (m, n)-1+1];
				mn = System.Math.Min (m, n);
				j = 0;
				jjmax = System.Math.Min (mn, lunb)-1;
				// jjmax is the last column of the current block, and pb1 is the block's width.
				while( j<mn )
				{
					pb1 = jjmax-j+1;
					
					//
					// Factorize diagonal and subdiagonal blocks and
					// test for exact singularity.
					//
					for(i_=j; i_<=m-1;i_++)
					{
						// Rows j..m−1 of the block's columns are copied into blub so that
						// rmatrixlu2 can factor them as a separate panel.
						jb = j;
						for(int i_1=0; i_1<=pb1-1;i_1++)
						{
							blub[i_- j,i_1] = a[i_,i_1 + jb];
						}
					}
					// tp receives the panel's pivots, relative to row j.
					rmatrixlu2 (ref blub, m-j, pb1, ref tp);
					// The factored panel is written back into the same rows and columns of a.
					for(i_=j; i_<=m-1;i_++)
					{
						jb = -(j);
						for(int i_1=j; i_1<=jjmax;i_1++)
						{
							a[i_,i_1] = blub[i_- j,i_1 + jb];
						}
					}
					
					//
					// Compose partial pivot matrix.
					//
					for(i_=0; i_<=pb1-1;i_++)
					{
						// Local pivot tp[i_] becomes the global pivot j+tp[i_].
						jb = tp[i_];
						pivots[j+i_] = j+jb;
						if( tp[i_]!=i_ )
						{
							
							//
							// Interchange rows.
							//
							if( j!=0 )
							{
								// The panel swapped its own columns already, so the same
								// interchange is applied here to the columns left of the block.
								for(int i_1=0; i_1<=j-1;i_1++)
								{
									t1[i_1] = a[j+i_,i_1];
								}
								for(int i_1=0; i_1<=j-1;i_1++)
								{
									a[j+i_,i_1] = a[j+jb,i_1];
								}
								for(int i_1=0; i_1<=j-1;i_1++)
								{
									a[j+jb,i_1] = t1[i_1];
								}
							}
							// The same interchange is applied to the columns right of the block,
							// so every row stays consistent.
							if( jjmax<n-1 )
							{
								for(int i_1=jjmax+1; i_1<=n-1;i_1++)
								{
									t1[i_1] = a[j+i_,i_1];
								}
								for(int i_1=jjmax+1; i_1<=n-1;i_1++)
								{
									a[j+i_,i_1] = a[j+jb,i_1];
								}
								for(int i_1=jjmax+1; i_1<=n-1;i_1++)
								{
									a[j+jb,i_1] = t1[i_1];
								}
							}
						}
					}
					
					//
					// Update trailing submatrix.
					//
					if( jjmax<n-1 )
					{
						// Rows inside the block: their right-hand part is solved against the unit
						// lower factor of the panel, using rows above within the block.
						jb = j+1;
						for(jp=j+1; jp<=jjmax;jp++)
						{
							for(int jb1=j; jb1<=jp-1; jb1++)
							{
								v = a[jp,jb1];
								pb1 = jjmax+1;
								for(i_=jjmax+1; i_<=n-1;i_++)
								{
									a[jp,i_] = (TComplex)((TNumber)a[jp,i_] - (TNumber)v * (TNumber)a[jb1,i_]);
								}
							}
						}
					}
					if( jjmax<n-1 )
					{
						// Rows below the block subtract their L multipliers times the block rows'
						// right-hand part; this is the trailing update for the next block.
						for(jb=jjmax+1; jb<=m-1; jb++)
						{
							for(int jb1=j; jb1<=jjmax; jb1++)
							{
								v = a[jb,jb1];
								pb1 = jjmax+1;
								for(i_=jjmax+1; i_<=n-1;i_++)
								{
									a[jb,i_] = (TComplex)((TNumber)a[jb,i_] - (TNumber)v * (TNumber)a[jb1,i_]);
								}
							}
						}
					}
					
					//
					// Prepare for the next iteration.
					//
					j = jjmax+1;
					// For the 20×20 example, j goes 0, 8, 16 and jjmax goes 7, 15, 19.
					jjmax = System.Math.Min (mn, j+lunb)-1;
				}
			}
			else
			{
				//
				// Unblocked partial pivoting algorithm.
				//
				rmatrixlu2 (ref a, m, n, ref pivots);
				// Small matrices are factored directly by rmatrixlu2.
				return;
			}
		}

		/// <summary>
		/// Unblocked factorization with partial pivoting, used directly by rmatrixlu for small
		/// matrices and for each panel of the blocked path.
		/// </summary>
		private void rmatrixlu2 (ref TComplex[,] a, int m, int n, ref int[] pivots)
		{
			int i = 0;
			int j = 0;
			int jp = 0;
			TComplex[] t1 = new TComplex[0];
			TComplex s = 0;
			int pb = 0;

			// pivots has min(m,n) entries, and t1 holds one full row or column.
			pivots = new int[System.Math.Min (m-1, n-1)+1];
			t1 = new TComplex[System.Math.Max (m-1, n-1)+1];
			
			//
			// Quick return if possible
			//
			if( m==0 | n==0 )
			{
				return;
			}
			// One pass per column up to the smaller dimension.
			j = 0;
			while( j<=System.Math.Min(m-1, n-1) )
			{
				
				//
				// Find pivot, test for exact singularity
				//
				jp = j;
				// Chooses the row at or below j whose entry in column j has the largest Abs(); on
				// ties the earlier row is kept.
				for(i=j+1; i<=m-1;i++)
				{
					if( a[i,j].Abs() > a[jp,j].Abs())
					{
						jp = i;
					}
				}
				// The pivot row is recorded even when the column is all zero, in which case
				// pivots[j] = j.
				pivots[j] = jp;
				// When the largest entry is zero, there is no swap or scaling; the multipliers in
				// this column are all zero, so the update below leaves the trailing rows
				// unchanged.
				if( a[jp,j]!=0 )
				{
					
					//
					// Apply the interchange to rows
					//
					if( jp!=j )
					{
						// Whole rows are swapped, including the L part already written to their
						// left.
						pb = 0;
						while( pb<n )
						{
							t1[pb] = a[j,pb];
							pb = pb+1;
						}
						pb = 0;
						while( pb<n )
						{
							a[j,pb] = a[jp,pb];
							pb = pb+1;
						}
						pb = 0;
						while( pb<n )
						{
							a[jp,pb] = t1[pb];
							pb = pb+1;
						}
					}
					
					//
					// Compute elements J+1:M of J-th column.
					//
					if( j<m )
					{
						// The entries below the pivot are scaled by 1/pivot and become the L
						// multipliers for column j.
						jp = j+1;
						s = (TComplex)((TComplex)1d / a[j,j]);
						pb = jp;
						while( pb<=m-1 )
						{
							a[pb,j] = (TComplex)((TNumber)s * (TNumber)a[pb,j]);
							pb = pb+1;
						}
					}
				}
				// The final column has no trailing submatrix to update.
				if( j<System.Math.Min(m, n)-1 )
				{
					
					//
					// Update trailing submatrix.
					//
					jp = j+1;
					// Each lower row i subtracts its multiplier a[i,j] times the pivot row, for
					// the columns right of j.
					i = j + 1;
 					while( i<=m-1 )
					{
						s = a[i,j];
						pb = jp;
						while( pb<=n-1 )
						{
							a[i,pb] = (TComplex)((TNumber)a[i,pb] - (TNumber)s * (TNumber)a[j,pb]);
							pb = pb+1;
						}
						i = i + 1;
					}
				}
				j = j + 1;
			}
		}

		/// <summary>Transposes a matrix.</summary>
		public TMatrix Transpose ()
		{
			// The result is cols×rows, and element [i,j] moves to [j,i].
			TMatrix res = new TMatrix (new TComplex[unit.GetLength(1), unit.GetLength(0)]);
			for (int j=0; j<unit.GetLength(1); j++)
				for (int i=0; i<unit.GetLength(0); i++)
					res.unit[j,i] = this.unit[i,j];
			return res;
		}

		public TMatrix VMultiplication(TMatrix value)
		{
			// Both operands must be 3×1 column vectors. For example, (1,0,0)×(0,1,0) gives
			// (0,0,1), since res[2] = 1·1 − 0·0.
			if(unit.GetLength(0) == 3 && unit.GetLength(1) == 1 && value.unit.GetLength(0) == 3 && value.unit.GetLength(1) == 1)
			{
				TComplex[,] res = new TComplex[3, 1];
				res[0, 0] = (TComplex)(unit[1,0]*value.unit[2,0]-unit[2,0]*value.unit[1,0]);
				res[1, 0] = (TComplex)(unit[2,0]*value.unit[0,0]-unit[0,0]*value.unit[2,0]);
				res[2, 0] = (TComplex)(unit[0,0]*value.unit[1,0]-unit[1,0]*value.unit[0,0]);
				return new TMatrix(res);
			}
			else
			{
				throw(new Exception(Error.CrossProductCanNotBeCalculated));
			}
		}

		public TComplex Trace()
		{
			// Square matrices only. The sum starts from [0,0] and adds the remaining diagonal
			// elements.
			if(unit.GetLength(1) == unit.GetLength(0))
			{
				TComplex res = unit[0,0];
				for (int i = 1; i < unit.GetLength(0); i++)
				       	res = (TComplex)(res+unit[i,i]);	
				return res;	
			}
			else
			{
				throw (new Exception(Error.MatrixMustBeSquare));
			}			
		}

		public TDouble Rank()
		{
			// A tall matrix is transposed first, so MatDec always gets rows ≤ columns; its
			// elimination runs over the rows and swaps columns, and the rank is the same either
			// way.
			if (unit.GetLength (0) > unit.GetLength (1))
			return Transpose().MatDec("rank", 0, 0).unit[0, 0].Re.num;
			else
			return MatDec("rank", 0, 0).unit[0, 0].Re.num;
		}

		public TComplex Determinant()
		{
			// MatDec is called for its side effect on det; its returned matrix is discarded.
			MatDec("det", 0, 0);
			return det;
		}

		/// <returns>Returns the maximum value from the matrix.</returns>
		public TNumber Max()
		{
			// The real and imaginary parts are maximised independently, so the result need not be
			// an element: entries 1+5i and 3+0i give 3+5i.
			TComplex max = new TComplex(unit[0, 0]);
			for (int j=0; j<unit.GetLength(1); j++)
				for (int i=0; i<unit.GetLength(0); i++)
				{
					if (unit[i, j].Re > max.Re)
						max.Re = unit[i, j].Re;
					if (unit[i, j].Im > max.Im)
						max.Im = unit[i, j].Im;
				}
			return (TNumber)max;
		}

		/// <returns>Returns the minimum value from the matrix.</returns>
		public TNumber Min()
		{
			// As in Max, each part is minimised on its own: 1+5i and 3+0i give 1+0i.
			TComplex min = new TComplex(unit[0, 0]);
			for (int j=0; j<unit.GetLength(1); j++)
				for (int i=0; i<unit.GetLength(0); i++)
				{
					if (unit[i, j].Re < min.Re)
						min.Re = unit[i, j].Re;
					if (unit[i, j].Im < min.Im)
						min.Im = unit[i, j].Im;
				}
			return (TNumber)min;
		}

		/// <returns>Returns the matrix of real parts of the complex numbers</returns>
		public TMatrix Re()
		{
			// Each element is replaced by its real part, converted back to TComplex.
			TMatrix result = new TMatrix(new TComplex[this.unit.GetLength(0), this.unit.GetLength(1)]);
			for (int j=0; j<this.unit.GetLength(1); j++)
				for (int i=0; i<this.unit.GetLength(0); i++)
					result.unit[i, j] = (TComplex)this.unit[i, j].Re;
			return result;
		}

		/// <returns>Returns the matrix of imaginary parts of the complex numbers</returns>
		public TMatrix Im()
		{
			TMatrix result = new TMatrix(new TComplex[this.unit.GetLength(0), this.unit.GetLength(1)]);
			for (int j=0; j<this.unit.GetLength(1); j++)
				for (int i=0; i<this.unit.GetLength(0); i++)
					result.unit[i, j] = (TComplex)this.unit[i, j].Im;
			return result;
		}

		/// <summary>Copy one row of the matrix</summary>
		/// <param name="value">The number of row.</param>
		public TMatrix Row (int value)
		{
			// The index is 1-based; 0 or a value above the row count throws.
			if (this.unit.GetLength (0) < value || value < 1)
			{
				throw (new Exception (Error.ExampleIncorrect));
			}
			TMatrix result = new TMatrix (new TComplex[1, this.unit.GetLength (1)]);
			for (int j=0; j < this.unit.GetLength (1); j++)
				result.unit[0, j] = this.unit[value-1, j];
			return result;
		}

		/// <summary>Copy one column of the matrix</summary>
		/// <param name="value">The number of column.</param>
		public TMatrix Col (int value)
		{
			// The index is 1-based; 0 or a value above the column count throws.
			if (this.unit.GetLength (1) < value || value < 1)
			{
				throw (new Exception (Error.ExampleIncorrect));
			}
			TMatrix result = new TMatrix (new TComplex[this.unit.GetLength (0), 1]);
			for (int i=0; i < this.unit.GetLength (0); i++)
				result.unit[i, 0] = this.unit[i, value-1];
			return result;
		}

		/// <summary>Copy one element of the matrix</summary>
		/// <param name="row">The number of row.</param>
		/// <param name="col">The number of column.</param>
		public TComplex El (int row, int col)
		{
			// Both indices are 1-based, so El(1,1) returns unit[0,0].
			if (this.unit.GetLength (1) < col || this.unit.GetLength (0) < row || row < 1 || col < 1)
			{
				throw (new Exception (Error.NoElementByIndex));
			}
			return this.unit[row-1, col-1];
		}

		/// <summary>Gets the matrix without the given row and column</summary>
		/// <param name="row">The number of row except.</param>
		/// <param name="col">The number of column except.</param>
		public TMatrix VMinor (int row, int col)
		{
			if (this.unit.GetLength (1) < col || this.unit.GetLength (0) < row || row < 1 || col < 1)
			{
				throw (new Exception (Error.ExampleIncorrect));
			}
			// A 1×1 matrix has nothing left once a row and a column are removed.
			if (this.unit.GetLength (0) < 2 && this.unit.GetLength (1) < 2)
			{
				throw (new Exception (Error.ArgumentMustBeMatrixOrVector));
			}
			// MatDec also throws MatrixMustBeSquare here when the matrix is not square.
			return MatDec ("vminor", row, col);
		}

		/// <summary>Calculate the minor of the matrix</summary>
		/// <param name="row">The number of row.</param>
		/// <param name="col">The number of column except.</param>
		public TComplex Minor (int row, int col)
		{
			if (this.unit.GetLength (1) < col || this.unit.GetLength (0) < row || row < 1 || col < 1)
			{
				throw (new Exception (Error.ExampleIncorrect));
			}
			if (this.unit.GetLength (0) < 2 && this.unit.GetLength (1) < 2)
			{
				throw (new Exception (Error.ArgumentMustBeMatrixOrVector));
			}
			// MatDec reduces the matrix without the given row and column, then takes its
			// determinant; the result is read from det.
			MatDec ("minor", row, col);
			return det;
		}

		/// <summary>Calculate the algebraic complement of the matrix</summary>
		/// <param name="row">The number of row.</param>
		/// <param name="col">The number of column except.</param>
		public TComplex Alg (int row, int col)
		{
			if (this.unit.GetLength (1) < col || this.unit.GetLength (0) < row || row < 1 || col < 1)
			{
				throw (new Exception (Error.ExampleIncorrect));
			}
			if (this.unit.GetLength (0) < 2 && this.unit.GetLength (1) < 2)
			{
				throw (new Exception (Error.ArgumentMustBeMatrixOrVector));
			}
			// As Minor, but det starts at (−1)^(row+col), so the sign is included.
			MatDec ("alg", row, col);
			return det;
		}

		/// <summary>Builds a diagonal matrix from the vector</summary>
		public TMatrix Diag ()
		{
			// The input must be a column vector; its n values fill the diagonal of an n×n result,
			// and the rest is zero.
			if (this.unit.GetLength (1) != 1)
			{
				throw (new Exception (Error.ArgumentMustBeVector));
			}
			int l = this.unit.GetLength (0);
			TMatrix result = new TMatrix (new TComplex[l, l]);
			for (int j=0; j < l; j++)
				for (int i=0; i < l; i++)
					if (i == j)
						result.unit[i, j] = this.unit[i, 0];
					else
						result.unit[i, j] = (TComplex)0;
			return result;
		}

		/// <summary>Matrix stack method</summary>
		/// <param name="value">The matrices, added to the matrix.</param>
		/// <param name="count">Number of rows of the result.</param>
		internal TNumber Stack (TMatrix[] value, int count)
		{
			int i1;
			// The caller's count must equal this row count plus the rows of every matrix in value,
			// and each must have no more columns than this.
			TMatrix result = new TMatrix (new TComplex[count, this.unit.GetLength (1)]);
			i1 = 0;
			for (; i1 < this.unit.GetLength (0) ; i1++)
			{
				for (int j1 = 0; j1 < this.unit.GetLength (1) ; j1++)
				{
					result.unit[i1, j1] = this.unit[i1, j1];
				}
			}

			// i1 continues from where this matrix's rows ended, so each added matrix is placed
			// below the previous one. For example, a 2×3 matrix plus a 1×3 and a 2×3 fill rows
			// 0–1, 2 and 3–4.
			for (int k = 0; k < value.Length ; k++)
			{
				for (int i2 = 0; i2 < value[k].unit.GetLength (0) ; i2++)
				{
					for (int j1 = 0; j1 < value[k].unit.GetLength (1) ; j1++)
					{
						result.unit[i1, j1] = value[k].unit[i2, j1];
					}
					i1++;
				}
			}
			return (TNumber)result;
		}

		/// <summary>Matrix augmentation method</summary>
		/// <param name="value">The matrices, added to the matrix.</param>
		/// <param name="count">Number of columns of the result.</param>
		internal TNumber Augment (TMatrix[] value, int count)
		{
			int i1, i, j1;
			// count must equal this column count plus the columns of every added matrix, and each
			// must have no more rows than this.
			TMatrix result = new TMatrix (new TComplex[this.unit.GetLength (0), count]);
			for (j1 = 0; j1 < this.unit.GetLength (1) ; j1++)
			{
				i1 = 0;
				for (; i1 < this.unit.GetLength (0) ; i1++)
				{
					result.unit[i1, j1] = this.unit[i1, j1];
				}
			}

			// j1 still holds this matrix's column count from the loop above, so each added column
			// lands right after the previous ones; i1 indexes the source column.
			for (int k = 0; k < value.Length ; k++)
			{
				i1 = 0;
				for (; i1 < value[k].unit.GetLength (1) ; i1++)
				{
					for (i = 0; i < value[k].unit.GetLength (0) ; i++)
					{
						result.unit[i, j1] = value[k].unit[i, i1];
					}
					j1++;
				}
			}
			return (TNumber)result;
		}

		public TMatrix Submatrix (int startRow, int endRow, int startCol, int endCol)
		{
			// Unlike Row, Col and El, these bounds are 0-based and inclusive. (0,1,1,2) on a 3×3
			// matrix gives rows 0–1 and columns 1–2 as a 2×2 result.
			if (this.unit.GetLength (0) <= startRow || startRow < 0 ||
				this.unit.GetLength (1) <= startCol || startCol < 0 || 
				this.unit.GetLength (0) <= endRow || endRow < 0 ||
				this.unit.GetLength (1) <= endCol || endCol < 0 ||
				startRow > endRow || startCol > endCol)
			{
				throw (new Exception (Error.ExampleIncorrect));
			}
			else
			{
				int i1, j1, i, j;
				// The result size is endRow−startRow+1 by endCol−startCol+1.
				TMatrix result = new TMatrix (new TComplex[endRow-startRow+1, endCol-startCol+1]);
				i1 = startRow;
				for (i =0; i < result.unit.GetLength (0); i++)
				{
					j1 = startCol;
					for (j=0; j < result.unit.GetLength (1); j++)
					{
						result.unit[i, j] = this.unit[i1, j1];
						j1++;
					}
					i1++;
				}
				return result;
			}
		}

		/// <summary>Gets the length of the matrix.</summary>
		public double Length ()
		{
			// This is the total element count (rows × columns), returned as a double.
			return unit.Length;
		}

		/// <summary>Converts the matrix to a number.</summary>
		public double ToDouble ()
		{
			// Only a 1×1 matrix converts to a number; any other shape gives NaN.
			if (this.unit.Length == 1)
			{
				return this.unit[0,0].ToDouble ();
			}
			return double.NaN;
		}

		public EquImage[] ToEI()
		{
			// A 1×1 matrix yields its element's images alone, with no matrix wrapper.
			if (this.unit.Length == 1)
			{
				return this.unit[0,0].ToEI();
			}
			else
			{
				// The element images are pushed in row-major order.
				Stack s = new Stack();
				for (int i=0; i<this.unit.GetLength(0); i++)
					for (int j=0; j<this.unit.GetLength(1); j++)
					{
						EquImage[] l = this.unit[i,j].ToEI();
						for (int k=0; k<l.Length; k++)
						{
							s.Push(l[k]);
						}
					}
				EquImage[] result = new EquImage[s.Count+3];
				// Pops come out newest first, so filling from the back restores the original
				// order.
				for (int i=s.Count-1; i >= 0; i--)
				{
					result[i] = (EquImage)s.Pop();
				}
				// The element images are followed by the row count, the column count, and a Mat
				// function entry; for a 2×2 matrix the function entry's last argument is 4+2 = 6.
				result[result.Length-3] = new EquImage(this.unit.GetLength(0).ToString(), EquType.Operand, 0);
				result[result.Length-2] = new EquImage(this.unit.GetLength(1).ToString(), EquType.Operand, 0);
				result[result.Length-1] = new EquImage(Function.Mat , EquType.Function, this.unit.Length+2);
				return result;
			}
		}
		/// <summary>Converts the matrix to a string.</summary>
		public override string ToString ()
		{
			// A 1×1 matrix prints as its single element.
			if (this.unit.GetLength (0)*this.unit.GetLength (1) == 1)
			{
				return this.unit[0,0].ToString();
			}
			else
			{
				// Elements are printed in row-major order, each followed by the LangSelection.fun
				// separator, then the row and column counts: [1,2;3,4] gives Mat(1 s 2 s 3 s 4 s 2
				// s 2), where s is the separator.
				string str = Function.Mat + "(";
				for (int i=0; i < this.unit.GetLength (0); i++)
				{
					for (int j=0; j < this.unit.GetLength (1); j++)
					{
						str += this.unit[i,j].ToString() + LangSelection.fun.ToString ();
					}
				}
				str += unit.GetLength(0) + LangSelection.fun.ToString () + unit.GetLength(1) + ")";
				return str;
			}
		}

		internal string Export ()
		{
			// Writes one line per row, with elements separated by single spaces.
			string Line = "";
			for (int i = 0; i < unit.GetLength(0); i++)
			{
				for (int j = 0; j < unit.GetLength(1); j++)
				{
					Line += unit[i, j].ToString () + " "; 
				}
				// The trailing space of each row is dropped before its newline, and the final
				// newline is trimmed on return.
				Line = Line.TrimEnd (new Char[1] {' '}) + "\n";
			}
			return Line.TrimEnd (new Char[1] {'\n'});
		}

		internal void Import ()
		{
		}
		#endregion
	}
}

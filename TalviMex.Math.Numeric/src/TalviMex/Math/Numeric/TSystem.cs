/*
 * Holds a list of alternative values, each a TNumber, standing for the branches of a multi-valued
 * result, and lifts operations over them. Binary operators, Power and Log combine every element of
 * one side with every element of the other, so result lengths multiply. Unary functions map
 * element by element and keep the order. Each operation builds a new TSystem wrapped in TNumber,
 * leaving the operands' arrays unchanged. For display, ToString and ToEI drop elements whose text
 * repeats an earlier one unless sysset_ISO is Hide, then emit a Function.Sys call carrying the
 * element count.
 */
using System;
using System.Collections;
using torronex;

namespace TalviMex.Math.Numeric
{
    using Math = System.Math;
    using TalviMex.Manager;
    using NuLib;

/// <summary>
/// Описывает множество значений, а не отдельное значение. Используется для обозначения разветвления.
/// </summary>
public class TSystem : BaseEntry{
    /// <summary>
    /// The alternatives; their order matters to ==, to El and to the layout of product results.
    /// </summary>
    public TNumber[] matrix;
    /// <summary>
    /// Stores the array itself, not a copy, so the caller and this system share the same slots.
    /// </summary>
    public TSystem(TNumber[] matrix){
        this.matrix = matrix;
    }
    public TSystem(double value) : this(new TNumber[]{(TNumber)value}){}
    public TSystem(TDouble value) : this(new TNumber[]{(TNumber)value}){}
    public TSystem(TFraction value) : this(new TNumber[]{(TNumber)value}){}
    public TSystem(TInfinity value) : this(new TNumber[]{(TNumber)value}){}
    public TSystem(TComplex value) : this(new TNumber[]{(TNumber)value}){}
    public TSystem(TMatrix value) : this(new TNumber[]{(TNumber)value}){}
    /// <summary>
    /// Shares value's array instead of copying it; Clone uses this, so a clone and its source see
    /// the same element slots.
    /// </summary>
    public TSystem(TSystem value) : this(value.matrix) {}
    public TSystem(TNumber value) : this(new TNumber[]{(TNumber)value}){}
    /// <summary>
    /// Wraps each matrix in its own TNumber; null entries stay null.
    /// </summary>
    public TSystem(TMatrix[] matrix) : this(Array.ConvertAll(matrix, m => m == null ? null : new TNumber(m))){}
    public static implicit operator TSystem(double value){ return new TSystem(value); }
    public static implicit operator TSystem(TDouble value){ return new TSystem(value); }
    public static implicit operator TSystem(TFraction value){ return new TSystem(value); }
    public static implicit operator TSystem(TInfinity value){ return new TSystem(value); }
    public static implicit operator TSystem(TComplex value){ return new TSystem(value); }
    public static implicit operator TSystem(TMatrix value){ return new TSystem(value); }
    /// <summary>
    /// Dispatches on obj's runtime type, and a TSystem inside is returned as the same instance.
    /// Types without a branch, TInfinity among them, throw TypeConversionError.
    /// </summary>
    public static implicit operator TSystem(TNumber value){
        if(value.obj is TDouble){
            return (TSystem)(TDouble)value.obj;
        }else if(value.obj is TFraction){
            return (TSystem)(TFraction)value.obj;
        }else if(value.obj is TComplex){
            return (TSystem)(TComplex)value.obj;
        }else if(value.obj is TMatrix){
            return (TSystem)(TMatrix)value.obj;
        }else if(value.obj is TSystem){
            return (TSystem)value.obj;
        }else{
            throw new EvaluationException(Errors.TypeConversionError);
        }
    }

    /// <summary>
    /// Every pair is added, with c2 in the outer loop, so the result at index j * c1.Length + k is
    /// c1[k] + c2[j]. For {a, b} + {c, d} the result is {a+c, b+c, a+d, b+d}, and an empty side
    /// gives an empty system.
    /// </summary>
    public static TNumber operator +(TSystem c1, TSystem c2){
        TSystem c3 = new TSystem(new TNumber[c1.matrix.Length * c2.matrix.Length]);
        // i is the running write index into c3 and carries across both loops.
        for(int i = 0, j = 0; j < c2.matrix.Length; j++){
            for(int k = 0; k < c1.matrix.Length; k++){
                c3.matrix[i++] = (TNumber)((TNumber)c1.matrix[k] + (TNumber)c2.matrix[j]);
            }
        }
        return new TNumber(c3);
    }

    /// <summary>
    /// Same layout as +, with operand order kept within each pair: {a, b} - {c} gives {a-c, b-c}.
    /// </summary>
    public static TNumber operator -(TSystem c1, TSystem c2){
        TSystem c3 = new TSystem(new TNumber[c1.matrix.Length * c2.matrix.Length]);
        for(int i = 0, j = 0; j < c2.matrix.Length; j++){
            for(int k = 0; k < c1.matrix.Length; k++){
                c3.matrix[i++] = (TNumber)((TNumber)c1.matrix[k] - (TNumber)c2.matrix[j]);
            }
        }
        return new TNumber(c3);
    }

    /// <summary>
    /// Same pairing; duplicates are kept, e.g. {2, -2} * {2, -2} gives {4, -4, -4, 4}, and only
    /// display code hides repeats.
    /// </summary>
    public static TNumber operator *(TSystem c1, TSystem c2){
        TSystem c3 = new TSystem(new TNumber[c1.matrix.Length * c2.matrix.Length]);
        for(int i = 0, j = 0; j < c2.matrix.Length; j++){
            for(int k = 0; k < c1.matrix.Length; k++){
                c3.matrix[i++] = (TNumber)((TNumber)c1.matrix[k] * (TNumber)c2.matrix[j]);
            }
        }
        return new TNumber(c3);
    }

    /// <summary>
    /// Same pairing; an element division that throws ends the whole call with no partial result.
    /// </summary>
    public static TNumber operator /(TSystem c1, TSystem c2){
        TSystem c3 = new TSystem(new TNumber[c1.matrix.Length * c2.matrix.Length]);
        for(int i = 0, j = 0; j < c2.matrix.Length; j++){
            for(int k = 0; k < c1.matrix.Length; k++){
                c3.matrix[i++] = (TNumber)((TNumber)c1.matrix[k] / (TNumber)c2.matrix[j]);
            }
        }
        return new TNumber(c3);
    }

    /// <summary>
    /// Element-wise and order-sensitive: {1, 2} and {2, 1} are unequal, as are systems of different
    /// length. Elements are compared with TNumber's !=.
    /// </summary>
    public static bool operator ==(TSystem c1, TSystem c2){
        if(c1.matrix.Length != c2.matrix.Length){
            return false;
        }
        for(int i = 0; i < c1.matrix.Length; i++){
            if(c1.matrix[i] != c2.matrix[i]){
                return false;
            }
        }
        return true;
    }

    public static bool operator !=(TSystem c1, TSystem c2){
        return !(c1 == c2);
    }

    /// <summary>
    /// Equals and GetHashCode defer to BaseEntry, so the == operator above is not what Equals uses.
    /// </summary>
    public override bool Equals(object obj){ return base.Equals(obj); }
    public override int GetHashCode(){ return base.GetHashCode(); }

    /// <summary>
    /// Возведить в степень каждый вариант системы.
    /// </summary>
    public TNumber Power(TSystem value){
        // Стэк используется при возведении каждого варианта в TSystem в степень.
        Stack stack = new Stack();
        // Exponents are in the outer loop and bases in the inner one, matching the operators'
        // layout. A result that is itself a TSystem is flattened into its elements, so the output
        // can be longer than matrix.Length * value.matrix.Length.
        for(int i = 0; i < value.matrix.Length; i++){
            for(int j = 0; j < matrix.Length; j++){
                TNumber n1 = (TNumber)matrix[j];
                TNumber n2 = (TNumber)value.matrix[i];
                TNumber number = n1.Power(n2);
                if(number.obj is TSystem){
                    TSystem system = (TSystem)number;
                    for(int k = 0; k < system.matrix.Length; k++){
                        stack.Push((TNumber)system.matrix[k]);
                    }
                }else{
                    stack.Push(number);
                }
            }
        }
        // Popping fills the array from the last index down, which restores push order: x1, x2, x3
        // pushed are popped as x3 into slot 2, then x2, then x1 into slot 0.
        TSystem ts = new TSystem(new TNumber[stack.Count]);
        // stack.Count is read only once, at loop start, so the stack shrinking during Pop does not
        // cut the loop short.
        for(int i = stack.Count - 1; i > -1; i--){
            ts.matrix[i] = (TNumber)(TNumber)stack.Pop();
        }
        return new TNumber(ts);
    }

    /// <summary>
    /// One-based lookup treating the system as a single column: row must be between 1 and
    /// matrix.Length and col exactly 1. For example, El(2, 1) returns matrix[1]; anything else
    /// throws NoElementByIndex.
    /// </summary>
    public TNumber El(int row, int col){
        if(matrix.Length < row || col != 1 || row < 1){ throw new EvaluationException(Errors.NoElementByIndex); }
        return (TNumber)matrix[row - 1];
    }

    /// <summary>
    /// The unary functions from here on share one pattern. Each element is wrapped in a new
    /// TNumber, the function applied, and the result stored at the same index. An exception from
    /// any element ends the whole call.
    /// </summary>
    public TNumber Sign(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).Sign();
        }
        return new TNumber(ts);
    }
        
    public TNumber Factorial(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).Factorial();
        }
        return new TNumber(ts);
    }

    /// <summary>
    /// Transposes each element on its own; the column of alternatives is not transposed.
    /// </summary>
    public TNumber Transpose(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).Transpose();
        }
        return new TNumber(ts);
    }
        
    public TNumber Trace(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).Trace();
        }
        return new TNumber(ts);
    }

    public TNumber Rank(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).Rank();
        }
        return new TNumber(ts);
    }

    public TNumber Determinant(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).Determinant();
        }
        return new TNumber(ts);
    }

    public TNumber Arg(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).Arg();
        }
        return new TNumber(ts);
    }

    public TNumber Abs(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).Abs();
        }
        return new TNumber(ts);
    }

    public TNumber Re(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).Re();
        }
        return new TNumber(ts);
    }

    public TNumber Im(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).Im();
        }
        return new TNumber(ts);
    }

    /// <summary>
    /// Taken per element, not across the system: each element's own Max is stored, so the result
    /// has as many entries as matrix.
    /// </summary>
    public TNumber Max(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).Max();
        }
        return new TNumber(ts);
    }

    public TNumber Min(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).Min();
        }
        return new TNumber(ts);
    }

    public TNumber Sin(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).Sin();
        }
        return new TNumber(ts);
    }

    public TNumber Cos(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).Cos();
        }
        return new TNumber(ts);
    }

    public TNumber Tan(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).Tan();
        }
        return new TNumber(ts);
    }

    public TNumber Cot(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).Cot();
        }
        return new TNumber(ts);
    }

    public TNumber ASin(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).ASin();
        }
        return new TNumber(ts);
    }

    public TNumber ACos(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).ACos();
        }
        return new TNumber(ts);
    }

    public TNumber ATan(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).ATan();
        }
        return new TNumber(ts);
    }

    public TNumber ACot(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).ACot();
        }
        return new TNumber(ts);
    }

    public TNumber ASinH(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).ASinH();
        }
        return new TNumber(ts);
    }

    public TNumber ACosH(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).ACosH();
        }
        return new TNumber(ts);
    }

    public TNumber ATanH(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).ATanH();
        }
        return new TNumber(ts);
    }

    public TNumber ACotH(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).ACotH();
        }
        return new TNumber(ts);
    }

    public TNumber SinH(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).SinH();
        }
        return new TNumber(ts);
    }

    public TNumber CosH(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).CosH();
        }
        return new TNumber(ts);
    }

    public TNumber TanH(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).TanH();
        }
        return new TNumber(ts);
    }

    public TNumber CotH(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).CotH();
        }
        return new TNumber(ts);
    }

    public TNumber Ln(){
        TSystem ts = new TSystem(new TNumber[matrix.Length]);
        for(int i = 0; i < matrix.Length; i++){
            ts.matrix[i] = (TNumber)new TNumber(matrix[i]).Ln();
        }
        return new TNumber(ts);
    }

    /// <summary>
    /// Base goes through the implicit TSystem conversion, so a plain value becomes a one-element
    /// system. Each element is then taken against each base, bases in the outer loop: {x, y} with
    /// base {b} gives {log_b x, log_b y}.
    /// </summary>
    public TNumber Log(TNumber Base){
        TSystem tBase = (TSystem)Base;
        TSystem ts = new TSystem(new TNumber[matrix.Length * tBase.matrix.Length]);
        for(int i = 0, j = 0; j < tBase.matrix.Length; j++){
            for(int k = 0; k < matrix.Length; k++){
                ts.matrix[i++] = (TNumber)new TNumber(matrix[k]).Log((TNumber)tBase.matrix[j]);
            }
        }
        return new TNumber(ts);
    }

    /// <summary>
    /// Text-based duplicate test: true if any element before index inc prints the same ToString()
    /// as matrix[inc]. For {4, 4, 5}, Repeat(1) is true and Repeat(2) is false. Values that are
    /// equal but print differently are both kept.
    /// </summary>
    private bool Repeat(int inc){
        for(int i = 0; i < inc; i++){
            if(matrix[i].ToString() == matrix[inc].ToString()){
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// A single branch converts normally; with several there is no one real value, so NaN is
    /// returned instead of an exception.
    /// </summary>
    public override double ToDouble(){
        if(matrix.Length == 1) return matrix[0].ToDouble();
        else return Double.NaN;
    }
    public EquImage[] ToEI(){
        if(matrix.Length == 1) return matrix[0].ToEI();
        else{
            // objNum counts only the elements actually emitted, so it can be smaller than
            // matrix.Length once repeats are skipped.
            int objNum = 0;
            Stack stack = new Stack();
            for(int i = 0; i < matrix.Length; i++){
                // Repeats are kept when sysset_ISO equals SysSettings.Hide; otherwise an element
                // is emitted only if no earlier element has the same text.
                if(LangSelection.sysset_ISO == torronex.SysSettings.Hide || !Repeat(i)){
                    EquImage[] m = matrix[i].ToEI();
                    for(int j = 0; j < m.Length; j++){
                        stack.Push(m[j]);
                    }
                    objNum++;
                }
            }
            // Three slots are reserved after the element tokens, for the count, the constant 1 and
            // the Sys function token.
            EquImage[] ei = new EquImage[stack.Count + 3];
            // Filling from Count - 1 down while popping keeps the tokens in the order they were
            // pushed.
            for(int i = stack.Count - 1; i > -1; i--){
                ei[i] = (EquImage)stack.Pop();
            }
            // The tail holds objNum and 1 as operands, then Function.Sys with objNum + 2
            // arguments, covering the emitted elements plus these two. For {1, 2} the tail is 2,
            // 1, then Sys with 4 arguments.
            ei[ei.Length - 3] = new EquImage(objNum.ToString(), EquType.Operand, 0);
            ei[ei.Length - 2] = new EquImage("1", EquType.Operand, 0);
            ei[ei.Length - 1] = new EquImage(Function.Sys, EquType.Function, objNum + 2);
            return ei;
        }
    }
    public override BaseEntry Add(BaseEntry value){
        return (new TNumber(this) + (TNumber)value).obj;
    }

    public override BaseEntry Clone(){
        return new TSystem(this);
    }

    /// <summary>
    /// A single-element system prints that element alone. Otherwise the text is Function.Sys
    /// applied to the kept elements, their count and 1, mirroring ToEI. For {3, 5} it is
    /// Function.Sys + "(3" + sep + "5" + sep + "2" + sep + "1)", where sep is the argument
    /// separator.
    /// </summary>
    public override string ToString(int decimalPlaces, int exponentialThreshold, FractionsType fractionType, bool trailingZeros){
        if(matrix.Length == 1) return matrix[0].obj.ToString(decimalPlaces, exponentialThreshold, fractionType, trailingZeros);
        else{
            int objNum = 0;
            string ts = "";
            for(int i = 0; i < matrix.Length; i++){
                if(LangSelection.sysset_ISO == torronex.SysSettings.Hide || !Repeat(i)){
                    ts += matrix[i].obj.ToString(decimalPlaces, exponentialThreshold, fractionType, trailingZeros) + GlobalParams.ArgumentsSeparator.ToString();
                    objNum++;
                }
            }
            // If filtering leaves one element, as with {4, 4}, only "4" is returned, with its
            // trailing separator trimmed, rather than a Sys call.
            if(objNum == 1) return ts.TrimEnd(GlobalParams.ArgumentsSeparator);
            else return Function.Sys + "(" + ts + objNum + GlobalParams.ArgumentsSeparator.ToString() + "1)";
        }
    }
}
}

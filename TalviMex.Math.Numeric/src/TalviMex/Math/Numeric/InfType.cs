namespace TalviMex.Math.Numeric
{
	/// <summary>
	/// Kinds of postfix tokens.
	/// </summary>
	public enum EquType
	{
		Function=0,   //функция
        Operand,  //операнд
        Operator,  //оператор
        Bracket     //скобка
	}
	
	/// <summary>
	/// Marks a value as negative infinity, finite, or positive infinity.
	/// </summary>
	public enum InfType
	{
		_inf,
        val,
        inf,
        // Other names the callers use for the two infinities.
        mInf = _inf,
        infPos = inf,
        Positive = inf
    }
}

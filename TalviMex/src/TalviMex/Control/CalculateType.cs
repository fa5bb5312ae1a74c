namespace TalviMex.Control {
	/// <summary>
	/// Defines the ways in which values are evaluated/calculated.
	/// </summary>
	public enum CalculateType : byte {
		/// <summary>
		/// The value will be calculated with approximation.
		/// </summary>
		Numeric,
		/// <summary>
		/// The value will be evaluated exactly.
		/// </summary>
		Symbolic,
		/// <summary>
		/// This is the last item of the enumeration.
		/// In fact, it is not a calculation type.
		/// </summary>
		Ending
	}
}

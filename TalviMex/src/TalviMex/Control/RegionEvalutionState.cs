namespace TalviMex.Control {
	/// <summary>
	/// Defines the state of a region respect of its evaluation.
	/// </summary>
	public enum RegionEvalutionState : byte {
		/// <summary>
		/// The region content cannot be evaluted.
		/// </summary>
		NotSupported,
		/// <summary>
		/// The region contents will be evaluated if necessary.
		/// </summary>
		Evaluate,
		/// <summary>
		/// The region will not evaluted, even if its contents are changed.
		/// </summary>
		Disabled
	}
}

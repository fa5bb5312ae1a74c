namespace TalviMex.Control {
	/// <summary>
	/// Defines the state of optimization of the region.
	/// </summary>
	public enum RegionOptimizationState {
		/// <summary>
		/// The region cannot be optimized.
		/// Despite the name, this is a negative number, its meaning is "none" or "n/a".
		/// </summary>
		NotSupported = -1,
		/// <summary>
		/// The region has not been optimized yet.
		/// </summary>
		NotOptimized,
		/// <summary>
		/// The symbolic evaluation of the region has been optimized.
		/// </summary>
		OptimizedSymbolic,
		/// <summary>
		/// The numeric evaluation of the region has been optimized.
		/// </summary>
		OptimizedNumeric
	}
}

namespace SeldaVik.Graphics.Direct3D11 {

	/// <summary>
	/// Provides a set of extension methods for checking descriptions of which
	/// shader stages a <seealso cref="ResourceBindingStageFlags"/> instance is pointing at
	/// </summary>
	public static class ResourceBindingStageFlagsExtensions {

		/// <summary>
		/// Returns a boolean value that indicates if the set of stage flags references to
		/// a certain stage or list of stages
		/// </summary>
		/// <param name="flagList">A set of flags that describes where a resource will be used in a GPU API state.</param>
		/// <param name="flagToCheck">A stage or set of stages that the flag list can be desribed with</param>
		/// <returns>Returns a boolean value which indicates whether the flag list references the set of stages</returns>
		public static bool ContainsFlags(this ResourceBindingStageFlags flagList, ResourceBindingStageFlags flagToCheck) {
			// True when any flag overlaps, not only when all of flagToCheck are set: Vertex|Pixel
			// checked against Pixel|Compute is true.
			return (flagList & flagToCheck) != 0;
		}
	}
}

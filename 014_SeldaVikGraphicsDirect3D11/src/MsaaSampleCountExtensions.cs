namespace SeldaVik.Graphics.Direct3D11 {
	using SharpDX;
	using SharpDX.DXGI;

	using BaseGraphicsSystem = SeldaVik.Core.Graphics;

	/// <summary>
	/// Extension methods for acquiring instances of supported resource views
	/// for the MultiSample Anti Aliasing (MSAA) sample count enumeration.
	/// </summary>
	public static class MsaaSampleCountExtensions {

		public static SampleDescription GetSampleDescription(this BaseGraphicsSystem.MsaaSampleCount sampleCount) {
			GetSampleDescription(sampleCount, out SampleDescription desc);
			return desc;
		}

		/// <summary>
		/// Quality is always 0; only the count comes from the enum, whose numeric value is taken as
		/// the sample count, so a value of 4 gives Count 4.
		/// </summary>
		public static void GetSampleDescription(this BaseGraphicsSystem.MsaaSampleCount sampleCount, out SampleDescription sampleDescription) {
			sampleDescription.Count = (int)sampleCount;
			sampleDescription.Quality = 0;
		}
	}
}

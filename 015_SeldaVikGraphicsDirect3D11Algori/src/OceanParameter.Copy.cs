using SharpDX;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{ 
	/// <summary>
	/// Sequential layout; the field order is fixed.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct OceanParameter
	{
		/// <summary>
		/// Sets the size of the grids in OceanGenerator and OceanSimulator; the dispatch and FFT
		/// assume 512.
		/// </summary>
		public int dmap_dim;        /// The FFT size (dmap_dim x dmap_dim).
		public Vector2 wind_dir;    /// The wind orientation vector in the XZ plane.
		public float wind_speed;    /// The wind speed in meters per second.
									// -- Size is multiple of 16
		public float wind_dependency;       /// The wind speed influence, [0...1].
		public float wave_amplitude;        /// The wave amplitude scaling factor in meters.
		public float patch_length;          /// The ocean patch length in meters.
		public float time;                  /// Ocean animation time.
		public float choppy_scale;          /// The "choppiness" parameter.
		public float wave_dir_dependency;   /// The wave direction influence, [0...1].
	}
}

using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core.Graphics;
using SharpDX.DXGI;
using System;
using static SeldaVik.Core.Graphics.ShaderByteCodeType;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	/// <summary>
	/// Builds the initial ocean spectrum h0 and the angular frequencies omega on the CPU, then
	/// uploads them as immutable GPU buffers.
	/// </summary>
	public class OceanGenerator
	{
		Random rnd = new Random(10);
		const float HALF_SQRT_2 = 0.7071068f;
		const float GRAV_ACCEL = 981f;

		/// <summary>
		/// Generates Gaussian random numbers with the Box-Muller method
		/// </summary>
		private float Gauss()
		{
			// Box-Muller draw: u1 is clamped away from zero because Log(0) would give infinity.
			double u1 = rnd.NextDouble();
			double u2 = rnd.NextDouble();

			if (u1 < 1e-6f)
				u1 = 1e-6f;
			return (float)Math.Sqrt(-2 * Math.Log(u1)) * (float)Math.Cos(2 * Math.PI * u2);
		}

		private float Phillips(Vector2 K, Vector2 W, float v, float a, float dir_depend)
		{
			// largest possible wave from constant wind of velocity v
			float l = v * v / GRAV_ACCEL;
			// damp out waves with very small length w << l
			float w = l / 1000;

			float Ksqr = K.X * K.X + K.Y * K.Y;
			float Kcos = K.X * W.X + K.Y * W.Y;
			// The Phillips spectrum; Ksqr is never zero here because the caller skips K = 0.
			float phillips = a * (float)Math.Exp(-1 / (l * l * Ksqr)) / (Ksqr * Ksqr * Ksqr) * (Kcos * Kcos);

			// filter out waves moving opposite to wind
			if (Kcos < 0)
				phillips *= dir_depend;

			// damp out waves with very small length w << l
			return phillips * (float)Math.Exp(-Ksqr * w * w);
		}

		/// <summary>
		/// Fills a (dim + 1) x (dim + 4) grid, indexed by rows of stride dim + 4; K runs from
		/// -dim/2 to +dim/2 in steps of 2*pi/patch_length.
		/// </summary>
		void InitHeightMap(ref OceanParameter param, Vector2[] out_h0, float[] out_omega)
		{
			Vector2 K = Vector2.Zero;

			Vector2 wind_dir = Vector2.Normalize(param.wind_dir);
			float a = param.wave_amplitude * 1e-7f;    // It is too small. We must scale it for editing.
			float v = param.wind_speed;
			float dir_depend = param.wind_dependency;
			int height_map_dim = param.dmap_dim;
			float patch_length = param.patch_length;

			// Reseeding with a fixed value makes the same parameters always give the same waves.
			rnd = new Random(0);

			for (int m_prime = 0; m_prime <= height_map_dim; m_prime++)
			{
				K.Y = (-height_map_dim / 2.0f + m_prime) * (2.0f * MathUtil.Pi / patch_length);

				for (int n_prime = 0; n_prime <= height_map_dim; n_prime++)
				{
					K.X = (-height_map_dim / 2.0f + n_prime) * (2.0f * MathUtil.Pi / patch_length);

					float phil = (K.X == 0 && K.Y == 0) ? 0 : (float)Math.Sqrt(Phillips(K, wind_dir, v, a, dir_depend));

					// The stride is dim + 4 rather than dim + 1, which matches InputWidth on the
					// GPU side. The last column of each row is dim and stays zero.
					out_h0[m_prime * (height_map_dim + 4) + n_prime].X = phil * Gauss() * HALF_SQRT_2;
					out_h0[m_prime * (height_map_dim + 4) + n_prime].Y = phil * Gauss() * HALF_SQRT_2;

					// The angular frequency is following the dispersion relation:
					//            out_omega^2 = g*k
					// The equation of Gerstner wave:
					//            x = x - K/k * A * sin(dot(K, x) + sqrt(g * k) * t), x = (x, z)
					//            y = A * cos(dot(K, x) + sqrt(g * k) * t)
					// Gerstner wave shows that a point on a simple sinusoid wave is doing a circular motion with
					// amplitude A and the circle center (x, y). K is the vector indicating the wave direction.
					// k = |K|
					// A/k and K/k can be rewritten as A/|K| and K/(|K|*|K|)
					// The last form has fewer instruction in GPU
					out_omega[m_prime * (height_map_dim + 4) + n_prime] = (float)Math.Sqrt(GRAV_ACCEL * (float)Math.Sqrt(K.X * K.X + K.Y * K.Y));
				}
			}
			return;
		}

		public void InitInitialBuffers(Direct3D11GraphicsDevice graphicsDevice, OceanParameter parameters, 
			out StructuredBufferReadView h0, out StructuredBufferReadView omega)
		{
			// initial conditions
			int heightmapSize = (parameters.dmap_dim + 4) * (parameters.dmap_dim + 1);  // float, M * (N + 4)
			Vector2[] h0Array = new Vector2[heightmapSize];
			float[] omegaArray = new float[heightmapSize];

			// Init buffer
			InitHeightMap(ref parameters, h0Array, omegaArray);

			// creation
			using (var h0Cs = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(h0Array, h0Array.Length))
				h0 = h0Cs.AcquireReadView();

			// create a structured buffer to hold float buffer
			using (var omegaCs = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(omegaArray, omegaArray.Length))
				omega = omegaCs.AcquireReadView();
		}
	}
}

/*
 * Holds the prefix that every shader descriptor path in these algorithm classes begins with.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	public class Consts
	{
		/// <summary>
		/// Base algorithm path
		/// </summary>
		public const string BaseAlgorithmPath = "/fx/algorithms/";
	}
}

/*
 * Serves fixed color-transform matrices chosen by a preset. The constructor copies five matrices
 * from StaticColorTransformations into an array in the same order as the Preset enum, and Get
 * indexes that array by the enum's integer value.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics
{
	[ServiceImporter]
	public class StaticColorMatrices
	{
		public enum Preset
		{
			GreyScale,
			Invert,
			Sepia,
			BlackAndWhite,
			Polaroid
		}

		SharpDX.Matrix[] matrices = new SharpDX.Matrix[5];

		public StaticColorMatrices()
		{
			matrices[0] = SeldaVik.Core.Maths.StaticColorTransformations.GreyScale;
			matrices[1] = SeldaVik.Core.Maths.StaticColorTransformations.Invert;
			matrices[2] = SeldaVik.Core.Maths.StaticColorTransformations.Sepia;
			matrices[3] = SeldaVik.Core.Maths.StaticColorTransformations.BlackAndWhite;
			matrices[4] = SeldaVik.Core.Maths.StaticColorTransformations.Polaroid;
		}

		[Metadata("flt.library.graphics.colormatrice.staticpreset", "ColorMatrix", "Transform", SubCategory="Preset", Author="Seldavik", HeaderKey = "" )]
		[Operator(false)]
		public SharpDX.Matrix Get(StaticColorMatrices.Preset preset)
		{
			// The enum value is the array index, so both must stay in the same order; a value
			// outside 0 to 4 throws IndexOutOfRangeException.
			return matrices[(int)preset];
		}
	}
}

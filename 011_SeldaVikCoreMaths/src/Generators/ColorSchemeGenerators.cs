/*
 * Fills the whole buffer with opaque HSL colours of fixed saturation and lightness, each hue a
 * seeded random 0..1 value mapped onto huemin..huemax.
 */
using System;
using SharpDX;

namespace SeldaVik.Core.Maths.Generators
{
	public static class ColorSchemeGenerators
	{
		public static void RandomHue(Color4[] buffer, int seed, float huemin, float huemax, float sat, float light)
		{
			Random rnd = new Random(seed);
			for (int i = 0; i < buffer.Length; i++)
			{
				float hue = (float) rnd.NextDouble();
				hue = ValueMap.MapClamp(hue, 0, 1, huemin, huemax);
				buffer[i] = ColorSpaces.HSLToRGB(hue, sat, light, 1f);
			}
		}
	}
}

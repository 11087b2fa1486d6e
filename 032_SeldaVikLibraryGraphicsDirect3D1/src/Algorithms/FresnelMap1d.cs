/*
 * Builds a one-dimensional lookup texture. Its red channel holds a Fresnel reflectance curve and
 * its green channel holds 1/(1+X) raised to blendingTerm. Values are computed in double precision,
 * quantised to bytes, packed into 32-bit texels and uploaded once as an immutable texture.
 */
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.DXGI;

namespace SeldaVik.Library.Graphics.Direct3D11.Algorithms
{
    public static class FresnelMap1d
    {
        public static Texture1dReadView CreateFresnelMap(Direct3D11GraphicsDevice graphicsDevice, int width, float blendingTerm = 16)
        {
            Vector2[] values = new Vector2[width];
            for (int x = 0; x < width; x++)
            {
                // X runs from 0 up to (width−1)/width and never reaches 1.
                double X = ((double)x / width);

                double r = 1.33;
                double n = Math.Sqrt(X * X + r * r - 1);
                // Cook–Torrance-style Fresnel term with X as the cosine and r in n = sqrt(X² + r²
                // − 1). At X = 0, n ≈ 0.877 and the result is 0.5·1·(1+1) = 1. Near X = 1, n ≈
                // 1.33 and the result falls to about 0.02.
                double fresnel = 0.5 * Math.Pow(n - X, 2) / Math.Pow(n + X, 2) * (Math.Pow(((X * (n + X)) - 1), 2) / Math.Pow(((X * (n - X)) + 1), 2) + 1);
                double fresnelAlt = 1 / (1 + X);

                values[x] = new Vector2((float)fresnel, (float)Math.Pow(fresnelAlt, blendingTerm));
            }
            var valuesInt = new int[width];
            for (int i = 0; i < values.Length; i++)
            {
                int intR = Convert.ToInt32(values[i].X * 255);
                int intG = Convert.ToInt32(values[i].Y * 255);

                // Red fills the low byte and green the next byte, so blue and alpha stay 0. At x =
                // 0 both channels come out as 255.
                valuesInt[i] = (intG << 8) | intR;
            }
            using (var dataStream = SharpDX.DataStream.Create(valuesInt, true, true))
            {
                return graphicsDevice.ResourceFactory.CreateImmutableTexture1d(
                    width,
                    Format.R8G8B8A8_UNorm,
                    dataStream
                );
            }
        }
    }
}

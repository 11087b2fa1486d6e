/*
 * Samples simplex noise through SimplexNoise at 2D or 3D coordinates, given either as separate
 * floats or as a SharpDX vector. Octaves, frequency and persistence pass through unchanged,
 * defaulting to 2, 1 and 0.5 when a caller omits them. Each overload casts the library's result to
 * float.
 */
using SeldaVik.Common.Maths.Noise;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System.Linq;

namespace SeldaVik.Library.Maths
{
    [FunctionLibrary("Noises")]
    public static class Noises
    {
        #region Simplex Noise 2d

        [Metadata("flt.library.base.noises.simplex2","Simplex","2d",Author ="Seldavik",Help ="")]
        [Slicewise(false)]
        [Operator(false)]
        [ClosedDelegate("flt.library.base.noises.simplex2.closed")]
        public static float Simplex2d(float x,float y, int octaves = 2,float frequency = 1,float persist = 0.5f)
        {
            return (float)SimplexNoise.Noise2D(x, y, octaves, frequency, persist);
        }
        [Metadata("flt.library.base.noises.simplexvector2", "Simplex", "2d",SubCategory ="Vector", Author = "Seldavik", Help = "")]
        [Slicewise(false)]
        [Operator(false)]
        [ClosedDelegate("flt.library.base.noises.simplexvector2.closed")]
        [Reduce("flt.library.base.noises.simplexvector2.reduce", MainParameterOrder.Head)]
        public static float Simplex2d(Vector2 input, int octaves = 2, float frequency = 1, float persist = 0.5f)
        {
            // Unpacks the vector into X and Y, so it samples the same field as the float overload:
            // Simplex2d(new Vector2(1,2)) equals Simplex2d(1,2) for equal settings.
            return (float)SimplexNoise.Noise2D(input.X, input.Y, octaves, frequency, persist);
        }
        #endregion

        #region Simplex Noise 3d

        [Metadata("flt.library.base.noises.simplex3", "Simplex", "3d", Author = "Seldavik",Help = "")]
        [Slicewise(false)]
        [Operator(false)]
        [ClosedDelegate("flt.library.base.noises.simplex3.closed")]
        public static float Simplex3d(float x, float y, float z, int octaves = 2, float frequency = 1, float persist = 0.5f)
        {
            return (float)SimplexNoise.Noise3D(x, y, z, octaves, frequency, persist);
        }

        [Metadata("flt.library.base.noises.simplexvector3", "Simplex", "3d", SubCategory = "Vector", Author = "Seldavik", Help = "")]
        [ClosedDelegate("flt.library.base.noises.simplexvector3.closed")]
        [Reduce("flt.library.base.noises.simplexvector3.reduce", MainParameterOrder.Head)]
        [Slicewise(false)]
        [Operator(false)]
        public static float Simplex3d(Vector3 input, int octaves = 2, float frequency = 1, float persist = 0.5f)
        {
            // Unpacks the vector the same way for 3D, with X, Y and Z feeding Noise3D, so it
            // matches Simplex3d(x, y, z) for equal components and settings.
            return (float)SimplexNoise.Noise3D(input.X, input.Y, input.Z, octaves, frequency, persist);
        }
        #endregion
    }
}

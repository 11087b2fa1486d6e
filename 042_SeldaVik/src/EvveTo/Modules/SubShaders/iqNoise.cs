/*
 * Declares the iqNoise displacer, whose bag becomes iqNoise_Frequency, iqNoise_Offset and
 * iqNoise_Strength on the effect.
 */
using FeralTic.DX11;
using SharpDX;

namespace EvveTo.Modules.SubShaders
{
    /// <summary>
    /// Displacer subshader: smooth value noise of the position (cubic interpolation of hashed lattice values).
    /// </summary>
    public class iqNoise : AbstractSubShader<iqNoise.PropertyBag>
    {
        public class PropertyBag
        {
            public PropertyBag()
            {
                // Frequency is a Vector3, so each axis can be sampled at its own rate; (1,1,1)
                // keeps the noise isotropic.
                Frequency = new Vector3(1, 1, 1);
                Offset = Vector3.Zero;
                Strength = 1f;
            }

            public Vector3 Frequency { get; set; }

            public Vector3 Offset { get; set; }

            public float Strength { get; set; }
        }

        public override eSubShaderObjectType SubShaderType
        {
            get { return eSubShaderObjectType.Displacer; }
        }

        protected override string ShaderName
        {
            get { return "iqNoise"; }
        }
    }
}

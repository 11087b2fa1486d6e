/*
 * Declares the attractorNoise displacer, whose centre, radius, noise frequency and strength become
 * attractorNoise_Position, attractorNoise_Radius, attractorNoise_Frequency and
 * attractorNoise_Strength.
 */
using FeralTic.DX11;
using SharpDX;

namespace EvveTo.Modules.SubShaders
{
    /// <summary>
    /// Displacer subshader: value noise of the position, faded out with the distance from the attractor.
    /// </summary>
    public class attractorNoise : AbstractSubShader<attractorNoise.PropertyBag>
    {
        public class PropertyBag
        {
            public PropertyBag()
            {
                Position = Vector3.Zero;
                Radius = 1f;
                Frequency = 1f;
                Strength = 1f;
            }

            public Vector3 Position { get; set; }

            public float Radius { get; set; }

            public float Frequency { get; set; }

            public float Strength { get; set; }
        }

        public override eSubShaderObjectType SubShaderType
        {
            get { return eSubShaderObjectType.Displacer; }
        }

        protected override string ShaderName
        {
            // Lower-case like the class; the .fxh file and its HLSL function must use exactly this
            // spelling, and the variables take it as their prefix.
            get { return "attractorNoise"; }
        }
    }
}

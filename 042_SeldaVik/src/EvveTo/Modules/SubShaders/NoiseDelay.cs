/*
 * Describes a displacer subshader for a modifier host: the property bag holds per-axis frequency,
 * offset, strength and time, and the overrides give its place in the host and its shader name.
 */
using FeralTic.DX11;
using SharpDX;

namespace EvveTo.Modules.SubShaders
{
    /// <summary>
    /// Displacer subshader: noise of the position delayed in time along x: the phase moves with Time.
    /// </summary>
    public class NoiseDelay : AbstractSubShader<NoiseDelay.PropertyBag>
    {
        public class PropertyBag
        {
            public PropertyBag()
            {
                Frequency = new Vector3(1, 1, 1);
                Offset = Vector3.Zero;
                Strength = 1f;
                // With Offset and Time at zero, the noise starts at its unshifted phase, which
                // moves as Time changes.
                Time = 0f;
            }

            public Vector3 Frequency { get; set; }

            public Vector3 Offset { get; set; }

            public float Strength { get; set; }

            public float Time { get; set; }
        }

        public override eSubShaderObjectType SubShaderType
        {
            get { return eSubShaderObjectType.Displacer; }
        }

        protected override string ShaderName
        {
            get { return "NoiseDelay"; }
        }
    }
}

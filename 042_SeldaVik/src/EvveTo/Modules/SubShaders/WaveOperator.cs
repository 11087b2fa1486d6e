/*
 * Declares the WaveOperator subshader, whose wave settings the base class sets as
 * WaveOperator_Frequency, WaveOperator_Amplitude and WaveOperator_Phase.
 */
using FeralTic.DX11;
using SharpDX;

namespace EvveTo.Modules.SubShaders
{
    /// <summary>
    /// Operator subshader: turns the displacement amount into a sine wave of it.
    /// </summary>
    public class WaveOperator : AbstractSubShader<WaveOperator.PropertyBag>
    {
        public class PropertyBag
        {
            public PropertyBag()
            {
                Frequency = 1f;
                Amplitude = 1f;
                // With Phase 0 the wave starts at the unshifted sine; Frequency and Amplitude of 1
                // leave it unscaled.
                Phase = 0f;
            }

            public float Frequency { get; set; }

            public float Amplitude { get; set; }

            public float Phase { get; set; }
        }

        public override eSubShaderObjectType SubShaderType
        {
            get { return eSubShaderObjectType.Operator; }
        }

        protected override string ShaderName
        {
            get { return "WaveOperator"; }
        }
    }
}

/*
 * Declares the DirectionNoise displacer, whose bag becomes the variables DirectionNoise_Direction,
 * DirectionNoise_Frequency and DirectionNoise_Strength.
 */
using FeralTic.DX11;
using SharpDX;

namespace EvveTo.Modules.SubShaders
{
    /// <summary>
    /// Displacer subshader: noise of the position along Direction.
    /// </summary>
    public class DirectionNoise : AbstractSubShader<DirectionNoise.PropertyBag>
    {
        public class PropertyBag
        {
            public PropertyBag()
            {
                // With these defaults the effect receives a direction of (0,1,0), and Frequency
                // and Strength of 1, before any node pin changes them.
                Direction = new Vector3(0, 1, 0);
                Frequency = 1f;
                Strength = 1f;
            }

            public Vector3 Direction { get; set; }

            public float Frequency { get; set; }

            public float Strength { get; set; }
        }

        public override eSubShaderObjectType SubShaderType
        {
            get { return eSubShaderObjectType.Displacer; }
        }

        protected override string ShaderName
        {
            get { return "DirectionNoise"; }
        }
    }
}

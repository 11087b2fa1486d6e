using FeralTic.DX11;
using SharpDX;

namespace EvveTo.Modules.SubShaders
{
    /// <summary>
    /// Displacer subshader: value noise of the position scaled by the spectrum (1D texture) at the vertex index.
    /// </summary>
    public class iqNoiseFFT : AbstractSubShader<iqNoiseFFT.PropertyBag>
    {
        public class PropertyBag
        {
            public PropertyBag()
            {
                Frequency = 1f;
                Strength = 1f;
            }

            public IDxTexture1D Texture { get; set; }

            public float Frequency { get; set; }

            public float Strength { get; set; }
        }

        public override eSubShaderObjectType SubShaderType
        {
            get { return eSubShaderObjectType.Displacer; }
        }

        protected override string ShaderName
        {
            get { return "iqNoiseFFT"; }
        }
    }
}

using FeralTic.DX11;
using SharpDX;

namespace EvveTo.Modules.SubShaders
{
    /// <summary>
    /// Displacer subshader: the 1D texture read at the vertex index (wrapped), scaled by Strength.
    /// </summary>
    public class Displace1DTexture : AbstractSubShader<Displace1DTexture.PropertyBag>
    {
        public class PropertyBag
        {
            public PropertyBag()
            {
                Strength = 1f;
            }

            public IDxTexture1D Texture { get; set; }

            public float Strength { get; set; }
        }

        public override eSubShaderObjectType SubShaderType
        {
            get { return eSubShaderObjectType.Displacer; }
        }

        protected override string ShaderName
        {
            get { return "Displace1DTexture"; }
        }
    }
}

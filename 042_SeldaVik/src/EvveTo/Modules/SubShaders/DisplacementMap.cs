/*
 * Describes a displacer subshader for a modifier host: the property bag carries the values set on
 * the compiled shader, and the overrides give its place in the host and its shader name.
 */
using FeralTic.DX11;
using SharpDX;

namespace EvveTo.Modules.SubShaders
{
    /// <summary>
    /// Displacer subshader: the texture read at the position's xz (times Scale), scaled by Strength.
    /// </summary>
    public class DisplacementMap : AbstractSubShader<DisplacementMap.PropertyBag>
    {
        public class PropertyBag
        {
            public PropertyBag()
            {
                // With both factors at one, the xz position and the sampled value pass through
                // unscaled.
                Scale = new Vector2(1, 1);
                Strength = 1f;
            }

            public IDxTexture2D Texture { get; set; }

            public Vector2 Scale { get; set; }

            public float Strength { get; set; }
        }

        public override eSubShaderObjectType SubShaderType
        {
            get { return eSubShaderObjectType.Displacer; }
        }

        protected override string ShaderName
        {
            get { return "DisplacementMap"; }
        }
    }
}

/*
 * Holds the four deferred material values shown on a node and registers them with the node's
 * container. It writes them into an effect instance either by variable name through Apply or by
 * semantic through ApplySemantic. The same values therefore reach different shader names depending
 * on which call a node uses.
 */
using SeldaVik.API;
using SharpDX;
using SeldaVik.Core.Attributes;
using SeldaVik.API.DX11;

using SeldaVik.DX11.SceneGraph;
using SharpDX.D3DCompiler;
using FeralTic.DX11;
using SharpDX.Direct3D;
namespace SeldaVik.Nodes.DX11.SceneGraph
{
    public class DefferedMaterialPreset
    {
        public Color4 Color { get; set; }
        public float Roughness { get; set; }
        public float Reflectivity { get; set; }

        /// <summary>
        /// Tagged with the name InvNorm; in the shader it maps to invnorm by name or to
        /// INVERTNORMAL by semantic.
        /// </summary>
        [Name("InvNorm")]
        public bool InvertNormals { get; set; }

        public DefferedMaterialPreset(SeldaVik.API.INodeContainer container)
        {
            container.RegisterProperties(this);
        }

        public void Apply(EffectInstance instance)
        {
            instance.SetByName("cAmb",this.Color);
            instance.SetByName("roughness", this.Roughness);
            instance.SetByName("reflectivity", this.Reflectivity);
            instance.SetByName("invnorm", this.InvertNormals);
        }

        public void ApplySemantic(EffectInstance instance)
        {
            instance.SetBySemantic("COLOR", this.Color);
            instance.SetBySemantic("ROUGHNESS",this.Roughness);
            instance.SetBySemantic("REFLECTIVITY", this.Reflectivity);
            instance.SetBySemantic("INVERTNORMAL", this.InvertNormals);
        }
    }
}

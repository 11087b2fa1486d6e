/*
 * Holds material values (colour, roughness, reflectivity, normal inversion) that are registered as
 * node properties and pushes them into effect variables found by semantic. AttachInstance must be
 * called before Apply, because Apply writes through the variables that AttachInstance looks up.
 * Calling AttachInstance again with another effect redirects later Apply calls to that effect.
 */
namespace SeldaVik.Nodes.DX11.SceneGraph {

    using FeralTic.DX11;
    using FeralTic.DX11.Resources;
    using SeldaVik.API;
    using SeldaVik.Core.Attributes;
    using SharpDX;
    using SharpDX.Direct3D11;


    public class DefferedMaterialPresetCache {

        public Color4 Color { get; set; }

        public float Roughness { get; set; }
        public float Reflectivity { get; set; }

        [Name("Invert Normals")]
        public bool InvertNormals { get; set; }

        private EffectScalarVariable roughnessVar;
        private EffectScalarVariable reflVar;
        private EffectScalarVariable invNormVar;
        private EffectVectorVariable colorVar;
        
        public DefferedMaterialPresetCache(INodeContainer container) {
            // Registers this object's public properties on the container, so the values Apply
            // writes are the ones edited on the node.
            container.RegisterProperties(this);
        }

        public void AttachInstance(EffectInstance effect) {
            this.roughnessVar = effect.GetVariableBySemantic("ROUGHNESS").AsScalar();
            this.reflVar = effect.GetVariableBySemantic("REFLECTIVITY").AsScalar();
            this.invNormVar = effect.GetVariableBySemantic("INVERTNORMAL").AsScalar();
            this.colorVar = effect.GetVariableBySemantic("COLOR").AsVector();
        }

        public void Apply() {
            this.roughnessVar.Set(this.Roughness);
            this.reflVar.Set(this.Reflectivity);
            this.invNormVar.Set(this.InvertNormals);
            this.colorVar.Set(this.Color);
        }
    }
}

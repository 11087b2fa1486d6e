/*
 * Scene-graph material node that renders with the RenderInstanced10 effect. It creates a deferred
 * material preset once at initialization and pushes the preset's values into the shader by
 * semantic before each render. Technique selection is left automatic.
 */
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.API;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "Instancer10", Category = "Materials", SubCategory = "Deffered", SystemName = "flt.dx11.sg.dmat.instancer10")]
    public class Instanced10MaterialNode : AbstractMaterialNode
    {
        private SeldaVik.Nodes.DX11.SceneGraph.DefferedMaterialPreset material;
        

        protected override string EffectName
        {
            get { return "deffered.materials.RenderInstanced10"; }
        }

        protected override void OnInitialize()
        {
            material = new SeldaVik.Nodes.DX11.SceneGraph.DefferedMaterialPreset(Container);
        }

        protected override void PrepareRender()
        {
            // ShaderInstance is the effect instance held by the base class; the preset writes its
            // values into it by semantic.
            material.ApplySemantic(ShaderInstance);
        }

        protected override bool AutoSelectTechnique
        {
            get { return true; }
        }
    }
}

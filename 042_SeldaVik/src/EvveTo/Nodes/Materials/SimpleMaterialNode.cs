/*
 * Renders with the RenderSimple effect, whose only per-draw inputs are the values that
 * DefferedMaterialPreset applies.
 */
using FeralTic.DX11.Resources;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;

using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Nodes.DX11.SceneGraph;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "Constant", Category = "Materials", SubCategory = "Deffered", SystemName = "flt.dx11.sg.dmat.simple")]
    public class SimpleMaterialNode : AbstractMaterialNode
    {
        private DefferedMaterialPreset material;

        protected override string EffectName
        {
            get { return "deffered.materials.RenderSimple"; }
        }

        protected override void OnInitialize()
        {
            this.material = new DefferedMaterialPreset(this.Container);
        }

        protected override void PrepareRender()
        {
            // The material values are the only thing this node sets before drawing, and technique
            // selection is left automatic.
            material.Apply(instance);
        }
        protected override bool AutoSelectTechnique
        {
            get { return true; }
        }

    }
}

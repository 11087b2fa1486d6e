/*
 * Renders the node's own geometry with the TubeLine effect, passing Lerp, the edge length limits
 * and the radius before the material preset. It connects no sub-object and leaves NeedGeometry,
 * CanRender and DrawGeometry to the base class.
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
    [SceneGraphNode(Name = "TubeLine", Category = "Materials", SubCategory = "Deffered", SystemName = "flt.dx11.sg.dmat.tubeline")]
    public class TubeLineMaterialNode : AbstractMaterialNode
    {
        private DefferedMaterialPreset material;
        
        private INodeParameter<float> lerp;
        private INodeParameter<float> minedge;
        private INodeParameter<float> maxedge;
        private INodeParameter<float> radius;

        protected override string EffectName
        {
            get { return "deffered.materials.TubeLine"; }
        }

        protected override void OnInitialize()
        {
            this.material = new DefferedMaterialPreset(this.Container);
            // The defaults are Lerp 0, Min Edge 0, Max Edge 1 and Radius 0.05, the same as in the
            // other tube line nodes.
            lerp = Container.CreateParameter<float>("Lerp", 0.0f);
            minedge = Container.CreateParameter<float>("Min Edge", 0.0f);
            maxedge = Container.CreateParameter<float>("Max Edge", 1.0f);
            radius = Container.CreateParameter<float>("Radius", 0.05f);
        }

        protected override void PrepareRender()
        {
            // The Lerp parameter reaches the shader under the name lerpFlat, while the edge
            // lengths and the radius are set by semantic.
            instance.SetByName("lerpFlat", lerp.Value);
            instance.SetBySemantic("MINEDGELENGTH", minedge.Value);
            instance.SetBySemantic("MAXEDGELENGTH", maxedge.Value);
            instance.SetBySemantic("RADIUS", radius.Value);
            material.Apply(instance);
        }
        protected override bool AutoSelectTechnique
        {
            get { return true; }
        }
    }



}

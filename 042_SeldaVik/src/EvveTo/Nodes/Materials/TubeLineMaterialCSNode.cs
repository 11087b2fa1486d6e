/*
 * Renders geometry from a connected IComputeGeometryObject as tube lines with the TubeLineCS
 * effect. The sink handlers keep the compute reference, which gates both CanRender and
 * DrawGeometry. DoUpdate runs the base update and then the compute object's update. PrepareRender
 * passes the compute position buffer, the edge length limits, the radius and the Lerp value, and
 * then applies the material preset. DrawGeometry binds the compute geometry as a triangle list and
 * issues its draw.
 */
using FeralTic.DX11.Resources;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;

using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Nodes.DX11.SceneGraph;

using SharpDX.Direct3D11;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "TubeLineCS", Category = "Materials", SubCategory = "Deffered", SystemName = "flt.dx11.sg.dmat.tubelinecs")]
    public class TubeLineMaterialCSNode : AbstractMaterialNode
    {
        private DefferedMaterialPreset material;
        
        private INodeParameter<float> lerp;
        private INodeParameter<float> minedge;
        private INodeParameter<float> maxedge;
        private INodeParameter<float> radius;

        private IComputeGeometryObject compute;

        protected override string EffectName
        {
            get { return "deffered.materials.TubeLineCS"; }
        }
        protected override bool CanRender
        {
            get { return compute != null; }
        }
        protected override bool NeedGeometry
        {
            get { return false; }
        }

        protected override void OnInitialize()
        {
            // Registers IComputeGeometryObject as an accepted sub-object; connections reach the
            // handlers below through the Sink events.
            Container.AddHandler<IComputeGeometryObject>(false);
            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            material = new DefferedMaterialPreset(Container);
            lerp = Container.CreateParameter<float>("Lerp", 0.0f);
            minedge = Container.CreateParameter<float>("Min Edge", 0.0f);
            maxedge = Container.CreateParameter<float>("Max Edge", 1.0f);
            radius = Container.CreateParameter<float>("Radius", 0.05f);
        }

        /// <summary>
        /// Keeps the latest connected compute object; a disconnect of any such object clears it.
        /// </summary>
        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IComputeGeometryObject) compute = (IComputeGeometryObject)instance;
        }
        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IComputeGeometryObject) compute = null;
        }


        protected override void PrepareRender()
        {
            // Only positions are passed here. Unlike DomainDistortNode, no normals buffer is set
            // and no technique is selected.
            instance.SetBySemantic("POSITIONBUFFER", compute.Geometry.Vertices.PositionBuffer.ShaderView);
            // The parameter labelled Lerp feeds the shader variable lerpFlat.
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

        public override void DrawGeometry(SharpDX.Matrix world)
        {
            if (compute != null)
            {
                // The world transform is written to settings and pushed to the effect before the
                // pass is applied, so the draw uses this node's world matrix.
                settings.World = world;
                settings.UpdateWorldMatrices(instance, cache);

                // Generates the draw call for the compute geometry, then binds it as a plain
                // triangle list with no tessellation patches.
                compute.Geometry.GenerateDrawCall(settings.RenderContext, 1);
                compute.Geometry.Bind(settings.RenderContext, SharpDX.Direct3D.PrimitiveTopology.TriangleList);
                instance.ApplyPass(settings.RenderContext, 0);
                compute.Geometry.Draw(settings.RenderContext);
            }
        }

        protected override void DoUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            base.DoUpdate(parent, settings);
            if (compute != null) compute.Update(this, settings);
        }
    }
}

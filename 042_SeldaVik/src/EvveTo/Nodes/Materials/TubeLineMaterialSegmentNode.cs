/*
 * Renders a connected ISegmentGeometryObject as tube lines with the TubeLineSegment effect. The
 * sink handlers keep the segmenter reference that CanRender and DrawGeometry check, and DoUpdate
 * updates the segmenter after the base update. PrepareRender passes its position buffer with the
 * tube parameters and then applies the material preset. DrawGeometry sets the world matrices,
 * binds the segmenter's index buffer, applies the first pass and lets the segmenter issue the
 * draw.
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
    [SceneGraphNode(Name = "TubeLineSegment", Category = "Materials", SubCategory = "Deffered", SystemName = "flt.dx11.sg.dmat.tubelinsegment")]
    public class TubeLineMaterialSegmentNode : AbstractMaterialNode
    {
        private DefferedMaterialPreset material;

        private INodeParameter<float> lerp;
        private INodeParameter<float> minedge;
        private INodeParameter<float> maxedge;
        private INodeParameter<float> radius;

        private ISegmentGeometryObject segmenter;

        protected override string EffectName
        {
            get { return "deffered.materials.TubeLineSegment"; }
        }
        protected override bool CanRender
        {
            get { return segmenter != null; }
        }
        protected override bool NeedGeometry
        {
            get { return false; }
        }

        protected override void OnInitialize()
        {
            // Registers ISegmentGeometryObject as an accepted sub-object so that connections
            // arrive through the Sink events.
            Container.AddHandler<ISegmentGeometryObject>(false);
            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            material = new DefferedMaterialPreset(Container);
            lerp = Container.CreateParameter<float>("Lerp", 0.0f);
            minedge = Container.CreateParameter<float>("Min Edge", 0.0f);
            maxedge = Container.CreateParameter<float>("Max Edge", 1.0f);
            radius = Container.CreateParameter<float>("Radius", 0.05f);
        }

        /// <summary>
        /// Keeps the latest connected segmenter. Inside this handler the parameter named instance
        /// hides the inherited field.
        /// </summary>
        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is ISegmentGeometryObject) segmenter = (ISegmentGeometryObject)instance;
        }
        private void Sink_SubObjectDisconnected(object instance)
        {
            // Any disconnecting ISegmentGeometryObject clears the reference, which makes CanRender
            // false.
            if (instance is ISegmentGeometryObject) segmenter = null;
        }


        protected override void PrepareRender()
        {
            // Passes the segmenter's position buffer view; only the index buffer is bound later,
            // in DrawGeometry.
            instance.SetBySemantic("POSITIONBUFFER", segmenter.PositionBuffer.ShaderView);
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
            if (segmenter != null)
            {
                settings.World = world;
                settings.UpdateWorldMatrices(instance, cache);

                // Only the index buffer is bound here, with no vertex buffer and no topology. The
                // segmenter's Draw issues the call after the pass is applied.
                segmenter.IndexBuffer.Bind(settings.RenderContext);
                instance.ApplyPass(settings.RenderContext, 0);

                segmenter.Draw(settings.RenderContext);
            }
        }

        protected override void DoUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            // The base update runs first, then the segmenter update, on every DoUpdate while a
            // segmenter is connected.
            base.DoUpdate(parent, settings);
            if (segmenter != null) segmenter.Update(this, settings);
        }
    }
}

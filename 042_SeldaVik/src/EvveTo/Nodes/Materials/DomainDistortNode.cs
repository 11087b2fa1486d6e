/*
 * Draws geometry produced by a connected IComputeGeometryObject with the DomainDistort effect.
 * OnInitialize registers the sub-object handler and the sink events and creates the float
 * parameters. The connect and disconnect handlers keep the compute field current, and CanRender
 * depends on that field. Each update runs the base update and then updates the compute object.
 * PrepareRender selects the TessView technique and pushes the compute buffers and parameter
 * values, and DrawGeometry binds the compute geometry as three-point patches and draws it.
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
    [SceneGraphNode(Name = "DomainDistort", Category = "Materials", SubCategory = "Deffered", SystemName = "flt.dx11.sg.dmat.domaindistort")]
    public class DomainDistortNode : AbstractMaterialNode
    {
        private DefferedMaterialPreset material;

        private INodeParameter<float> lerp;
        private INodeParameter<float> ymin;
        private INodeParameter<float> ymax;
        private INodeParameter<float> time;
        private INodeParameter<float> lerpFlat;
        private INodeParameter<float> tesselamount;

        private IComputeGeometryObject compute;

        protected override string EffectName
        {
            get { return "deffered.materials.DomainDistort"; }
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
            // Registers IComputeGeometryObject as an accepted sub-object type; compute is assigned
            // only in the two Sink handlers below.
            Container.AddHandler<IComputeGeometryObject>(false);
            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            material = new DefferedMaterialPreset(Container);
            lerp = Container.CreateParameter<float>("Lerp", 0.0f);
            ymin = Container.CreateParameter<float>("Y Min", 0.0f);
            ymax = Container.CreateParameter<float>("Y Max", 1.0f);
            time = Container.CreateParameter<float>("Time", 0f);
            lerpFlat = Container.CreateParameter<float>("Lerp Flat", 0.0f);
            tesselamount = Container.CreateParameter<float>("Tessel Amount", 0.1f);
        }

        /// <summary>
        /// Keeps only the most recently connected IComputeGeometryObject. Inside this handler the
        /// parameter named instance hides the inherited instance field.
        /// </summary>
        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IComputeGeometryObject) compute = (IComputeGeometryObject)instance;
        }
        /// <summary>
        /// Clears compute when any IComputeGeometryObject disconnects, which makes CanRender false.
        /// </summary>
        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IComputeGeometryObject) compute = null;
        }

        protected override void PrepareRender()
        {
            // The technique is chosen by name here, which is why AutoSelectTechnique returns
            // false.
            instance.SelectTechnique("TessView");
            instance.SetBySemantic("POSITIONBUFFER", compute.Geometry.Vertices.PositionBuffer.ShaderView);
            instance.SetBySemantic("NORMALSBUFFER", compute.Geometry.Vertices.NormalsBuffer.ShaderView);
            material.Apply(instance);

            // Scales the user amount by 64, so the default 0.1 becomes 6.4 and an amount of 1.0
            // becomes 64.
            float tesselAmount = (tesselamount.Value*64.0f);
            instance.SetBySemantic("TESSELAMOUNT", tesselAmount);
            instance.SetByName("lrp", lerp.Value);
            instance.SetByName("ymin", ymin.Value);
            instance.SetByName("ymax", ymax.Value);
            instance.SetByName("time", time.Value);
            instance.SetByName("lerpFlat", lerpFlat.Value);
            instance.SetByName("sl", 1.0f);
        }
        protected override bool AutoSelectTechnique
        {
            get { return false; }
        }

        public override void DrawGeometry(SharpDX.Matrix world)
        {
            // Nothing is drawn when no compute object is connected. The world matrices are updated
            // before the pass is applied, so the pass carries this node's world transform.
            if (compute != null)
            {
                settings.World = world;
                settings.UpdateWorldMatrices(instance, cache);

                compute.Geometry.GenerateDrawCall(settings.RenderContext, 1);
                // Binds the vertices as patches of three control points rather than as plain
                // triangles, to match the TessView technique selected in PrepareRender.
                compute.Geometry.Bind(settings.RenderContext, SharpDX.Direct3D.PrimitiveTopology.PatchListWith3ControlPoints);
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

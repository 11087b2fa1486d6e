/*
 * Renders a connected ISplineGeometryObject with the spline effect and takes no geometry input of
 * its own. The connect and disconnect handlers hold the splines reference that CanRender tests.
 * PrepareRender updates the spline object and binds its geometry without an input layout. It then
 * passes the control point, count, radius and tessellation values to the shader. DrawGeometry
 * applies the global values and the first pass and draws the spline geometry; it does not use the
 * world matrix it receives.
 */
using FeralTic.DX11.Resources;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;

using SharpDX.Direct3D11;
using SharpDX;

using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Nodes.DX11.SceneGraph;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "Spline", Category = "Materials", SubCategory = "Deffered", SystemName = "flt.dx11.sg.dmat.spline")]
    public class SPlineMaterialNode : AbstractMaterialNode
    {
        private ISplineGeometryObject splines;
        private INodeParameter<float> tessfactor;
        private INodeParameter<float> radius;
        private DefferedMaterialPreset material;

        protected override bool NeedGeometry
        {
            get { return false; }
        }
        protected override bool CanRender
        {
            get
            {
                return splines != null;
            }
        }
        protected override string EffectName
        {
            get { return "deffered.materials.Splines.spline"; }
        }


        protected override void OnInitialize()
        {
            Container.AddHandler<ISplineGeometryObject>(false);
            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            // Tess Factor is limited to 0..1 and scaled by 64 in PrepareRender, so the default 0.1
            // reaches the shader as 6.4 and the top of the range reaches it as 64.
            tessfactor = Container.CreateParameter<float>("Tess Factor", 0.1f).SetLimit(0.0f, 1.0f);
            radius = Container.CreateParameter<float>("Radius", 0.05f);
            material = new DefferedMaterialPreset(this.Container);
        }

        private void Sink_SubObjectConnected(object instance)
        {
            // Stores the latest ISplineGeometryObject. The parameter named instance hides the
            // inherited field of the same name.
            if (instance is ISplineGeometryObject) splines = (ISplineGeometryObject)instance;
        }
        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is ISplineGeometryObject) splines = null;
        }

        public override void DrawGeometry(Matrix world)
        {
            cache.ApplyGlobals(instance,settings);
            instance.ApplyPass(RenderContext, 0);
            splines.Splines.Geometry.Draw(RenderContext);
        }
        protected override void PrepareRender()
        {
            // The spline object is updated here, just before its buffers are read, rather than in
            // a DoUpdate override.
            if (splines != null) splines.Update(this, settings);

            // Binds with a null input layout; the point data is handed to the shader as the shader
            // views set below.
            splines.Splines.Geometry.Bind(settings.RenderContext, (InputLayout)null);

            material.ApplySemantic(instance);
            ShaderInstance.SetBySemantic("TESSELATIONFACTOR", tessfactor.Value * 64.0f);
            ShaderInstance.SetBySemantic("CONTROLPOINTSBUFFER", splines.Splines.PositionBuffer.ShaderView);
            ShaderInstance.SetBySemantic("VERTEXPERSPLINE", splines.Splines.VertexCountPerSpline);
            ShaderInstance.SetBySemantic("CONTROLPOINTSPERSPLINE", splines.Splines.ControlPointPerSpline);
            ShaderInstance.SetBySemantic("USERADIUS", splines.Splines.UseRadius);
            ShaderInstance.SetBySemantic("RADIUS", radius.Value);

            // The radius buffer is set only when the spline object reports UseRadius; otherwise
            // the shader gets only the flag and the single Radius value.
            if (splines.Splines.UseRadius) ShaderInstance.SetBySemantic("SPLINERADIUSBUFFER", splines.Splines.RadiusBuffer.ShaderView);
        }
        protected override bool AutoSelectTechnique
        {
            get { return true; }
        }


    }
}

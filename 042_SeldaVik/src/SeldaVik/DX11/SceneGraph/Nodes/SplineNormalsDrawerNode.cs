/*
 * Draws connected spline geometry with the forward.splines.SplineNormals effect. The shader
 * receives the spline control-point buffer, the per-spline vertex and control-point counts, a
 * tessellation factor and a radius. OnRender sets these values and then calls DrawGeometry with an
 * identity world. DrawGeometry relies on the settings stored by that render and on a spline still
 * being connected. The node reports no bounding box.
 */
using SeldaVik.API;
using FeralTic.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Common;
using SeldaVik.API.DX11;
using SharpDX.DXGI;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.D3DCompiler;
using SeldaVik.DX11.SceneGraph.Nodes;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name="SplineNormals",Category="Materials",SubCategory="Forward",SystemName="flt.dx11.sg.fmat.splinenormals")]
    public class SplineNormalsDrawerNode : SceneGraphRenderObjectNode,IRenderableObject
    {
        /// <summary>
        /// Tracks the connected spline object; Interface is null when none is connected, and each
        /// render starts by checking it.
        /// </summary>
        GenericHandler<ISplineGeometryObject> splinehandler;
        EffectInstance instance;
        RenderSemanticCache cache = new RenderSemanticCache();
        SceneGraphSettings settings;
        INodeParameter<float> tessfactor;
        INodeParameter<float> radius;
        public FeralTic.DX11.IDxGeometry CurrentGeometry { get; set; }
        protected override void Initialized()
        {
            splinehandler = new GenericHandler<ISplineGeometryObject>(Container);
            DX11Effect effect = ShaderManager.Instance.GetShader("forward.splines.SplineNormals");

            // The tessellation parameter is limited to 0..1 on the node and scaled by 64 when it
            // is sent to the shader.
            tessfactor = Container.CreateParameter<float>("Tess Factor", 0.1f).SetLimit(0.0f,1.0f);
            radius = Container.CreateParameter<float>("Radius", 0.05f);

            cache.Initialize(effect);
            instance = new EffectInstance(RenderContext.Device, effect);
        }

        protected override void OnAfterRender(IRenderObject parent, SceneGraphSettings settings)
        {
        }
        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
            // With no spline connected, no technique, stage or parameter is touched this frame.
            if (splinehandler.Interface == null) return;
            ISplineGeometryObject spline = splinehandler.Interface;

            this.settings = settings;
            ShaderInstance.SelectTechnique("Render");
            RenderContext.ClearShaderStages();
            // Bound without an input layout; control points reach the shader through
            // CONTROLPOINTSBUFFER.
            spline.Splines.Geometry.Bind(RenderContext, null);

            settings.SetGlobalSemantics(instance,cache);
            // Example: the default 0.1 sends 6.4, and the top of the range, 1.0, sends 64.
            ShaderInstance.SetBySemantic("TESSELATIONFACTOR", tessfactor.Value * 64);
            ShaderInstance.SetBySemantic("CONTROLPOINTSBUFFER", spline.Splines.PositionBuffer.ShaderView);
            ShaderInstance.SetBySemantic("VERTEXPERSPLINE", spline.Splines.VertexCountPerSpline);
            ShaderInstance.SetBySemantic("CONTROLPOINTSPERSPLINE", spline.Splines.ControlPointPerSpline);
            ShaderInstance.SetBySemantic("RADIUS", radius.Value);
            
            DrawGeometry(Matrix.Identity);
        }
        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            splinehandler.ApplyIfNotNull(s => s.Update(this,settings));
        }
        protected override bool AllowControllers
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Applies only the world semantics, then pass 0, and draws the spline geometry fetched
        /// again from the handler. It assumes OnRender ran earlier in this render and that a spline
        /// is still connected.
        /// </summary>
        public void DrawGeometry(Matrix world)
        {
            settings.World = world;
            cache.ApplyWorld(instance, settings);
            instance.ApplyPass(RenderContext, 0);
            splinehandler.Interface.Splines.Geometry.Draw(RenderContext);
        }
        public EffectInstance ShaderInstance
        {
            get { return instance; }
        }
        public bool HasBoundingBox
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Returns a default-constructed box, and HasBoundingBox already reports false.
        /// </summary>
        public BoundingBox BoundingBox
        {
            get { return new BoundingBox(); }
        }
    }
}

/*
 * Draws splines from a connected spline geometry object with the "forward.splines.SplineSolid"
 * effect and a tessellation factor, radius and color. OnUpdate updates the spline input with the
 * parent. OnRender binds the spline geometry and sets the shader values. It then hands the draw to
 * a RenderControllerHandler built around the renderable.
 */
using SeldaVik;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.Rendering.Splines;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core.DX11;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "Spline", Category = "Materials", SubCategory = "Forward", SystemName = "flt.dx11.sg.fmat.splineforwardcolor")]
    public class SplineSolidColorDrawerNode : SceneGraphRenderObjectNode
    {
        GenericHandler<ISplineGeometryObject> splinehandler;
        SimpleRenderableObject<ISplineGenerator> renderable;
        RenderControllerHandler controllers;
        
        INodeParameter<float> tessfactor;
        INodeParameter<float> radius;

        INodeParameter<SharpDX.Color4> color;

        protected override void Initialized()
        {
            this.splinehandler = new GenericHandler<ISplineGeometryObject>(Container);

            using (var effect = EffectManager.Instance.GetEffect("forward.splines.SplineSolid"))
            {
                this.renderable = SimpleRenderableObject<ISplineGenerator>.FromEffect(this.Container.RenderDevice, effect, (drawable, ctx) =>
                  {
                      // The callback only draws the generator's geometry; binding is done in
                      // OnRender before the controllers run it.
                      drawable.Geometry.Draw(ctx);
                  });
            }

            this.controllers = new RenderControllerHandler(this.Container, this.renderable);

            this.color = this.Container.CreateParameter<SharpDX.Color4>("Color", SharpDX.Color4.White);

            // Kept between 0 and 1; it is scaled by 64 when sent to the shader.
            this.tessfactor = this.Container.CreateParameter<float>("Tess Factor", 0.1f).SetLimit(0f, 1f);

            this.radius = this.Container.CreateParameter<float>("Radius", 0.05f);
        }


        protected override void OnUpdate(Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            if (this.splinehandler.HasInterface)
            {
                this.splinehandler.Interface.Update(parent, settings);
            }
        }

        protected override void OnRender(Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            // With no spline input the interface is null and nothing is drawn.
            if (this.splinehandler.Interface == null) return;

            var drawable = this.splinehandler.Interface; 

            this.RenderContext.ClearShaderStages();

            var splineGen = this.splinehandler.Interface.Splines;
            // The spline geometry is bound on the node's render context, with no layout passed,
            // before globals and shader values are applied.
            splineGen.Geometry.Bind(RenderContext, layout: null);
            this.renderable.ApplyGlobals(settings);

            // With the default 0.1 the shader receives 6.4; the upper limit of 1 gives 64.
            this.renderable.ShaderInstance.SetBySemantic("TESSELATIONFACTOR", this.tessfactor.Value * 64);
            this.renderable.ShaderInstance.SetBySemantic("CONTROLPOINTSBUFFER", drawable.Splines.PositionBuffer.ShaderView);
            // Vertex and control-point counts per spline come from the generator, so the shader
            // follows the input's layout, not a node setting.
            this.renderable.ShaderInstance.SetBySemantic("VERTEXPERSPLINE", drawable.Splines.VertexCountPerSpline);
            this.renderable.ShaderInstance.SetBySemantic("CONTROLPOINTSPERSPLINE", drawable.Splines.ControlPointPerSpline);
            this.renderable.ShaderInstance.SetBySemantic("RADIUS", this.radius.Value);
            this.renderable.ShaderInstance.SetByName("Color", this.color.Value);
            this.controllers.Draw(parent, settings);

        }

        public override void Dispose()
        {
            base.Dispose();
            this.renderable.ShaderInstance.Dispose();
        }
    }
}

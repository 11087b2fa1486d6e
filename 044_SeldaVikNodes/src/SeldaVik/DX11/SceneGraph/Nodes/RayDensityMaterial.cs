/*
 * Two forward materials that draw a connected 3D texture with a full-screen triangle and a volume
 * effect. RayDensity keeps one resource, casts its texture to 3D and shades it with two colours, a
 * scale and a gamma. RayDensityGradient collects any number of resources and needs both a 3D
 * texture and a 1D colour texture among them. In both nodes, OnUpdate drives the connected
 * resources' Update, which for the fluid texture nodes steps the solver. OnRender binds the
 * parameters, applies the scene globals and then calls DrawGeometry to issue the draw.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Nodes.DX11;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Runtime;
using SharpDX;
using SharpDX.Direct3D11;
using System.Collections.Generic;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "RayDensity", Category = "Materials", SubCategory = "Forward", SystemName = "flt.dx11.sg.fmat.raydensity")]
    public class RayDensityNode : SceneGraphRenderObjectNode, IDrawableObject
    {
        /// <summary>
        /// Set and cleared by the sink events below. Only the most recently connected
        /// IResourceObject is kept.
        /// </summary>
        IResourceObject resource;

        EffectInstance instance;
        SceneGraphSettingsBinder binder;

        INodeParameter<float> zoom;
        INodeParameter<Color4> col1, col2;
        INodeParameter<float> scale;
        INodeParameter<float> gamma;
        EffectShaderResourceVariable vartexture;

        protected override void Initialized()
        {
            Container.AddHandler<IResourceObject>(false);
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            // The effect is only needed to build the instance and to look up the texture variable,
            // and it is disposed at the end of Initialized.
            var eff = EffectManager.Instance.GetEffect("forward.RayDensity");
            instance = new EffectInstance(RenderContext.Device, eff);
            binder = new SceneGraphSettingsBinder(instance);

            zoom = Container.CreateParameter<float>("Zoom", 1.0f);
            col1 = Container.CreateParameter<Color4>("Color 1", Color4.Black);
            col2 = Container.CreateParameter<Color4>("Color 2", Color4.White);
            scale = Container.CreateParameter<float>("Scale", 1.0f);
            gamma = Container.CreateParameter<float>("Gamma", 1.0f);
            // Looked up once and kept, so OnRender sets the texture without a per-frame semantic
            // lookup.
            vartexture = instance.Effect.GetVariableBySemantic("SPEEDTEXTURE").AsShaderResource();
            eff.Dispose();
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IResourceObject)
            {
                resource = (IResourceObject)instance;
            }
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            // Any IResourceObject that disconnects clears the field, even one that was not the
            // stored resource.
            if (instance is IResourceObject)
            {
                resource = null;
            }
        }

        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
            if (resource == null)
                return;

            // The resource must supply a 3D texture. Any other type makes the cast throw, and a
            // null texture fails at the Width read below.
            var texture = (IDxTexture3D)resource.Resource;

            RenderContext.ClearShaderStages();
            // Clearing the shader stages first drops shaders left over from earlier draws. The
            // full-screen triangle bound here serves the three-vertex draw in DrawGeometry.
            RenderDevice.Primitives.FullScreenTriangle.Bind(RenderContext);

            instance.SetBySemantic("ZOOM", zoom.Value);
            instance.SetBySemantic("COLORSCALE", scale.Value);
            // Taken from the texture's own size, so a 64 by 64 by 64 volume gives (64,64,64).
            instance.SetBySemantic("VOLUMEDIMENSIONS", new Vector3(texture.Width, texture.Height, texture.Depth));
            instance.SetBySemantic("COLOR0", col1.Value);
            instance.SetBySemantic("COLOR1", col2.Value);
            instance.SetBySemantic("GAMMA", gamma.Value);
            vartexture.SetResource(texture.ShaderView);

            binder.ApplyGlobals(settings);

            DrawGeometry(settings, Matrix.Identity, 0);

        }

        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            if (resource != null)
            {
                // For the fluid texture nodes, this runs the solver's Solve.
                this.resource.Update(this, settings);
            }
        }

        public void DrawGeometry(SceneGraphSettings sceneSettings, Matrix world, int index)
        {
            // The world matrix is applied before ApplyPass so the pass picks up the values the
            // binder just set.
            sceneSettings.ApplyWorldMatrix(world);
            binder.ApplyWorld(sceneSettings);

            instance.ApplyPass(RenderContext, 0);
            // Three vertices and no index buffer, drawing the one bound full-screen triangle.
            RenderContext.Context.Draw(3, 0);
        }
    }

    [SceneGraphNode(Name = "RayDensity", Category = "Materials", SubCategory = "Gradient", SystemName = "flt.dx11.sg.fmat.raydensitygradient")]
    public class RayDensityGradientNode : SceneGraphRenderObjectNode, IDrawableObject
    {
        /// <summary>
        /// Holds every connected IResourceObject in connection order, and OnUpdate scans it every
        /// frame.
        /// </summary>
        List<IResourceObject> resources = new List<IResourceObject>();

        EffectInstance instance;
        SceneGraphSettingsBinder binder;

        INodeParameter<float> zoom;
        INodeParameter<float> scale;
        EffectShaderResourceVariable vartexture;
        EffectShaderResourceVariable varColorTexture;

        /// <summary>
        /// Rebuilt in each OnUpdate, and OnRender draws nothing until both are found.
        /// </summary>
        IDxTexture3D td;
        IDxTexture1D cd;

        protected override void Initialized()
        {
            Container.AddHandler<IResourceObject>(true);
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            var eff = EffectManager.Instance.GetEffect("forward.RayDensityGradient");
            instance = new EffectInstance(RenderContext.Device, eff);
            binder = new SceneGraphSettingsBinder(instance);

            zoom = Container.CreateParameter<float>("Zoom", 1.0f);
            scale = Container.CreateParameter<float>("Scale", 1.0f);
            vartexture = instance.Effect.GetVariableBySemantic("SPEEDTEXTURE").AsShaderResource();
            varColorTexture = instance.Effect.GetVariableBySemantic("COLORTEXTURE").AsShaderResource();
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IResourceObject)
            {
                resources.Add((IResourceObject)instance);
            }
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IResourceObject)
            {
                // List.Remove drops only the first matching entry, so a resource connected twice
                // remains in the list once.
                resources.Remove((IResourceObject)instance);
            }
        }

        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
            if (td == null || cd == null)
                return;
            RenderContext.ClearShaderStages();
            RenderDevice.Primitives.FullScreenTriangle.Bind(RenderContext);

            instance.SetBySemantic("ZOOM", zoom.Value);
            instance.SetBySemantic("TEXTURESCALE", scale.Value);
            instance.SetBySemantic("VOLUMEDIMENSIONS", new Vector3(td.Width, td.Height, td.Depth));

            vartexture.SetResource(td.ShaderView);
            varColorTexture.SetResource(cd.ShaderView);
            binder.ApplyGlobals(settings);

            DrawGeometry(settings, Matrix.Identity, 0);

        }

        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            td = null;
            cd = null;
            // Later matches win: with two 3D resources connected, the one later in the list is
            // drawn. Each resource is updated before its Resource is read, so a fluid texture node
            // has already stepped its solver.
            foreach (var c in this.resources)
            {
                c.Update(this, settings);
                // A resource whose texture is neither 3D nor 1D is still updated but is not used
                // for drawing.
                if(c.Resource is IDxTexture3D)
                {
                    td = c.Resource as IDxTexture3D;
                }
                if (c.Resource is IDxTexture1D)
                {
                    cd = c.Resource as IDxTexture1D;
                }
            }
        }


        public void DrawGeometry(SceneGraphSettings sceneSettings, Matrix world, int index)
        {
            sceneSettings.ApplyWorldMatrix(world);
            binder.ApplyWorld(sceneSettings);

            instance.ApplyPass(RenderContext, 0);
            // Same three-vertex full-screen draw as RayDensityNode, here with both the volume and
            // the colour texture bound.
            RenderContext.Context.Draw(3, 0);
        }
    }
}

/*
 * Draws sprites from up to two connected sources in one render call. One is a vertex geometry
 * object, drawn through an input layout. The other is a compute geometry object whose positions,
 * and optionally per-point sizes, come from buffers. Sink connect and disconnect events fill and
 * clear the geometry, compute and resource slots, and OnUpdate forwards updates to whichever are
 * set. OnRender picks a textured or plain technique, sets aspect, radius and colour, and applies
 * scene matrices with an identity world. It then draws each source that is present.
 */
using SeldaVik.API;
using SeldaVik.DX11.Interfaces;
using SeldaVik.API.DX11;
using SeldaVik.Runtime;
using SharpDX;
using FeralTic.DX11;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;
using SeldaVik.Core.Model;
using FeralTic.DX11.Resources;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    using SceneGraph;
    [SceneGraphNode(Name = "SpritesWeight", Category = "Materials", SubCategory = "Forward", SystemName = "flt.dx11.sg.fmat.spritesweight")]
    public class SpriteWeightNode : SceneGraphRenderObjectNode
    {
        IGeometryObject geometry;
        IComputeGeometryObject compute;
        IResourceObject resource;
        EffectInstance instance;
        SceneGraphSettingsBinder settingsBinder;
        /// <summary>
        /// Built lazily against pass 0's input signature and the current geometry. It is disposed
        /// and nulled whenever geometry connects or disconnects, so it is rebuilt for the new
        /// vertex format.
        /// </summary>
        InputLayout layout;
        INodeParameter<float> radius;
        INodeParameter<bool> ratioFromViewport;
        INodeParameter<int> sizeChannel;
        INodeParameter<int> alphaChannel;
        INodeParameter<SharpDX.Color4> color;
        DX11NullIndirectDrawer indirectDrawer;
        protected override void Initialized()
        {
            this.Container.AddHandler<IGeometryObject>(true);
            this.Container.AddHandler<IResourceObject>(true);
            this.Container.AddHandler<IComputeGeometryObject>();
            this.Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            DX11Effect effect = SeldaVik.DX11.EffectManager.Instance.GetEffect("forward.SpritesWeight");
            instance = new EffectInstance(base.RenderContext.Device, effect);
            settingsBinder = new SceneGraphSettingsBinder(instance);

            radius = this.Container.CreateParameter<float>("Radius", 0.01f);
            sizeChannel = this.Container.CreateParameter<int>("Size Channel", -1);
            alphaChannel = this.Container.CreateParameter<int>("Alpha Channel", -1);
            ratioFromViewport = this.Container.CreateParameter<bool>("Viewport Ratio", false);
            color = this.Container.CreateParameter<Color4>("Color", Color.White);
            indirectDrawer = new DX11NullIndirectDrawer(this.Container.RenderDevice);
            indirectDrawer.Update(this.Container.RenderDevice, 1, 1);
            // The local effect handle is disposed once the instance and its binder have been
            // created from it.
            effect.Dispose();
        }

        public override void Dispose()
        {
            base.Dispose();
            if(layout!=null)layout.Dispose();
        }

        /// <summary>
        /// Each interface test is independent, so one connected object that implements several
        /// interfaces fills several slots.
        /// </summary>
        void Sink_SubObjectConnected(object instance)
        {
            if(instance is IGeometryObject)
            {
                geometry = instance as IGeometryObject;
                if (layout != null)
                {
                    layout.Dispose();
                    layout = null;
                }
            }

            if(instance is IResourceObject)
            {
                resource = instance as IResourceObject;
                
            }

            if (instance is IComputeGeometryObject)
            {
                compute = instance as IComputeGeometryObject;
            }
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            // Disconnecting any geometry object clears the slot and drops the layout, whichever
            // object was stored.
            if (instance is IGeometryObject)
            {
                geometry = null;
                if (layout != null)
                {
                    layout.Dispose();
                    layout = null;
                }
            }

            if (instance is IResourceObject)
            {
                resource = null;

            }

            if (instance is IComputeGeometryObject)
            {
                compute = null;
            }
        }

        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
            // With neither geometry source connected nothing is drawn; a connected resource alone
            // is not enough.
            if (geometry == null && compute==null)
                return;
            if (geometry != null)
            {
                if (layout == null)
                {
                    // ValidateLayout gets the layout by reference and pass 0's signature; the
                    // result is reused until the geometry slot changes.
                    geometry.Geometry.ValidateLayout(instance.GetPass(0).Description.Signature, ref layout);
                }

                geometry.Geometry.Bind(base.RenderContext, layout);

                // The textured technique is chosen only when a resource is connected and actually
                // holds a texture; otherwise the plain sprite technique is used.
                if (resource != null)
                {
                    if (resource.Resource != null)
                    {
                        instance.SelectTechnique("RenderSpriteTextured");
                        instance.SetBySemantic("SPRITETEXTURE", resource.Resource.ShaderView);
                    }
                    else
                        instance.SelectTechnique("RenderSprite");
                }
                else
                    instance.SelectTechnique("RenderSprite");

                if (ratioFromViewport.Value)
                {
                    // ASPECTX is the first viewport's height over its width, for example 1080 /
                    // 1920 = 0.5625. When Viewport Ratio is off it is 1.
                    var vp = base.RenderContext.Context.Rasterizer.GetViewports<ViewportF>()[0];
                    var rat = vp.Height / vp.Width;
                    instance.SetBySemantic("ASPECTX", rat);
                }
                else
                    instance.SetBySemantic("ASPECTX", 1.0f);

                instance.SetBySemantic("SPRITERADIUS", radius.Value);
                instance.SetBySemantic("SPRITECOLOR", new Color4(color.Value));

                settingsBinder.ApplyGlobals(settings);
                // The world matrix is identity, so geometry positions go through only the scene's
                // view and projection.
                settings.ApplyWorldMatrix(Matrix.Identity, false);
                settingsBinder.ApplyWorld(settings);

                instance.ApplyPass(base.RenderContext, 0);

                geometry.Geometry.Draw(base.RenderContext);
            }

            // The compute path also needs its vertex data to exist. When both sources are
            // connected, both paths run and draw.
            if(compute != null && compute.Geometry.Vertices!=null)
            {
                compute.Geometry.Bind(base.RenderContext, PrimitiveTopology.PointList);
                // The draw call is prepared here, before the technique and parameters are set, and
                // is issued by Draw after the pass is applied.
                compute.Geometry.GenerateDrawCall(base.RenderContext, 1);

                if (resource != null)
                {
                    if (resource.Resource != null)
                    {
                        instance.SelectTechnique("RenderSpriteBufferTextured");
                        instance.SetBySemantic("SPRITETEXTURE", resource.Resource.ShaderView);
                    }
                    else
                        instance.SelectTechnique("RenderSpriteBuffer");
                }
                else
                    instance.SelectTechnique("RenderSpriteBuffer");

                if (ratioFromViewport.Value)
                {
                    var vp = base.RenderContext.Context.Rasterizer.GetViewports<ViewportF>()[0];
                    var rat = vp.Height / vp.Width;
                    instance.SetBySemantic("ASPECTX", rat);
                }
                else
                    instance.SetBySemantic("ASPECTX", 1.0f);

                instance.SetBySemantic("SPRITERADIUS", radius.Value);
                instance.SetBySemantic("SPRITECOLOR", new Color4(color.Value));

                instance.SetBySemantic("POSITIONBUFFER", compute.Geometry.Vertices.PositionBuffer.ShaderView);

                // Sizes come from a weight buffer only when the channel indexes an existing one.
                // With 2 buffers, channel 1 is used, while the default -1 or a value of 2 set
                // USESIZE to false.
                if(compute.Geometry.Vertices.WeightBufferCount>0 && sizeChannel.Value >=0 && sizeChannel.Value < compute.Geometry.Vertices.WeightBufferCount)
                {
                    instance.SetBySemantic("USESIZE", true);
                    instance.SetBySemantic("SIZEBUFFER", compute.Geometry.Vertices.GetWeightBuffer(sizeChannel.Value).ShaderView);
                }
                else
                {
                    instance.SetBySemantic("USESIZE", false);
                }


                settingsBinder.ApplyGlobals(settings);
                settings.ApplyWorldMatrix(Matrix.Identity, false);
                settingsBinder.ApplyWorld(settings);

                instance.ApplyPass(base.RenderContext, 0);

                compute.Geometry.Draw(base.RenderContext);

                // Pipeline stages are cleared only after the buffer draw; the geometry path above
                // leaves its bindings in place.
                base.RenderContext.ClearPipelineStages();
            }
        }

        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            if(geometry!=null)
            geometry.Update(this, settings);
            if (resource != null)
            {
                resource.Update(this, settings);
            }
            if (compute != null)
                compute.Update(this, settings);
        }
    }
}

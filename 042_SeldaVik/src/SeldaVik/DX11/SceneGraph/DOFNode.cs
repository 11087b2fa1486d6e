/*
 * Applies depth of field in up to three steps. Pass 0 of the DOF effect writes a one-channel
 * half-float blur mask from the depth texture, the near and far planes and the focus pins.
 * GaussianBlur then blurs the last target, and pass 1 mixes sharp and blurred by the mask into a
 * new target. When a Bokeh node is connected and enabled, it receives the mask and the mixed
 * image, and its result is returned instead.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using EvveTo;
using EvveTo.PostProcessing;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.DXGI;

namespace SeldaVik.DX11.SceneGraph
{
    /// <summary>
    /// Depth of field: the image is blurred where the view depth lies outside Focus Distance by
    /// more than Focus Range. The depth blur (0 sharp .. 1 blurred) is written first, the input is
    /// blurred (GaussianBlur) and mixed with the sharp input by it; a connected, enabled Bokeh node
    /// then draws its sprites from both.
    /// </summary>
    [SceneGraphNode(Name = "DOF", Category = "Post", SubCategory = "Standard", SystemName = "flt.dx11.sg.post.dof")]
    public class DOFNode : SceneGraphPostProcessorNode
    {
        private INodeParameter<float> focus;
        private INodeParameter<float> range;
        private INodeParameter<float> width;

        private GenericHandler<IBokehObject> bokeh;

        private GaussianBlur blur;
        private EffectInstance shader;

        protected override void Initialized()
        {
            this.focus = Container.CreateParameter<float>("Focus Distance", 5f);
            this.range = Container.CreateParameter<float>("Focus Range", 2f);
            this.width = Container.CreateParameter<float>("Blur Width", 4f);

            this.bokeh = new GenericHandler<IBokehObject>(Container);

            this.blur = new GaussianBlur();
            this.blur.Initialize(RenderDevice, SeldaVik.DX11.EffectManager.Instance);
            this.blur.Properties = new GaussianBlurProperties();

            this.shader = SeldaVik.DX11.EffectManager.Instance.GetInstance(RenderDevice, new ShaderElement("post", "DOF"));
        }

        public override DX11RenderTarget2D Apply(PostProcessorSettings settings)
        {
            var context = settings.RenderContext;
            var input = settings.LastTarget;

            // Locked from the pool at the input's size; each return path below unlocks it once
            // nothing needs it.
            DX11RenderTarget2D depthblur = RenderDevice.ResourcePool.LockRenderTarget(input.Width, input.Height, Format.R16_Float).Element;
            this.shader.SetBySemantic("DEPTHTEXTURE", settings.DepthTexture.ShaderView);
            this.shader.SetByName("NearFar", new Vector2(settings.CameraData.NearPlane, settings.CameraData.FarPlane));
            this.shader.SetByName("FocusDistance", this.focus.Value);
            this.shader.SetByName("FocusRange", this.range.Value);
            context.RenderTargetStack.Push(depthblur);
            RenderDevice.Primitives.ApplyFullTriVS(context);
            this.shader.ApplyPass(context, 0);
            RenderDevice.Primitives.FullScreenTriangle.Draw(context);
            context.RenderTargetStack.Pop();
            context.CleanUpPS();

            this.blur.InputTexture = input;
            // Copied on every Apply, so a change to the Blur Width pin shows on the next frame.
            this.blur.Properties.Width = this.width.Value;
            DX11RenderTarget2D blurred = this.blur.Process(context);

            // Same size and format as the input, so the mixed image can stand in for it further
            // down the chain.
            DX11RenderTarget2D result = RenderDevice.ResourcePool.LockRenderTarget(input.Width, input.Height, input.Format).Element;
            this.shader.SetBySemantic("INPUTTEXTURE", input.ShaderView);
            this.shader.SetBySemantic("BLURTEXTURE", blurred.ShaderView);
            this.shader.SetBySemantic("DEPTHBLURTEXTURE", depthblur.ShaderView);
            context.RenderTargetStack.Push(result);
            RenderDevice.Primitives.ApplyFullTriVS(context);
            this.shader.ApplyPass(context, 1);
            RenderDevice.Primitives.FullScreenTriangle.Draw(context);
            context.RenderTargetStack.Pop();
            context.CleanUpPS();
            // The blurred image is only read by pass 1 and goes back to the pool at once; the mask
            // stays locked because the bokeh may still need it.
            RenderDevice.ResourcePool.Unlock(blurred);

            if (this.bokeh.HasInterface && this.bokeh.Interface.Enabled)
            {
                // The Bokeh node reads both the mask and the mixed image; once it returns, both
                // are unlocked and its own target is returned.
                DX11RenderTarget2D sprites = this.bokeh.Interface.Apply(settings, depthblur, result);
                RenderDevice.ResourcePool.Unlock(depthblur);
                RenderDevice.ResourcePool.Unlock(result);
                return sprites;
            }

            // Without bokeh, only the mask is released; the mixed target is returned still locked.
            RenderDevice.ResourcePool.Unlock(depthblur);
            return result;
        }
    }
}

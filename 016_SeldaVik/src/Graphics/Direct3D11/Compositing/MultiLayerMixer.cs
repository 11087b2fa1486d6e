/*
 * Composites a list of layers into one RGBA8 image on the GPU. SetProperties keeps the layers that
 * have an input texture and makes sure the shared target matches the requested size. Apply then
 * copies the first kept layer into the target with a blit. It draws each following layer over it
 * with a blend pipeline chosen from that layer's mask and lookup settings. The filtered list and
 * the target are state shared by the two calls, so Apply must follow a SetProperties call that
 * returned true, and Result reads the target afterwards.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.IO;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Mathematics;
using BufferDescription = SharpDX.Direct3D11.BufferDescription;
using Half = SharpDX.Half;
using SharpDX.Direct3D;
using SeldaVik.Library.Graphics.Direct3D11;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public class MultiLayerMixer : IDisposable
    {
        /// <summary>
        /// Per-layer pixel-shader constants. Alpha and MaskAlpha are both taken from the layer's
        /// Opacity, and InvertMask is 1 or 0.
        /// </summary>
        struct cbParams
        {
            public float Alpha;
            public float MaskAlpha;
            public int InvertMask;
        }

        readonly Direct3D11GraphicsDevice graphicsDevice;
        BlitShaders blitShaders;
        TypedLoadUAVShaders blendShaders_Basic;
        TypedLoadUAVShaders_Mask blendShaders_Mask;
        TypedLoadUAVShaders_Lookup blendShaders_Lookup;
        TypedLoadUAVShaders_LookupMask blendShaders_LookupMask;
        TypedLoadUAVShaders_LookupPacked blendShaders_LookupMaskPacked;
        /// <summary>
        /// Holds the transposed texture transform for the vertex stage at slot 0, rewritten before
        /// every draw.
        /// </summary>
        DynamicConstantBuffer textureTransformBuffer;
        /// <summary>
        /// Holds the per-layer cbParams values for the pixel stage at slot 0.
        /// </summary>
        DynamicConstantBuffer constantBuffer;
        AliasedBlendTargetResource blendTarget;
        /// <summary>
        /// frameBuffer renders into the target's render view for the first copy. nullFrameBuffer
        /// has only the target's size and no render target, and is used for the blend draws.
        /// </summary>
        FrameBufferView frameBuffer;
        FrameBufferView nullFrameBuffer;
        /// <summary>
        /// Reused across calls and cleared by SetProperties, so it is rebuilt each time rather than
        /// reallocated.
        /// </summary>
        List<BlendUnit> filtered = new List<BlendUnit>(32);

        /// <summary>
        /// Creates the two constant buffers and obtains six shader collections from the device's
        /// factory. The blend target is not created here; SetProperties creates it on first use.
        /// </summary>
        public MultiLayerMixer(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            textureTransformBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Matrix>();
            constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
            blitShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection( () => new BlitShaders(this.graphicsDevice),
                SchaderCollectionStorage.Default);
            blendShaders_Basic = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TypedLoadUAVShaders>(SchaderCollectionStorage.Default);
            blendShaders_Mask = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TypedLoadUAVShaders_Mask>(SchaderCollectionStorage.Default);
            blendShaders_Lookup = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TypedLoadUAVShaders_Lookup>(SchaderCollectionStorage.Default);
            blendShaders_LookupMask = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TypedLoadUAVShaders_LookupMask>(SchaderCollectionStorage.Default);
            blendShaders_LookupMaskPacked = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TypedLoadUAVShaders_LookupPacked>(SchaderCollectionStorage.Default);
        }

        /// <summary>
        /// Shader collections are handed back to the factory with Release, while the buffers and
        /// the blend target are disposed directly.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref textureTransformBuffer);
            Utilities.SafeDispose(ref constantBuffer);
            Utilities.SafeDispose(ref blendTarget);

            graphicsDevice.ShaderCollectionFactory.Release(blitShaders);
            graphicsDevice.ShaderCollectionFactory.Release(blendShaders_Basic);
            graphicsDevice.ShaderCollectionFactory.Release(blendShaders_Mask);
            graphicsDevice.ShaderCollectionFactory.Release(blendShaders_Lookup);
            graphicsDevice.ShaderCollectionFactory.Release(blendShaders_LookupMask);
            graphicsDevice.ShaderCollectionFactory.Release(blendShaders_LookupMaskPacked);
        }

        /// <summary>
        /// Throws a NullReferenceException until a SetProperties call has returned true, since
        /// blendTarget starts as null.
        /// </summary>
        public Texture2dReadView Result => blendTarget.ShaderView;

        // returns false when there are no inputs available
        public bool SetProperties(int width, int height, IReadOnlyList<BlendUnit> blendUnits)
        {
            filtered.Clear();
            for (int i = 0; i < blendUnits.Count; i++)
            {
                if (blendUnits[i].InputTexture != null)
                {
                    filtered.Add(blendUnits[i]);
                }
            }

            if(filtered.Count == 0)
            {
                return false;
            }

            // A size change disposes the old target so that the next block reallocates it. A
            // matching size keeps the existing target and its contents.
            if (blendTarget != null)
            {
                if(width != blendTarget.Size.Width || height != blendTarget.Size.Height)
                {
                    blendTarget.Dispose();
                    blendTarget = null;
                }
            }
            // Both frame buffer views are rebuilt only together with the target, so they always
            // refer to the current one.
            if(blendTarget == null)
            {
                blendTarget = new AliasedBlendTargetResource(graphicsDevice, new Size2(width, height));
                frameBuffer = new FrameBufferView(blendTarget.RenderView);
                nullFrameBuffer = new FrameBufferView(blendTarget.Size);
            }
            return true;
        }

        /// <summary>
        /// Expects filtered to be non-empty; without a prior successful SetProperties, filtered[0]
        /// throws. The state pushed next is popped at the end of the method, and each frame buffer
        /// push inside is matched by a pop.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext context)
        {
            var first = filtered[0];

            // No input layout is attached, so each DrawPoints(3, 0) below issues one triangle with
            // no vertex buffer, and the vertex shader must produce the positions itself.
            context.AttachNullLayout(PrimitiveTopology.TriangleList);
            context.PushState(graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.Solid2d));
            context.ResourceBindings.AttachConstantBuffer(textureTransformBuffer, 0, ResourceBindingStageFlags.Vertex);
            context.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel);

            // Matrices are transposed before upload, matching SharpDX's row-major matrices to
            // HLSL's default column-major constant buffer packing. Only the first layer's
            // transform and sampler affect this copy; its blend mode, opacity, mask and lookup
            // settings are never read.
            var matrix = Matrix.Transpose(filtered[0].Properties.TexTransform);
            context.WriteConstantBuffer(textureTransformBuffer, ref matrix);
            context.SetPipelineState(blitShaders.BlitTextureTexTransform());
            context.PushFrameBuffer(frameBuffer);
            context.ResourceBindings.AttachTextureReadView(first.InputTexture, 0, ResourceBindingStageFlags.Pixel);

            // A layer without its own sampler is sampled at slot 0 with point clamp.
            var sampler = first.Properties.Sampler;
            if (sampler != null)
            {
                context.ResourceBindings.AttachSampler(sampler, 0, ResourceBindingStageFlags.Pixel);
            }
            else
            {
                context.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp), 0, ResourceBindingStageFlags.Pixel);
            }
            // Slot 1 gets linear clamp once here and is not changed in the blend loop, so it stays
            // bound for every blend draw.
            context.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 1, ResourceBindingStageFlags.Pixel);
            context.DrawPoints(3, 0);
            // Popping unbinds the render view before the same texture is bound again through its
            // unordered view below.
            context.PopFrameBuffer();

            // With a single layer the result is just the transformed copy of that layer.
            if (filtered.Count > 1)
            { // blend
                context.PushFrameBuffer(nullFrameBuffer);
                // The accumulated image is bound as an R32_UInt unordered view in output-merger
                // slot 0. This view aliases the RGBA8 texture, so each layer's pixel shader can
                // work on it directly while no render target is bound.
                context.ResourceBindings.AttachTextureWriteViewToOutputMerger(blendTarget.UnorderedView, 0);

                for (int i = 1; i < filtered.Count; i++)
                {
                    var second = filtered[i];

                    // Later layers are drawn in list order, so each one is blended over the result
                    // of all the layers before it.
                    cbParams param2;
                    param2.Alpha = second.Properties.Opacity;
                    param2.MaskAlpha = second.Properties.Opacity;
                    param2.InvertMask = second.Properties.InvertAlphaMask ? 1 : 0;

                    var transform = Matrix.Transpose(second.Properties.TexTransform);
                    context.WriteConstantBuffer(constantBuffer, ref param2);
                    context.WriteConstantBuffer(textureTransformBuffer, ref transform);

                    // A mask or lookup is used only when its texture is present and the layer's
                    // flag is on. For example, EnableAlphaMask set with a null MaskTexture leaves
                    // maskEnabled false, and the layer is drawn without a mask.
                    bool maskEnabled = second.LookupMaskSource.IsMaskEnabled 
                        && second.Properties.EnableAlphaMask;
                    bool lookupEnabled = second.LookupMaskSource.IsLayoutEnabled
                        && second.Properties.EnableLookupTexture;

                    context.ResourceBindings.AttachTextureReadView(second.InputTexture, 0, ResourceBindingStageFlags.Pixel);
                    if(second.Properties.Sampler != null)
                    {
                        context.ResourceBindings.AttachSampler(second.Properties.Sampler, 0, ResourceBindingStageFlags.Pixel);
                    }
                    else
                    {
                        context.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp), 0, ResourceBindingStageFlags.Pixel);
                    }

                    // Layout textures go to slot 1 and masks to slot 2. Nothing is unbound between
                    // layers, so a slot a layer does not use keeps the previous layer's texture
                    // until the detach calls after the loop.
                    if (maskEnabled && lookupEnabled)
                    { // use both
                        context.ResourceBindings.AttachTextureReadView(second.LookupMaskSource.LayoutTexture, 1, ResourceBindingStageFlags.Pixel);
                        context.ResourceBindings.AttachTextureReadView(second.LookupMaskSource.MaskTexture, 2, ResourceBindingStageFlags.Pixel);

                        if(second.LookupMaskSource.IsLayoutPacked)
                        { // packed + mask
                            // Each collection returns a pipeline chosen by the layer's blend mode
                            // and alpha fetch mode.
                            var pipeline = blendShaders_LookupMaskPacked.GetPipelineState(second.Properties.BlendMode, second.Properties.AlphaChannel);
                            context.SetPipelineState(pipeline);
                        }
                        else
                        { // not packed + mask
                            var pipeline = blendShaders_LookupMask.GetPipelineState(second.Properties.BlendMode, second.Properties.AlphaChannel);
                            context.SetPipelineState(pipeline);
                        }

                    }
                    else if (lookupEnabled)
                    { // use lookup only
                        context.ResourceBindings.AttachTextureReadView(second.LookupMaskSource.LayoutTexture, 1, ResourceBindingStageFlags.Pixel);

                        // A packed layout uses the same packed collection as in the mask case
                        // above; only the slot 1 layout is bound in this branch.
                        if(second.LookupMaskSource.IsLayoutPacked)
                        { // packed, no mask
                            var pipeline = blendShaders_LookupMaskPacked.GetPipelineState(second.Properties.BlendMode, second.Properties.AlphaChannel);
                            context.SetPipelineState(pipeline);
                        }
                        else
                        { // not packed, no mask
                            var pipeline = blendShaders_Lookup.GetPipelineState(second.Properties.BlendMode, second.Properties.AlphaChannel);
                            context.SetPipelineState(pipeline);
                        }

                    }
                    else if (maskEnabled)
                    { // use mask only
                        var pipeline = blendShaders_Mask.GetPipelineState(second.Properties.BlendMode, second.Properties.AlphaChannel);
                        context.SetPipelineState(pipeline);

                        context.ResourceBindings.AttachTextureReadView(second.LookupMaskSource.MaskTexture, 2, ResourceBindingStageFlags.Pixel);
                    }
                    else
                    { // normal
                        var pipeline = blendShaders_Basic.GetPipelineState(second.Properties.BlendMode, second.Properties.AlphaChannel);
                        context.SetPipelineState(pipeline);
                    }

                    // A custom viewport limits the draw to that rectangle. Otherwise the viewport
                    // spans the null frame buffer, which has the target's size.
                    if (second.Properties.UseCustomViewport)
                    {
                        context.SetViewport(second.Properties.Viewport);
                    }
                    else
                    {
                        context.SetViewportFromFrameBuffer();
                    }
                    context.DrawPoints(3, 0);
                }
                // The unordered view is unbound before the frame buffer is popped. Direct3D 11
                // does not let a resource be bound for output and as a shader input at once, so
                // this keeps Result usable as a read view.
                context.ResourceBindings.AttachTextureWriteViewToOutputMerger(null, 0);
                context.PopFrameBuffer();
            }
            // Slots 0 to 2 are cleared so that no input, layout or mask texture from the last
            // layer stays bound for later passes.
            context.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
            context.ResourceBindings.DetachResourceReadView(1, ResourceBindingStageFlags.Pixel);
            context.ResourceBindings.DetachResourceReadView(2, ResourceBindingStageFlags.Pixel);
            // Matches the PushState at the start of Apply.
            context.PopState();
        }
    }
}

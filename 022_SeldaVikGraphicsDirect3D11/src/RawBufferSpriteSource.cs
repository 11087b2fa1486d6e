/*
 * Supplies sprite points read from a raw GPU buffer. The caller fills Buffer, OffsetBuffer and
 * Options. Attach turns the renderer's SpriteSinkFlags into SpriteRendererOptions, picks a vertex
 * shader from Options, and takes geometry and pixel shaders from a SpriteShaderSelector. It then
 * binds the buffer and offsets with no input layout and a point-list topology. Draw issues
 * ParticleCount points. Enabled is false while Buffer is null, and SpriteRenderer checks it before
 * calling Attach or Draw.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Graphics.Direct3D11
{
    public class RawBufferSpriteSource : ISpriteSource, IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private SpriteShadersVS_RawBufferSource vertexShaders;
        private SpriteShaderSelector shaderSelector;
        private DynamicConstantBuffer cbuffer;

        /// <summary>
        /// These public fields are read at each Attach and Draw, so changes take effect on the next
        /// call.
        /// </summary>
        public RawBufferSourceOptions Options;
        public RawBufferReadView Buffer;
        public cbSizes OffsetBuffer;

        public struct RawBufferSourceOptions
        {
            public uint ParticleCount;

            public bool EnableColor;
            public bool EnableNormal;
            public bool EnableSize;

            public SpriteShadersVS_RawBufferSource.SliceMode SliceFetchMode;
        }

        /// <summary>
        /// Six uint fields, copied into cbuffer in declaration order by each Attach.
        /// </summary>
        public struct cbSizes
        {
            public uint positionStartOffset;
            public uint colorStartOffset;
            public uint sizeStartOffset;
            public uint normalStartOffset;
            public uint sliceStartOffset;
            public uint particleStride;
        }

        public RawBufferSpriteSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));

            this.graphicsDevice = graphicsDevice;

            shaderSelector = new SpriteShaderSelector(graphicsDevice);
            vertexShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteShadersVS_RawBufferSource>();
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbSizes>();
        }

        public bool Enabled => Buffer != null;

        public void Attach(RenderLayerContext layerContext, SpriteSinkFlags sinkFlags)
        {
            // Each bool tests one bit of the sink flags. For example, SpriteTexture plus AlphaClip
            // enables both texture and clipping.
            bool enableTexture = (sinkFlags & SpriteSinkFlags.SpriteTexture) != 0;
            bool enableTextureArray = (sinkFlags & SpriteSinkFlags.SpriteTextureArray) != 0;
            bool enableClipping = (sinkFlags & SpriteSinkFlags.AlphaClip) != 0;
            bool enableShading = (sinkFlags & SpriteSinkFlags.EnableShading) != 0;

            var context = layerContext.GraphicsContext;

            // Clipping needs a plain texture, not only a texture array. The source never reports
            // texture indices or size to these options, so EnableSize only affects the vertex
            // shader choice.
            SpriteRendererOptions options = new SpriteRendererOptions
            {
                AlphaClip = enableTexture && enableClipping,
                GenerateTexCoord = enableTexture || enableTextureArray,
                PreferShading = enableShading,
                SourceProvidesTextureIndex = false,
                SourceProvidesSize = false,
                EnabledScreenSpaceSizeMap = sinkFlags.HasFlag(SpriteSinkFlags.ScreenSpaceSizeEnabled),
                EnableScreenSpaceColorMap = sinkFlags.HasFlag(SpriteSinkFlags.ScreenSpaceColorEnabled),
                EnableFog = sinkFlags.HasFlag(SpriteSinkFlags.EnableFog)
            };

            // Normals are requested only when the sink asks for shading. Otherwise
            // SourceProvidesNormals is left unset.
            if (enableShading)
            {
                options.SourceProvidesNormals = Options.EnableNormal;
            }
            options.SourceProvidesColor = Options.EnableColor;

            // The vertex shader variant follows options.SourceProvidesNormals, so EnableNormal has
            // no effect on it without shading.
            var vs = vertexShaders.GetVertexShader(
                Options.SliceFetchMode,
                options.SourceProvidesNormals,
                Options.EnableColor,
                Options.EnableSize
                );

            // No vertex buffer or layout is bound. The vertex shader reads the bound raw buffer
            // instead.
            context.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.PointList);
            // The vertex shader fetches each particle from the raw buffer at the offsets in cbuffer.
            context.ResourceBindings.AttachBufferReadView(Buffer, 0, ResourceBindingStageFlags.Vertex);
            // OffsetBuffer is copied to the GPU on every Attach, so edits between frames are
            // picked up.
            context.WriteConstantBuffer(cbuffer, ref OffsetBuffer);
            context.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Vertex);
            var gs = shaderSelector.GetGeometryShader(ref options);
            var ps = shaderSelector.GetPixelShader(ref options);

            context.SetPipelineState(PipelineState.VS_GS_PS(vs, gs, ps));
        }

        public void Dispose()
        {
            shaderSelector.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(vertexShaders);
            SeldaVik.Core.Utilities.SafeDispose(ref cbuffer);
        }

        public void Draw(RenderLayerContext layerContext)
        {
            // The uint count is cast to int for the draw call. For example, 1000 particles gives
            // 1000 points.
            layerContext.GraphicsContext.DrawPoints((int)Options.ParticleCount);
        }
    }
}

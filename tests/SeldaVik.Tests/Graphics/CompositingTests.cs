using System.Collections.Generic;
using System.Linq;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SharpDX;
using SharpDX.DXGI;
using Xunit;

namespace SeldaVik.Tests.Graphics
{
    /// <summary>
    /// Part 016 (2D texture compositing) and part 022 (layer renderer) on the
    /// device stand-in.
    /// </summary>
    public class CompositingTests
    {
        /// <summary>Records every shader descriptor the shader collections ask for.</summary>
        sealed class RecordingByteCodeBuilder : IShaderByteCodeBuilder
        {
            public readonly List<ShaderDescriptor> Requested = new List<ShaderDescriptor>();

            public ShaderByteCode GetByteCode(ShaderDescriptor d)
            {
                Requested.Add(d);
                return new Direct3D11DeviceReadbackTests.NamedByteCodeBuilder().GetByteCode(d);
            }

            public string ResolveShaderPath(ShaderDescriptor d) => d.Path;
        }

        static RenderTargetWithReadView CreateTarget(Direct3D11GraphicsDevice device, int width, int height, Format format)
            => RenderTargetWithReadView.FromRenderTarget(device.ResourceFactory.CreateRenderTarget(new Size2(width, height), format, false, MsaaSampleCount.One), false);

        /// <summary>
        /// Two layers blended by the mixer into its own target of the requested size, then
        /// an effect unit applied to the result through the effect processor.
        /// </summary>
        [Fact]
        public void BlendUnitsMixAndAnEffectUnitAppliesToTheResult()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            var bottom = CreateTarget(device, 64, 32, Format.R8G8B8A8_UNorm);
            var top = CreateTarget(device, 64, 32, Format.R8G8B8A8_UNorm);
            var units = new[]
            {
                new BlendUnit { InputTexture = bottom.ReadView, Properties = new BlendUnitProperties() },
                new BlendUnit { InputTexture = top.ReadView, Properties = new BlendUnitProperties { Opacity = 0.5f, BlendMode = ColorBlendMode.Multiply } },
            };

            using (var mixer = new MultiLayerMixer(device))
            using (var processor = new EffectProcessorContext(device))
            {
                Assert.True(mixer.SetProperties(128, 64, units));
                mixer.Apply(device.GraphicsContext);
                Assert.Equal(new Size2(128, 64), mixer.Result.Size);
                Assert.Equal(Format.R8G8B8A8_UNorm, mixer.Result.Format);

                var invert = new InvertEffectUnit(device);
                var result = processor.Apply(mixer.Result, new Size2(128, 64), new[] { EffectCommand.Unit(invert) }, 1.0f, 1.0f);

                Assert.NotSame(mixer.Result, result);
                Assert.Equal(new Size2(128, 64), result.Size);
                invert.Dispose();
            }
        }

        /// <summary>The mixer has nothing to do when no layer has an input texture.</summary>
        [Fact]
        public void MixerWithoutInputsReportsNothingToBlend()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            using (var mixer = new MultiLayerMixer(device))
            {
                Assert.False(mixer.SetProperties(64, 32, new[] { new BlendUnit { Properties = new BlendUnitProperties() } }));
            }
        }

        /// <summary>
        /// A unit asking for a mip chain gets its input through the mip renderer: an 8-bit RGBA
        /// target of the input's size unless an output size is given.
        /// </summary>
        [Fact]
        public void MipRendererTargetTakesTheInputSizeUnlessGivenOne()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            var input = CreateTarget(device, 64, 32, Format.R16G16B16A16_Float);

            using (var mipRenderer = new MipRenderer(device))
            {
                var sameSize = mipRenderer.Apply(input.ReadView);
                Assert.Equal(new Size2(64, 32), sameSize.Size);
                Assert.Equal(Format.R8G8B8A8_UNorm, sameSize.Format);

                Assert.Equal(new Size2(16, 8), mipRenderer.Apply(input.ReadView, new Size2(16, 8)).Size);
            }
        }

        /// <summary>
        /// Two [ShaderBoolMacro]s on a shader array give four variants, each macro 0 or 1, the first
        /// macro as the high bit (the index ColorizeAlphaShaders' pipeline choice computes); a
        /// plain [ShaderMacro] goes into every variant.
        /// </summary>
        [Fact]
        public void BoolMacrosGiveOneShaderVariantPerCombination()
        {
            var builder = new RecordingByteCodeBuilder();
            var device = Direct3D11DeviceReadbackTests.CreateDevice(builder);

            var shaders = device.ShaderCollectionFactory.CreateShaderCollection(() => new ColorizeAlphaShaders(device));

            var variants = builder.Requested.Where(d => d.Path.EndsWith("/ColorizeAlpha.fx")).ToList();
            var plain = variants.Where(d => !d.Defines.Any(m => m.Name == "USE_MASK")).Select(Values).ToList();
            var masked = variants.Where(d => d.Defines.Any(m => m.Name == "USE_MASK" && m.Definition == "1")).ToList();

            Assert.Equal(new[] { "00", "01", "10", "11" }, plain);
            Assert.Equal(4, masked.Count);
            Assert.Equal(ShaderByteCodeType.PixelShader, variants[0].ShaderType);
            device.ShaderCollectionFactory.Release(shaders);
        }

        static string Values(ShaderDescriptor d)
            => d.Defines.First(m => m.Name == "APPLY_LUMINANCE_ALPHA").Definition + d.Defines.First(m => m.Name == "MULTIPLY_LUMINANCE").Definition;

        /// <summary>
        /// The layer renderer's object-ID frame buffer is made for the target size (colour
        /// in the given format, object IDs as 32-bit uints, depth alike), and a solid-colour
        /// layer draws a box into it.
        /// </summary>
        [Fact]
        public void LayerRendererDrawsASolidColourBoxIntoItsObjectIdFrameBuffer()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            using (var frameBuffer = new ObjectIDFrameBuffer(device, new Size2(320, 200), true, Format.R16G16B16A16_Float))
            using (var layerContext = new RenderLayerContext(device, device.GraphicsContext))
            using (var solidColor = new SolidColor(device))
            {
                var box = device.GeometryFactory.CreateBox(new SeldaVik.Core.Graphics.Geometry.Box(1.0f), false, out var boxResources);

                frameBuffer.BeginPass(device.GraphicsContext, Color4.Black, 1.0f);
                layerContext.SetFrameBufferSize(device.GraphicsContext, frameBuffer.Size);
                solidColor.Draw(layerContext, null, box, Matrix.Identity, Color4.White);
                frameBuffer.EndPass(device.GraphicsContext);

                Assert.Equal(new Size2(320, 200), frameBuffer.ColorReadView.Size);
                Assert.Equal(Format.R16G16B16A16_Float, frameBuffer.ColorReadView.Format);
                Assert.Equal(new Size2(320, 200), frameBuffer.ObjectReadView.Size);
                Assert.Equal(Format.R32_UInt, frameBuffer.ObjectReadView.Format);
                Assert.Equal(new Size2(320, 200), frameBuffer.DepthReadView.Size);
                boxResources.Dispose();
            }
        }

        /// <summary>
        /// Attaching the raw-buffer sprite source uploads its offsets and stride into the constant
        /// buffer the vertex shader reads them from.
        /// </summary>
        [Fact]
        public void RawBufferSpriteSourceUploadsItsOffsetsOnAttach()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            using (var layerContext = new RenderLayerContext(device, device.GraphicsContext))
            using (var buffer = device.ResourceFactory.CreateWriteableRawBuffer(28 * 4, new RawBufferBinding(RawBufferReadFlags.ShaderView, RawBufferWriteMode.UnorderedView), null))
            using (var view = buffer.AcquireReadView())
            using (var source = new RawBufferSpriteSource(device))
            {
                source.Buffer = view;
                source.Options.ParticleCount = 4;
                source.Options.EnableColor = true;
                source.OffsetBuffer.colorStartOffset = 12;
                source.OffsetBuffer.particleStride = 28;

                source.Attach(layerContext, SpriteSinkFlags.None);

                var cbuffer = (DynamicConstantBuffer)typeof(RawBufferSpriteSource).GetField("cbuffer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(source);
                var offsets = device.GraphicsContext.ReadbackPipeline.ReadBufferDebug<RawBufferSpriteSource.cbSizes>(cbuffer)[0];
                Assert.Equal(12u, offsets.colorStartOffset);
                Assert.Equal(28u, offsets.particleStride);
            }
        }

        /// <summary>
        /// The spread sprite source takes an empty colour list and no size list as the pins'
        /// one-slice defaults: a count of 1 each beside the positions.
        /// </summary>
        [Fact]
        public void SpreadSpriteSourceTakesAnEmptyColourListAsTheDefault()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            using (var layerContext = new RenderLayerContext(device, device.GraphicsContext))
            using (var source = new SeldaVik.Library.Graphics.Direct3D11.SpreadSpriteSource(device))
            {
                source.This(new SeldaVik.Core.Collections.Spread<Vector3>(new Vector3[3]), new SeldaVik.Core.Collections.Spread<Color4>(), null);
                source.Attach(layerContext, SpriteSinkFlags.None);

                var cbuffer = (DynamicConstantBuffer)typeof(SeldaVik.Library.Graphics.Direct3D11.SpreadSpriteSource).GetField("bufferCountBuffer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(source);
                Assert.Equal(new Int4(3, 1, 1, 0), device.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Int4>(cbuffer)[0]);
            }
        }
    }
}

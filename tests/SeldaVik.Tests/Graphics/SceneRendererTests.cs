using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SharpDX;
using SharpDX.DXGI;
using Xunit;
using SceneRendererClass = SeldaVik.Graphics.Direct3D11.SceneRenderer.SceneRenderer;

namespace SeldaVik.Tests.Graphics
{
    /// <summary>
    /// Part 024 on the device stand-in (shader bytecode named by path and entry point, as in
    /// Direct3D11DeviceReadbackTests): scene rendering, lights and post units.
    /// </summary>
    public class SceneRendererTests
    {
        static RenderTargetWithReadView CreateTarget(Direct3D11GraphicsDevice device, int width, int height, Format format)
            => RenderTargetWithReadView.FromRenderTarget(device.ResourceFactory.CreateRenderTarget(new Size2(width, height), format, false, MsaaSampleCount.One), false);

        static SceneRenderData CreateSceneData(RenderPath path)
        {
            return new SceneRenderData
            {
                RenderSize = new Size2(320, 200),
                renderOptions = new SceneRenderOptions { PrefferedRenderPath = path, ForceUnlit = true },
                opaqueLayers = new Spread<RenderLayerItem>(),
                alphaMaskLayers = new Spread<RenderLayerItem>(),
                transparentLayers = new Spread<RenderLayerItem>(),
                overlayLayers = new Spread<RenderLayerItem>(),
                editorLayers = new Spread<RenderLayerItem>(),
                lights = new List<Spread<Light>>(),
                densityVolumes = new Spread<Texture3dReadView>(),
                lightMaps = new Spread<Texture2dReadView>(),
                postProcessors = new List<ScenePostProcessorDelegate>()
            };
        }

        /// <summary>The deferred path's buffers are made for the requested render size.</summary>
        [Fact]
        public void DeferredSceneTargetsAreMadeForTheRenderSize()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            var data = CreateSceneData(RenderPath.Deferred);

            var renderer = new SceneRendererClass(device);
            renderer.PrepareScene(data);
            renderer.RenderScene(data);

            Assert.Equal(new Size2(320, 200), renderer.GetTexture(SceneTextureKind.Depth).Size);
            Assert.Equal(new Size2(320, 200), renderer.GetTexture(SceneTextureKind.Emissive).Size);
            renderer.Dispose();
        }

        /// <summary>The deferred path draws transparent layers with post processors disabled too.</summary>
        [Fact]
        public void DeferredSceneDrawsTransparentLayersWithPostProcessorsDisabled()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            var data = CreateSceneData(RenderPath.Deferred);
            bool drawn = false;
            data.transparentLayers = new Spread<RenderLayerItem>(new[] { RenderLayerItem.Group("glass", c => drawn = true) });

            var renderer = new SceneRendererClass(device);
            renderer.PrepareScene(data);
            renderer.RenderScene(data);

            Assert.True(drawn);
            renderer.Dispose();
        }

        /// <summary>
        /// Any path but Deferred renders forward: one frame buffer of the render size, with no
        /// emissive target.
        /// </summary>
        [Fact]
        public void OtherRenderPathsRenderForwardWithoutAnEmissiveTarget()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            var data = CreateSceneData(RenderPath.Forward);

            var renderer = new SceneRendererClass(device);
            renderer.PrepareScene(data);
            renderer.RenderScene(data);

            Assert.Equal(new Size2(320, 200), renderer.GetTexture(SceneTextureKind.Depth).Size);
            Assert.Null(renderer.GetTexture(SceneTextureKind.Emissive));
            renderer.Dispose();
        }

        /// <summary>
        /// A pass that left the camera's ratio alone does not write back one saved by an earlier
        /// auto-aspect pass.
        /// </summary>
        [Fact]
        public void CameraBinderKeepsARatioItDidNotChange()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            var layerContext = new RenderLayerContext(device, device.GraphicsContext);
            var binder = new CameraBinder();
            var camera = new Camera { AspectRatio = 1f, AutoAspectRatio = true };
            binder.Begin(device.GraphicsContext, layerContext, camera, new Size2(320, 200), true);
            binder.End(device.GraphicsContext, layerContext, camera);

            camera.AutoAspectRatio = false;
            camera.AspectRatio = 2f;
            binder.Begin(device.GraphicsContext, layerContext, camera, new Size2(320, 200), false);
            binder.End(device.GraphicsContext, layerContext, camera);

            Assert.Equal(2f, camera.AspectRatio);
        }

        /// <summary>
        /// Disabled lights are skipped and point lights wholly outside the camera frustum
        /// are culled; directional lights always stay.
        /// </summary>
        [Fact]
        public void LightProcessorCullsLightsOutsideTheFrustum()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            var frustum = new BoundingFrustum(Matrix.LookAtLH(Vector3.Zero, Vector3.UnitZ, Vector3.UnitY) * Matrix.PerspectiveFovLH(MathUtil.PiOverTwo, 1f, 0.1f, 100f));
            var lights = new List<Light>
            {
                new Light { Enabled = true, LightType = LightType.Point, Position = new Vector3(0, 0, 10), Radius = 1 },
                new Light { Enabled = true, LightType = LightType.Point, Position = new Vector3(0, 0, -50), Radius = 1 },
                new Light { Enabled = false, LightType = LightType.Point, Position = new Vector3(0, 0, 10), Radius = 1 },
                new Light { Enabled = true, LightType = LightType.Spot, Position = new Vector3(0, 0, 20), Radius = 5 },
                new Light { Enabled = true, LightType = LightType.Directional },
            };

            using (var processor = new SceneLightProcessor(device))
            {
                processor.ApplyCulledLights(lights, frustum);
                processor.Write(device.GraphicsContext);

                Assert.Equal(1, processor.PointLightCount);
                Assert.Equal(1, processor.SpotLightCount);
                Assert.Equal(1, processor.DirectionalLightCount);
            }
        }

        /// <summary>
        /// Post units applied to the scene colour get outputs of its size; tonemapping picks
        /// an 8-bit output and the antialiasing after it keeps the format it is given.
        /// </summary>
        [Fact]
        public void PostUnitsWriteTargetsOfTheSceneSizeInTheFormatsTheyPick()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            var sceneColor = CreateTarget(device, 64, 32, Format.R16G16B16A16_Float);
            var register = new ScenePostProcessorRegisterContext();
            register.Register(new TonemapUnit(device));
            register.Register(new FxaaUnit(device));

            var context = new ScenePostProcessorContext(device);
            context.SetSceneResult(new Camera(), sceneColor.ReadView, null, null, null, null);
            context.Apply(device.GraphicsContext, register.Commands, false);

            Assert.Equal(Format.R8G8B8A8_UNorm, context.CurrentTexture.Format);
            Assert.Equal(new Size2(64, 32), context.CurrentTexture.Size);
        }

        /// <summary>Byte code that names the macros it was compiled with.</summary>
        sealed class DefinesByteCodeBuilder : IShaderByteCodeBuilder
        {
            public ShaderByteCode GetByteCode(ShaderDescriptor d)
                => new ShaderByteCode(d.ShaderType, System.Text.Encoding.UTF8.GetBytes(d.Path + "|" + d.EntryPoint + "|" + string.Join(";", d.Defines.Select(m => m.Name + "=" + m.Definition))));

            public string ResolveShaderPath(ShaderDescriptor d) => d.Path;
        }

        /// <summary>The volume fog's sun flag picks the variant compiled with ENABLE_SUN 1.</summary>
        [Fact]
        public void VolumeFogWithSunPicksTheSunVariant()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice(new DefinesByteCodeBuilder());
            var shaders = device.ShaderCollectionFactory.CreateShaderCollection(() => new FogShaders(device));

            var pixelShader = shaders.GetPipelineState_Volume(true, FogShaders.StepCount._2).pixelShader;
            var shader = (SharpDX.Direct3D11.PixelShader)pixelShader.GetType().GetProperty("Shader", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pixelShader);

            Assert.Contains("ENABLE_SUN=1", System.Text.Encoding.UTF8.GetString(shader.Bytecode));
            device.ShaderCollectionFactory.Release(shaders);
        }

        /// <summary>
        /// A shared collection the scene's shader factory builds from a plain constructor has its
        /// shaders loaded.
        /// </summary>
        [Fact]
        public void SharedCollectionFromAConstructorHasItsShadersLoaded()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            var factory = new ShaderCollectionFactory(device, ShaderCollectionFactoryStorage.Shared);
            var shaders = factory.CreateShaderCollection(() => new LinearDepthCOCShaders(device));
            Assert.NotNull(shaders.GetPipelineState(LinearDepthCOCShaders.LinearDepthCOCMode.DepthOnly).pixelShader);
        }

        /// <summary>
        /// Smart ordering runs units only (one a kind); context commands run only in the
        /// registered order.
        /// </summary>
        [Fact]
        public void SmartOrderingDropsContextCommands()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            var sceneColor = CreateTarget(device, 16, 16, Format.R8G8B8A8_UNorm);
            int runs = 0;
            var register = new ScenePostProcessorRegisterContext();
            register.AttachCommand(c => runs++);

            var context = new ScenePostProcessorContext(device);
            context.SetSceneResult(new Camera(), sceneColor.ReadView, null, null, null, null);
            context.Apply(device.GraphicsContext, register.Commands, true);
            Assert.Equal(0, runs);

            context.Apply(device.GraphicsContext, register.Commands, false);
            Assert.Equal(1, runs);
        }
    }
}

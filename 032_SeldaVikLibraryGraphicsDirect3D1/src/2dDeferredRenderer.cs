/*
 * Exposes Direct3D 11 rendering and texture creation as graph nodes. The two scene nodes pack
 * their pin values into a SceneRenderData, render it, and pass the resulting depth, stencil or
 * emissive views out alongside the colour texture. The texture nodes each own one read view: every
 * Create call releases the previous view before building a new one, except the Fresnel ramp, which
 * keeps its view while width and sky term stay the same. The Info functions are stateless and
 * report sizes and formats, returning sentinel values when the input is null.
 */
using System;
using System.Collections.Generic;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Core.Input;
using SharpDX.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Library.Graphics.Direct3D11.Algorithms;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Forward-rendering scene node that owns one SceneForwardRenderer for its whole lifetime and
    /// reuses it on every evaluation.
    /// </summary>
    [ServiceImporter]
    public class SceneForwardRendererNode : IDisposable
    {
        /// <summary>
        /// Set through the Control event sink; when present, its attached control's size replaces
        /// the width and height pins.
        /// </summary>
        IFlareControlState controlState;
        Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Created once in the constructor and released only by Dispose.
        /// </summary>
        SceneForwardRenderer renderer;

        /// <summary>
        /// Write-only sink; assigning null makes later renders fall back to the width and height
        /// pins.
        /// </summary>
        [EventSink]
        public IFlareControlState Control { set { controlState = value; } }

        /// <summary>
        /// The device is required because the renderer is built from it right here; a null device
        /// throws before any GPU object exists.
        /// </summary>
        public SceneForwardRendererNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (null == graphicsDevice)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            this.renderer = new SceneForwardRenderer(graphicsDevice);
        }

        /// <summary>
        /// Renders the four layer spreads with the given camera, lights and environment maps, and
        /// returns the colour output. Both depth views are passed out as well.
        /// </summary>
        [SeldaVik.Runtime.Attributes.Metadata("flt.library.graphics.direct3d11.renderers.sceneForwardRenderer", "RenderForward", "Direct3D11", SubCategory = "Scene", Author = "daldetro", Help = "")]
        [SeldaVik.Runtime.Attributes.Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView RenderSceneToTexture(
            Spread<RenderLayerItem> opaqueLayers,
            Spread<RenderLayerItem> transparentLayers,
            Spread<RenderLayerItem> overlayLayers,
            Spread<RenderLayerItem> editorLayers,
            [Default(1280)] int width,
            [Default(720)] int height,
            [Default(new float[4] { 0, 0, 0, 1 })] Color4 clearColor,
            [Default(true)] bool autoAspect,
            [Default(MsaaSampleCount.One)] MsaaSampleCount sampleCount,
            SceneRenderOptions renderOptions,
            Camera camera,
            [DataCollector] IReadOnlyList<Spread<Light>> lights,
            Texture2dReadView environmentMap,
            Texture2dReadView irradianceMap,
            [DataCollector] IReadOnlyList<ScenePostProcessorDelegate> postProcessors,
            [Default(true)] bool autoOrderPostProcessors,
            [Order(1)] out Texture2dReadView depthTexture,
            [Order(2)] out Texture2dDepthView readOnlyDepthTexture)
        {
            // With a control attached, its pixel size wins over the pins, so a 1920 by 1080
            // control renders at 1920x1080 even if width says 1280. Fractional sizes are truncated
            // by the int cast.
            width = null != controlState ? (int)controlState.AttachedControl.Size.Width : width;
            height = null != controlState ? (int)controlState.AttachedControl.Size.Height : height;

            // This node has no density-volume or light-map inputs, so both fields are set to null.
            var renderData = new SceneRenderData()
            {
                Camera = camera,
                clearColor = clearColor,
                densityVolumes = null,
                editorLayers = editorLayers,
                environmentMap = environmentMap,
                irradianceMap = irradianceMap,
                lightMaps = null,
                lights = lights,
                opaqueLayers = opaqueLayers,
                overlayLayers = overlayLayers,
                postProcessors = postProcessors,
                renderOptions = renderOptions,
                RenderSize = new Size2(width, height),
                SampleCount = sampleCount,
                transparentLayers = transparentLayers
            };

            // PrepareScene runs first on the same data, so the renderer has the scene ready before
            // RenderScene draws it.
            renderer.PrepareScene(renderData);

            var result = renderer.RenderScene(renderData);

            // Both depth views come from the renderer's frame buffer after this frame's render, so
            // they match the returned texture.
            depthTexture = renderer.FrameBuffer.DepthReadView;
            readOnlyDepthTexture = renderer.FrameBuffer.ReadonlyDepthView;

            return result;
        }

        /// <summary>
        /// Releases the renderer through SafeDispose, which takes it by reference.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref renderer);
        }
    }


    /// <summary>
    /// Scene render node that normally draws with its own SceneRenderer. When a controller supplies
    /// a custom renderer and is enabled, the custom renderer draws instead.
    /// </summary>
    [ServiceImporter]
    public class SceneRendererNode : IDisposable
    {
        IFlareControlState controlState;
        /// <summary>
        /// Assigned together with customRenderer in the Controller setter, so a non-null
        /// customRenderer means a controller is present.
        /// </summary>
        ISceneRendererController controller;
        /// <summary>
        /// Built by the controller from the internal renderer; null when no controller is attached.
        /// </summary>
        ISceneRenderer customRenderer;
        Direct3D11GraphicsDevice graphicsDevice;
        SceneRenderer renderer;

        [EventSink]
        public IFlareControlState Control { set { controlState = value; } }

        /// <summary>
        /// Swapping the controller rebuilds or clears the custom renderer immediately. Each
        /// assignment calls CreateCustomRenderer again, even for the same controller.
        /// </summary>
        [EventSink]
        public ISceneRendererController Controller
        {
            set
            {
                if (value == null)
                {
                    customRenderer = null;
                }
                else
                {
                    // The built-in renderer is handed over, so the custom renderer is built on top
                    // of the node's own SceneRenderer.
                    customRenderer = value.CreateCustomRenderer(renderer);
                }
                this.controller = value;

            }
        }

        /// <summary>
        /// Requires a device because the built-in SceneRenderer is created immediately from it.
        /// </summary>
        public SceneRendererNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (null == graphicsDevice)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            this.renderer = new SceneRenderer(this.graphicsDevice);
        }

        /// <summary>
        /// Collects every scene input into one SceneRenderData and returns the rendered colour
        /// texture. The depth, stencil and emissive textures come out through the out pins from
        /// whichever renderer drew the frame.
        /// </summary>
        [SeldaVik.Runtime.Attributes.Metadata("flt.library.graphics.direct3d11.renderers.sceneRenderer", "RenderScene", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
        [SeldaVik.Runtime.Attributes.Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView RenderSceneToTexture(
            SceneRenderOptions renderOptions,
            Spread<RenderLayerItem> opaqueLayers,
            Spread<RenderLayerItem> alphaMaskLayers,
            Spread<RenderLayerItem> transparentLayers,
            Spread<RenderLayerItem> overlayLayers,
            Spread<RenderLayerItem> editorLayers,
            [Default(1280)] int width,
            [Default(720)] int height,
            [Default(true)] bool autoAspect,
            Camera camera,
            [Default(new float[4] { 0, 0, 0, 1 })] Color4 clearColor,
            [Default(MsaaSampleCount.One)] MsaaSampleCount sampleCount,
            [Default(MsaaSampleCount.One)] MsaaSampleCount overlaySampleCount,
            RenderSpace overlayRenderSpace,
            [DataCollector] IReadOnlyList<Spread<Light>> lights,
            Texture2dReadView environmentMap,
            Texture2dReadView irradianceMap,
            Spread<Texture3dReadView> densityVolumes,
            Spread<Texture2dReadView> lightMaps,
            [DataCollector] IReadOnlyList<ScenePostProcessorDelegate> postProcessors,
            [Default(true)] bool enablePostProcessors,
            [Default(true)] bool autoOrderPostProcessors,
            [Order(5)] out Texture2dReadView depthTexture,
            [Order(6)] out Texture2dReadView stencilTexture,
            [Order(8)] out Texture2dReadView emissiveTexture)
        {
            // The two post-processor flags arrive as separate pins and are copied into
            // renderOptions before it is packed, so the pins override whatever the options
            // carried.
            renderOptions.EnablePostProcessors = enablePostProcessors;
            renderOptions.AutoOrderPostProcessors = autoOrderPostProcessors;

            // Unlike the forward node, this node packs the density volumes, light maps, alpha-mask
            // layers and the overlay sample count and render space.
            var renderData = new SceneRenderData()
            {
                Camera = camera,
                clearColor = clearColor,
                densityVolumes = densityVolumes,
                editorLayers = editorLayers,
                environmentMap = environmentMap,
                irradianceMap = irradianceMap,
                lightMaps = lightMaps,
                lights = lights,
                opaqueLayers = opaqueLayers,
                overlayLayers = overlayLayers,
                overlaySampleCount = overlaySampleCount,
                postProcessors = postProcessors,
                renderOptions = renderOptions,
                RenderSize = new Size2(width, height),
                SampleCount = sampleCount,
                transparentLayers = transparentLayers,
                overlayLayerRenderSpace = overlayRenderSpace,
                alphaMaskLayers = alphaMaskLayers
            };

            // The custom path is taken only when a controller has produced a custom renderer and
            // reports Enabled. A controller that is attached but disabled uses the built-in
            // renderer.
            if (customRenderer != null && controller.Enabled)
            {
                if (controller != null && controller.Enabled)
                {
                    // The controller may return a replacement SceneRenderData, which is the one
                    // handed to the renderer.
                    renderData = controller.ChangeRenderData(renderData);
                }
                // The custom renderer gets no PrepareScene call here; it renders the data
                // directly, and the three auxiliary textures are read from it afterwards.
                var result = customRenderer.RenderScene(renderData);
                depthTexture = customRenderer.GetTexture(SceneTextureKind.Depth);
                stencilTexture = customRenderer.GetTexture(SceneTextureKind.Stencil);
                emissiveTexture = customRenderer.GetTexture(SceneTextureKind.Emissive);
                return result;
            }
            else
            {
                // The built-in path also lets an enabled controller rewrite the render data. With
                // no controller the packed data is used as is.
                if (controller != null && controller.Enabled)
                {
                    renderData = controller.ChangeRenderData(renderData);
                }
                // The built-in renderer is prepared with the same data it then renders, so both
                // calls see the controller's changes.
                renderer.PrepareScene(renderData);

                var result = renderer.RenderScene(renderData);
                // The auxiliary textures are fetched after RenderScene so they belong to the frame
                // just drawn.
                depthTexture = renderer.GetTexture(SceneTextureKind.Depth);
                stencilTexture = renderer.GetTexture(SceneTextureKind.Stencil);
                emissiveTexture = renderer.GetTexture(SceneTextureKind.Emissive);
                return result;
            }
        }
        /// <summary>
        /// Releases the built-in SceneRenderer through SafeDispose.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref renderer);
        }
    }


    /// <summary>
    /// Builds a one-dimensional RGBA float texture from a spread of colours, one texel per slice.
    /// </summary>
    [ServiceImporter]
    public class ColorTexture1d : IDisposable
    {

        Direct3D11GraphicsDevice graphicsDevice;
        Texture1dReadView readView;

        public ColorTexture1d(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (null == graphicsDevice)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
        }

        [SeldaVik.Runtime.Attributes.Metadata("flt.library.graphics.direct3d11.textures.color1d", "ColorTexture1D", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
        [SeldaVik.Runtime.Attributes.Operator(false)]
        [FlowControl("Apply")]
        public Texture1dReadView Create(Spread<Color4> data)
        {
            // The previous texture is released first, so each call owns at most one view, and an
            // empty input leaves readView null.
            this.Dispose();

            // With no slices nothing is created and null is returned. Otherwise the spread's
            // buffer is wrapped, pinned, in a DataStream, and each Color4 fills one 16-byte
            // R32G32B32A32_Float texel; 8 colours give a texture 8 texels wide.
            if (0 < data.SliceCount)
                using (var stream = DataStream.Create(data.Buffer, true, true, 0, true))
                    readView = graphicsDevice.ResourceFactory.CreateImmutableTexture1d(data.SliceCount, SharpDX.DXGI.Format.R32G32B32A32_Float, stream);

            return readView;
        }

        /// <summary>
        /// Disposes and clears the view so that a second Dispose, or the Dispose at the start of
        /// Create, does nothing.
        /// </summary>
        public void Dispose()
        {
            if (null != readView)
            {
                readView.Dispose();
                readView = null;
            }
        }
    }

    /// <summary>
    /// Builds a width by height RGBA float texture from a colour spread, filled row by row starting
    /// at slice 0.
    /// </summary>
    [ServiceImporter]
    public class ColorTexture2d : IDisposable
    {

        Direct3D11GraphicsDevice graphicsDevice;
        Texture2dReadView readView;

        public ColorTexture2d(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (null == graphicsDevice)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
        }

        [SeldaVik.Runtime.Attributes.Metadata("flt.library.graphics.direct3d11.textures.color2d", "ColorTexture2D", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
        [SeldaVik.Runtime.Attributes.Operator(false)]
        [FlowControl("Apply")]
        public Texture2dReadView Create(Spread<Color4> data, int width = 16, int height = 16)
        {
            // Releases the previous view first; if data is empty the node returns null.
            this.Dispose();

            if (data.SliceCount > 0)
            {
                // Each Color4 takes 16 bytes, so the default 16x16 needs 256 colours and a
                // 4096-byte stream.
                using (var stream = new DataStream(width * height * 16, true, true))
                {
                    // Exactly width*height values are read from indices 0 upward, whatever the
                    // slice count is, one row of width colours after another.
                    for (int i = 0, l = width * height; i < l; i++)
                        stream.Write(data[i]);
                    // The stream is rewound after writing; the texture itself is created from
                    // DataPointer, the start of the buffer.
                    stream.Position = 0;
                    // Row pitch is width*16 bytes, 256 bytes for a width of 16. Only the acquired
                    // read view is kept, because the texture wrapper is disposed when this using
                    // block ends.
                    using (var t = graphicsDevice.ResourceFactory.CreateImmutableTexture2d(new Size2(width, height), SharpDX.DXGI.Format.R32G32B32A32_Float, new DataRectangle(stream.DataPointer, width * 16)))
                        readView = t.AcquireReadView();
                }
            }

            return readView;
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref readView);
        }
    }

    /// <summary>
    /// Converts a cross-shaped image of six square faces into a cube render target and builds its
    /// mip chain.
    /// </summary>
    [ServiceImporter]
    public class CubeCrossToCubeMap : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        Texture2dReadView readView;

        public CubeCrossToCubeMap(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (null == graphicsDevice)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
        }

        [SeldaVik.Runtime.Attributes.Metadata("flt.library.graphics.direct3d11.textures.crosstocube", "CrossToCube", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
        [SeldaVik.Runtime.Attributes.Operator(false)]
        [FlowControl("Apply")]
        public Texture2dReadView Create(
            Texture2dReadView input,
            CubeCrossLayout layout)
        {
            // Releases the previous cube first, so the early null returns below leave the node
            // holding nothing.
            this.Dispose();

            if (null != input)
            {
                int edgeSize;
                // Horizontal crosses are four faces wide and three tall, vertical ones three wide
                // and four tall. A 1024x768 horizontal cross gives edgeSize 256.
                if (layout == CubeCrossLayout.CrossHorizontal || layout == CubeCrossLayout.CrossHorizontalReverse)
                {
                    edgeSize = input.Size.Width / 4;
                    // Both dimensions must give the same integer edge; a 1024x1024 horizontal
                    // image gives 256 against 341 and returns null. Integer division lets a
                    // 1027x768 image pass with edge 256.
                    if (edgeSize != (input.Size.Height / 3)) return null;
                }
                else
                {
                    edgeSize = input.Size.Width / 3;
                    if (edgeSize != (input.Size.Height / 4)) return null;
                }

                // The cube has square faces edgeSize on a side and uses the input's format, so
                // each face copy below is a region-to-slice copy.
                using (var t = graphicsDevice.ResourceFactory.CreateRenderTargetCube(edgeSize, input.Format, true))
                {
                    // The read view is taken before the copies; it is both the return value and
                    // the target of the mip build after the faces are filled.
                    readView = t.AcquireReadView();

                    var sourceSize = new Size2(edgeSize, edgeSize);

                    // Offsets are in pixels, in units of edgeSize. Slices 0 to 5 take, as column
                    // and row, +X at (2,1), -X at (0,1), +Y at (1,0), -Y at (1,2), +Z at (1,1) and
                    // -Z at (3,1).
                    if (layout == CubeCrossLayout.CrossHorizontal)
                    {
                        graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, edgeSize * 2, edgeSize, sourceSize, t.ParentTexture, 0);
                        graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, 0, edgeSize, sourceSize, t.ParentTexture, 1);

                        graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, edgeSize, 0, sourceSize, t.ParentTexture, 2);
                        graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, edgeSize, edgeSize * 2, sourceSize, t.ParentTexture, 3);

                        graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, edgeSize, edgeSize, sourceSize, t.ParentTexture, 4);
                        graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, edgeSize * 3, edgeSize, sourceSize, t.ParentTexture, 5);
                    }
                    else if (layout == CubeCrossLayout.CrossHorizontalReverse)
                    {
                        // The reverse horizontal layout reads +X from column 3 and -Z from
                        // column 2, both in row 1.
                        graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, edgeSize * 3, edgeSize, sourceSize, t.ParentTexture, 0);
                        graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, edgeSize, edgeSize, sourceSize, t.ParentTexture, 1);

                        graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, edgeSize * 2, 0, sourceSize, t.ParentTexture, 2);
                        graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, edgeSize * 2, edgeSize * 2, sourceSize, t.ParentTexture, 3);

                        graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, 0, edgeSize, sourceSize, t.ParentTexture, 4);
                        graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, edgeSize * 2, edgeSize, sourceSize, t.ParentTexture, 5);
                    }
                    else if (layout == CubeCrossLayout.CrossVertical)
                    {
                        // Vertical layout reads, as column and row, +X at (2,2), -X at (0,2), +Y
                        // at (1,1), -Y at (1,3), +Z at (1,2) and -Z at (1,0).
                        graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, edgeSize * 2, edgeSize * 2, sourceSize, t.ParentTexture, 0);
                        graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, 0, edgeSize * 2, sourceSize, t.ParentTexture, 1);

                        graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, edgeSize, edgeSize, sourceSize, t.ParentTexture, 2);
                        graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, edgeSize, edgeSize * 3, sourceSize, t.ParentTexture, 3);

                        graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, edgeSize, edgeSize * 2, sourceSize, t.ParentTexture, 4);
                        graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, edgeSize, 0, sourceSize, t.ParentTexture, 5);
                    }
                    else if (layout == CubeCrossLayout.CrossVerticalReverse)
                    {
                        // Vertical reverse reads +X at (2,1), -X at (0,1), +Y at (1,0), -Y at
                        // (1,2), +Z at (1,1) and -Z at (1,3).
                        graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, edgeSize * 2, edgeSize, sourceSize, t.ParentTexture, 0);
                        graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, 0, edgeSize, sourceSize, t.ParentTexture, 1);

                        graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, edgeSize, 0, sourceSize, t.ParentTexture, 2);
                        graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, edgeSize, edgeSize * 2, sourceSize, t.ParentTexture, 3);

                        graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, edgeSize, edgeSize, sourceSize, t.ParentTexture, 4);
                        graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, edgeSize, edgeSize * 3, sourceSize, t.ParentTexture, 5);
                    }
                    // Runs after all six faces are copied, so the lower mips are built from the
                    // finished faces.
                    graphicsDevice.GraphicsContext.BuildMipChain(readView);
                }
            }
            // A null input skips everything and returns null, because readView was released above.
            return readView;
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref readView);
        }

        /// <summary>
        /// Selects which face arrangement Create reads. The two horizontal values use the 4-by-3
        /// grid and the two vertical values the 3-by-4 grid.
        /// </summary>
        public enum CubeCrossLayout
        {
            CrossVertical,
            CrossVerticalReverse,
            CrossHorizontal,
            CrossHorizontalReverse,
        }
    }

    /// <summary>
    /// Builds a single-channel R32_Float texture of width by height from a float spread, filled row
    /// by row from slice 0.
    /// </summary>
    [ServiceImporter]
    public class FloatTexture2d : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        Texture2dReadView readView;

        public FloatTexture2d(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (null == graphicsDevice)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
        }

        [SeldaVik.Runtime.Attributes.Metadata("flt.library.graphics.direct3d11.textures.float", "FloatTexture2D", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
        [SeldaVik.Runtime.Attributes.Operator(false)]
        [FlowControl("Apply")]
        public Texture2dReadView Create(Spread<float> data, int width = 16, int height = 16)
        {
            // Releases the previous view; with an empty spread the method returns null.
            this.Dispose();

            if (data.SliceCount > 0)
            {
                // Four bytes per texel, so 16x16 needs 256 floats in a 1024-byte stream with a row
                // pitch of 64 bytes.
                using (var stream = new DataStream(width * height * 4, true, true))
                {
                    for (int i = 0, l = width * height; i < l; i++)
                        stream.Write((float)data[i]);
                    stream.Position = 0;
                    // Only the read view is kept; the immutable texture wrapper is disposed at the
                    // end of this block.
                    using (var t = graphicsDevice.ResourceFactory.CreateImmutableTexture2d(new Size2(width, height), SharpDX.DXGI.Format.R32_Float, new DataRectangle(stream.DataPointer, width * 4)))
                        readView = t.AcquireReadView();
                }
            }

            return readView;
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref readView);
        }
    }

    /// <summary>
    /// Caches a one-dimensional Fresnel ramp and rebuilds it only when the requested width or sky
    /// term changes.
    /// </summary>
    [ServiceImporter]
    public class FresnelRampTexture1d : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Sky term used for the current view; it is checked against the width together, so either
        /// change forces a rebuild.
        /// </summary>
        float oldTerm;
        Texture1dReadView readView;

        public FresnelRampTexture1d(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (null == graphicsDevice)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
        }

        [SeldaVik.Runtime.Attributes.Metadata("flt.library.graphics.direct3d11.textures.fresnelramp", "FresnelRamp", "Direct3D11", SubCategory = "Texture1D", Author = "daldetro", Help = "")]
        [SeldaVik.Runtime.Attributes.Operator(false)]
        [FlowControl("Apply")]
        public Texture1dReadView Create(
            int width = 256,
            float skyTerm = 16f)
        {
            // For example, calling with 256 and 16 twice reuses the first texture, while a later
            // call with 256 and 8 disposes it and builds a new one.
            if (null != readView)
            {
                if ((readView.Width != width) || (oldTerm != skyTerm))
                {
                    this.Dispose();
                }
            }

            if (null == readView)
            {
                // Built only when no view exists, either on the first call or after the check
                // above released the old one.
                readView = FresnelMap1d.CreateFresnelMap(graphicsDevice, width, skyTerm);
            }

            // Recorded after any rebuild so the next call compares against the term the current
            // view was made with.
            oldTerm = skyTerm;

            return readView;
        }

        /// <summary>
        /// Clears readView after disposing, which is what makes the null test in Create trigger a
        /// rebuild.
        /// </summary>
        public void Dispose()
        {
            if (null != readView)
            {
                readView.Dispose();
                readView = null;
            }
        }
    }

    /// <summary>
    /// Stateless queries on texture views; Slicewise(false) makes each function take the whole
    /// input rather than one slice at a time.
    /// </summary>
    [FunctionLibrary("InfoTextures")]
    public static class InfoTextures
    {
        [SeldaVik.Runtime.Attributes.Metadata("flt.library.graphics.direct3d11.texture.info.2s", "Info", "Direct3D11", SubCategory = "Texture2D", Author = "daldetro", Help = "")]
        [SeldaVik.Runtime.Attributes.Operator(false)]
        [Slicewise(false)]
        public static void Info2(
            Texture2dReadView input,
            out int width,
            out int height,
            out SharpDX.DXGI.Format format,
            out int arraySize,
            out int mipLevels)
        {
            // A null input reports -1 for every count and format 0, which is DXGI_FORMAT_UNKNOWN,
            // so a missing texture can be told apart from a real one.
            if (null == input)
            {
                width = -1;
                height = -1;
                format = 0;
                mipLevels = -1;
                arraySize = -1;
            }
            else
            {
                width = input.Size.Width;
                height = input.Size.Height;
                format = input.Format;
                arraySize = input.ArraySize;
                mipLevels = input.MipLevels;
            }
        }

        [SeldaVik.Runtime.Attributes.Metadata("flt.library.graphics.direct3d11.texture.info.pixelcount", "PixelCount", "Direct3D11", SubCategory = "Texture2D", Author = "daldetro", Help = "")]
        [SeldaVik.Runtime.Attributes.Operator(false)]
        [Slicewise(false)]
        public static int PixelCount(Texture2dReadView input)
        {
            // Null counts as zero pixels; a 1280x720 view gives 921600. Array slices and mip
            // levels are not included.
            if (null == input)
                return 0;
            return input.Size.Width * input.Size.Height;
        }

        [SeldaVik.Runtime.Attributes.Metadata("flt.library.graphics.direct3d11.texture.info.3d", "Info", "Direct3D11", SubCategory = "Texture3D", Author = "daldetro", Help = "")]
        [SeldaVik.Runtime.Attributes.Operator(false)]
        [Slicewise(false)]
        public static void Info3(
            Texture3dReadView input,
            out int width,
            out int height,
            out int depth,
            out SharpDX.DXGI.Format format,
            out int mipLevels)
        {
            // Null input gives the same sentinels as Info2: -1 for the sizes and mip count, and
            // format 0.
            if (null == input)
            {
                width = -1;
                height = -1;
                depth = -1;
                format = 0;
                mipLevels = -1;
            }
            else
            {
                // A 3D view's size is a three-component vector, so X, Y and Z map to width, height
                // and depth.
                width = input.Size.X;
                height = input.Size.Y;
                depth = input.Size.Z;
                format = input.Format;
                mipLevels = input.MipLevels;
            }
        }
    }

    /// <summary>
    /// Loads an encoded image from a byte array into a texture through the resource factory.
    /// </summary>
    [ServiceImporter]
    public class MemoryTexture2d : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        Texture2dReadView readView;

        public MemoryTexture2d(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (null == graphicsDevice)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
        }

        [SeldaVik.Runtime.Attributes.Metadata("flt.library.graphics.direct3d11.textures.memory", "MemoryTexture2D", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
        [SeldaVik.Runtime.Attributes.Operator(false)]
        [FlowControl("Apply")]
        public Texture2dReadView Create(byte[] data)
        {
            // Releases the previous texture first, so if loading throws the node holds no view.
            this.Dispose();

            unsafe
            {
                // The array is pinned only for the duration of the load call, and its pointer and
                // length go straight to the factory. The array must not be null, since its Length
                // is read here.
                fixed (byte* p = data)
                    readView = graphicsDevice.ResourceFactory.LoadTexture2dFromMemory((IntPtr)p, data.Length, true);
            }

            return readView;
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref readView);
        }
    }
}

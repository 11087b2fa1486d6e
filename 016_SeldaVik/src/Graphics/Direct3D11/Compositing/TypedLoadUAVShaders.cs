/*
 * Defines the shader sets the compositor uses to blend layers and to convert pixel formats. Five
 * blender sets share one shape: a full-screen-triangle vertex shader and three pixel shader
 * arrays, one per alpha fetch mode, each indexed by ColorBlendMode; they differ only in source
 * file and preprocessor macros. Their GetPipelineState picks the array by AlphaFetchMode and the
 * element by blend mode, then pairs it with the vertex shader. Four converter sets instead borrow
 * their vertex shader from a FullScreenTriangleShaders collection created through the device's
 * ShaderCollectionFactory in the constructor and released in Dispose. No field marked with a
 * ShaderDescriptor attribute is assigned in these classes; the attributes name the file, entry
 * point, stage and macros for each shader.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using System;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    /// <summary>
    /// Holds one vertex shader and three blend-mode-indexed pixel shader arrays; nothing in the
    /// class assigns these fields, so their contents come from whatever reads the descriptor
    /// attributes.
    /// </summary>
    [ShaderCollection("Blenders basic", SchaderCollectionStorage.PreferShared )]
    public sealed class TypedLoadUAVShaders : IDisposable
    {
        /// <summary>
        /// Folders prepended to the shader file names in the descriptor attributes; being const,
        /// they can appear inside attribute arguments.
        /// </summary>
        private const string basePath = "/fx/compositing/";
        private const string baseBlendPath = "/fx/compositing/blends/";

        /// <summary>
        /// Vertex stage shared by every pipeline this class returns, paired with whichever pixel
        /// shader GetPipelineState picks.
        /// </summary>
        [ShaderDescriptor(basePath + "/VertexTransform.fx", "VS", ShaderByteCodeType.VertexShader)]
        private VertexShaderResource fullScreenTriangle;

        /// <summary>
        /// Fallback array: GetPipelineState uses it for any AlphaFetchMode other than Previous and
        /// Self. It is indexed by the integer value of ColorBlendMode, so it needs an entry at
        /// every index a blend mode can cast to.
        /// </summary>
        [ShaderDescriptor(baseBlendPath + "/TypedLoadBlender.fx", "PS_Blend", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]

        PixelShaderResource[] ps_standardblend_constant;

        /// <summary>
        /// Chosen for AlphaFetchMode.Previous, with the same blend-mode indexing as the fallback
        /// array.
        /// </summary>
        [ShaderDescriptor(baseBlendPath + "/TypedLoadBlender.fx", "PS_Blend_First", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        PixelShaderResource[] ps_standardblend_previous;

        /// <summary>
        /// Chosen for AlphaFetchMode.Self, with the same blend-mode indexing.
        /// </summary>
        [ShaderDescriptor(baseBlendPath + "/TypedLoadBlender.fx", "PS_Blend_Second", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        PixelShaderResource[] ps_standardblend_self;

        public VertexShaderResource VS_FullScreenTriangle => fullScreenTriangle;

        /// <summary>
        /// Selects the pixel shader array by alpha mode, then the element by blend mode cast to
        /// int, and pairs it with the full-screen-triangle vertex shader. Example: Self with a
        /// blend mode whose value is 2 returns VSPS(fullScreenTriangle, ps_standardblend_self[2]).
        /// A blend mode value at or beyond the array length throws IndexOutOfRangeException.
        /// </summary>
        public PipelineState GetPipelineState(ColorBlendMode colorBlendMode, AlphaFetchMode alphaFetchMode)
        {
            if (alphaFetchMode == AlphaFetchMode.Previous)
            {
                return PipelineState.VSPS(this.fullScreenTriangle, ps_standardblend_previous[(int)colorBlendMode]);
            }

            if (alphaFetchMode == AlphaFetchMode.Self)
            {
                return PipelineState.VSPS(this.fullScreenTriangle, ps_standardblend_self[(int)colorBlendMode]);
            }

            // Any AlphaFetchMode value other than Previous and Self, including values outside the
            // declared ones, lands here.
            return PipelineState.VSPS(this.fullScreenTriangle, ps_standardblend_constant[(int)colorBlendMode]);
        }

        /// <summary>
        /// Releases the vertex shader and every element of the three arrays; the class holds no
        /// other disposable state.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref fullScreenTriangle);
            Utilities.SafeDisposeAll(ps_standardblend_constant);
            Utilities.SafeDisposeAll(ps_standardblend_previous);
            Utilities.SafeDisposeAll(ps_standardblend_self);
        }
    }

    /// <summary>
    /// Same layout and selection as TypedLoadUAVShaders; every pixel shader is built with
    /// LOOKUP_TEXTURE defined as 1, and that macro is the only difference.
    /// </summary>
    [ShaderCollection("Blenders with UV mapping", SchaderCollectionStorage.PreferShared)]
    public sealed class TypedLoadUAVShaders_Lookup : IDisposable
    {
        private const string basePath = "/fx/compositing/";
        private const string baseBlendPath = "/fx/compositing/blends/";

        [ShaderDescriptor(basePath + "/VertexTransform.fx", "VS", ShaderByteCodeType.VertexShader)]
        private VertexShaderResource fullScreenTriangle;

        [ShaderDescriptor(baseBlendPath + "/TypedLoadBlender.fx", "PS_Blend", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        [ShaderMacro("LOOKUP_TEXTURE", "1")]
        PixelShaderResource[] ps_standardblend_constant;

        [ShaderDescriptor(baseBlendPath + "/TypedLoadBlender.fx", "PS_Blend_First", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        [ShaderMacro("LOOKUP_TEXTURE", "1")]
        PixelShaderResource[] ps_standardblend_previous;

        [ShaderDescriptor(baseBlendPath + "/TypedLoadBlender.fx", "PS_Blend_Second", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        [ShaderMacro("LOOKUP_TEXTURE", "1")]
        PixelShaderResource[] ps_standardblend_self;

        public VertexShaderResource VS_FullScreenTriangle => fullScreenTriangle;

        /// <summary>
        /// Same selection as in TypedLoadUAVShaders: Previous, then Self, else the constant array,
        /// each indexed by the blend mode's integer value.
        /// </summary>
        public PipelineState GetPipelineState(ColorBlendMode colorBlendMode, AlphaFetchMode alphaFetchMode)
        {
            if (alphaFetchMode == AlphaFetchMode.Previous)
            {
                return PipelineState.VSPS(this.fullScreenTriangle, ps_standardblend_previous[(int)colorBlendMode]);
            }

            if (alphaFetchMode == AlphaFetchMode.Self)
            {
                return PipelineState.VSPS(this.fullScreenTriangle, ps_standardblend_self[(int)colorBlendMode]);
            }

            return PipelineState.VSPS(this.fullScreenTriangle, ps_standardblend_constant[(int)colorBlendMode]);
        }

        /// <summary>
        /// Same teardown as the other blender sets; it must list every shader field, so a shader
        /// added above needs a matching line here.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref fullScreenTriangle);
            Utilities.SafeDisposeAll(ps_standardblend_constant);
            Utilities.SafeDisposeAll(ps_standardblend_previous);
            Utilities.SafeDisposeAll(ps_standardblend_self);
        }
    }

    /// <summary>
    /// Same layout; its pixel shaders get both ALPHAMASK_TEXTURE and LOOKUP_TEXTURE set to 1,
    /// combining the macros of the Mask and Lookup sets.
    /// </summary>
    [ShaderCollection("Blenders with uv map and mask", SchaderCollectionStorage.PreferShared)]
    public sealed class TypedLoadUAVShaders_LookupMask : IDisposable
    {
        private const string basePath = "/fx/compositing/";
        private const string baseBlendPath = "/fx/compositing/blends/";

        [ShaderDescriptor(basePath + "/VertexTransform.fx", "VS", ShaderByteCodeType.VertexShader)]
        private VertexShaderResource fullScreenTriangle;

        [ShaderDescriptor(baseBlendPath + "/TypedLoadBlender.fx", "PS_Blend", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        [ShaderMacro("ALPHAMASK_TEXTURE", "1")]
        [ShaderMacro("LOOKUP_TEXTURE", "1")]
        PixelShaderResource[] ps_standardblend_constant;

        [ShaderDescriptor(baseBlendPath + "/TypedLoadBlender.fx", "PS_Blend_First", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        [ShaderMacro("ALPHAMASK_TEXTURE", "1")]
        [ShaderMacro("LOOKUP_TEXTURE", "1")]
        PixelShaderResource[] ps_standardblend_previous;

        [ShaderDescriptor(baseBlendPath + "/TypedLoadBlender.fx", "PS_Blend_Second", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        [ShaderMacro("ALPHAMASK_TEXTURE", "1")]
        [ShaderMacro("LOOKUP_TEXTURE", "1")]
        PixelShaderResource[] ps_standardblend_self;

        public VertexShaderResource VS_FullScreenTriangle => fullScreenTriangle;

        public PipelineState GetPipelineState(ColorBlendMode colorBlendMode, AlphaFetchMode alphaFetchMode)
        {
            if (alphaFetchMode == AlphaFetchMode.Previous)
            {
                return PipelineState.VSPS(this.fullScreenTriangle, ps_standardblend_previous[(int)colorBlendMode]);
            }

            if (alphaFetchMode == AlphaFetchMode.Self)
            {
                return PipelineState.VSPS(this.fullScreenTriangle, ps_standardblend_self[(int)colorBlendMode]);
            }

            return PipelineState.VSPS(this.fullScreenTriangle, ps_standardblend_constant[(int)colorBlendMode]);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref fullScreenTriangle);
            Utilities.SafeDisposeAll(ps_standardblend_constant);
            Utilities.SafeDisposeAll(ps_standardblend_previous);
            Utilities.SafeDisposeAll(ps_standardblend_self);
        }
    }

    /// <summary>
    /// Same layout, but its pixel shaders come from TypedLoadBlender2.fx and add no macros beyond
    /// the blend-mode range.
    /// </summary>
    [ShaderCollection("Blenders with uv map and mask (packed)", SchaderCollectionStorage.PreferShared)]
    public sealed class TypedLoadUAVShaders_LookupPacked : IDisposable
    {
        private const string basePath = "/fx/compositing/";
        private const string baseBlendPath = "/fx/compositing/blends/";

        [ShaderDescriptor(basePath + "/VertexTransform.fx", "VS", ShaderByteCodeType.VertexShader)]
        private VertexShaderResource fullScreenTriangle;

        [ShaderDescriptor(baseBlendPath + "/TypedLoadBlender2.fx", "PS_Blend", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        PixelShaderResource[] ps_standardblend_constant;

        [ShaderDescriptor(baseBlendPath + "/TypedLoadBlender2.fx", "PS_Blend_First", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        PixelShaderResource[] ps_standardblend_previous;

        [ShaderDescriptor(baseBlendPath + "/TypedLoadBlender2.fx", "PS_Blend_Second", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        PixelShaderResource[] ps_standardblend_self;

        public VertexShaderResource VS_FullScreenTriangle => fullScreenTriangle;

        public PipelineState GetPipelineState(ColorBlendMode colorBlendMode, AlphaFetchMode alphaFetchMode)
        {
            if (alphaFetchMode == AlphaFetchMode.Previous)
            {
                return PipelineState.VSPS(this.fullScreenTriangle, ps_standardblend_previous[(int)colorBlendMode]);
            }

            if (alphaFetchMode == AlphaFetchMode.Self)
            {
                return PipelineState.VSPS(this.fullScreenTriangle, ps_standardblend_self[(int)colorBlendMode]);
            }

            return PipelineState.VSPS(this.fullScreenTriangle, ps_standardblend_constant[(int)colorBlendMode]);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref fullScreenTriangle);
            Utilities.SafeDisposeAll(ps_standardblend_constant);
            Utilities.SafeDisposeAll(ps_standardblend_previous);
            Utilities.SafeDisposeAll(ps_standardblend_self);
        }
    }

    /// <summary>
    /// Same layout; each pixel shader is built with ALPHAMASK_TEXTURE set to 1 and no lookup macro.
    /// </summary>
    [ShaderCollection("Blenders with opacity mask support", SchaderCollectionStorage.PreferShared)]
    public sealed class TypedLoadUAVShaders_Mask : IDisposable
    {
        private const string basePath = "/fx/compositing/";
        private const string baseBlendPath = "/fx/compositing/blends/";

        [ShaderDescriptor(basePath + "/VertexTransform.fx", "VS", ShaderByteCodeType.VertexShader)]
        private VertexShaderResource fullScreenTriangle;

        [ShaderDescriptor(baseBlendPath + "/TypedLoadBlender.fx", "PS_Blend", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        [ShaderMacro("ALPHAMASK_TEXTURE", "1")]
        PixelShaderResource[] ps_standardblend_constant;

        [ShaderDescriptor(baseBlendPath + "/TypedLoadBlender.fx", "PS_Blend_First", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        [ShaderMacro("ALPHAMASK_TEXTURE", "1")]
        PixelShaderResource[] ps_standardblend_previous;

        [ShaderDescriptor(baseBlendPath + "/TypedLoadBlender.fx", "PS_Blend_Second", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        [ShaderMacro("ALPHAMASK_TEXTURE", "1")]
        PixelShaderResource[] ps_standardblend_self;

        public VertexShaderResource VS_FullScreenTriangle => fullScreenTriangle;

        public PipelineState GetPipelineState(ColorBlendMode colorBlendMode, AlphaFetchMode alphaFetchMode)
        {
            if (alphaFetchMode == AlphaFetchMode.Previous)
            {
                return PipelineState.VSPS(this.fullScreenTriangle, ps_standardblend_previous[(int)colorBlendMode]);
            }

            if (alphaFetchMode == AlphaFetchMode.Self)
            {
                return PipelineState.VSPS(this.fullScreenTriangle, ps_standardblend_self[(int)colorBlendMode]);
            }

            return PipelineState.VSPS(this.fullScreenTriangle, ps_standardblend_constant[(int)colorBlendMode]);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref fullScreenTriangle);
            Utilities.SafeDisposeAll(ps_standardblend_constant);
            Utilities.SafeDisposeAll(ps_standardblend_previous);
            Utilities.SafeDisposeAll(ps_standardblend_self);
        }
    }


    /// <summary>
    /// Owns only a pixel shader; its vertex stage comes from a FullScreenTriangleShaders collection
    /// borrowed from the device's factory, so construction needs a device and Dispose must run to
    /// hand that collection back.
    /// </summary>
    [ShaderCollection("bgr and flipy y", SchaderCollectionStorage.PreferShared)]
    public sealed class BgrConverterShaders : IDisposable
    {
        private const string baseEffectPath = "/fx/converters/";
        /// <summary>
        /// Kept so Dispose can reach the same factory that supplied triShaders.
        /// </summary>
        Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Obtained in the constructor and handed back through Release in Dispose rather than
        /// disposed directly, matching how it was obtained.
        /// </summary>
        FullScreenTriangleShaders triShaders;

        [ShaderDescriptor(baseEffectPath + "/RgbToFlippedBGR.fx", "PS", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_rgb;

        /// <summary>
        /// Usable only between construction and Dispose, since triShaders is released in Dispose.
        /// </summary>
        public PipelineState GetPipelineState_RGB() { return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_rgb); }

        /// <summary>
        /// Requests the triangle shaders at once, so every instance pairs one
        /// CreateShaderCollection call with the Release in Dispose.
        /// </summary>
        public BgrConverterShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
        }

        public void Dispose()
        {
            // Hands the borrowed collection back first, then disposes the pixel shader this class
            // owns.
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
            Utilities.SafeDispose(ref ps_rgb);
        }
    }

    /// <summary>
    /// Same borrowing pattern as BgrConverterShaders, with two pixel shaders from HapConverter.fx:
    /// PS_RGB without extra macros and PS_RGBA built with USE_MASK set to 1.
    /// </summary>
    [ShaderCollection("HapQ support", SchaderCollectionStorage.PreferShared)]
    public sealed class HapConverterShaders : IDisposable
    {
        private const string baseEffectPath = "/fx/converters/";
        Direct3D11GraphicsDevice graphicsDevice;
        FullScreenTriangleShaders triShaders;

        [ShaderDescriptor(baseEffectPath + "/HapConverter.fx", "PS_RGB", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_rgb;

        [ShaderDescriptor(baseEffectPath + "/HapConverter.fx", "PS_RGBA", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("USE_MASK", "1")]
        PixelShaderResource ps_rgba;

        public PipelineState GetPipelineState_RGB() { return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_rgb); }
        /// <summary>
        /// Returns the pipeline for ps_rgba, the USE_MASK variant.
        /// </summary>
        public PipelineState GetPipelineState_RGBS() { return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_rgba); }

        public HapConverterShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
        }

        /// <summary>
        /// Releases the borrowed collection, then both pixel shaders this class owns.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
            Utilities.SafeDispose(ref ps_rgb);
            Utilities.SafeDispose(ref ps_rgba);
        }
    }

    /// <summary>
    /// Same borrowing pattern; holds the PS_444 and PS_422 entry points of RGB2YUV.fx, the latter
    /// compiled with USE_MASK set to 1.
    /// </summary>
    [ShaderCollection("rgb to yuv", SchaderCollectionStorage.PreferShared)]
    public sealed class RGBAToYUVShaders : IDisposable
    {
        private const string baseEffectPath = "/fx/converters/";
        Direct3D11GraphicsDevice graphicsDevice;
        FullScreenTriangleShaders triShaders;

        [ShaderDescriptor(baseEffectPath + "/RGB2YUV.fx", "PS_444", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps444;

        [ShaderDescriptor(baseEffectPath + "/RGB2YUV.fx", "PS_422", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("USE_MASK", "1")]
        PixelShaderResource ps_422;

        /// <summary>
        /// Both getters pair the borrowed position-and-UV vertex shader with one of the two pixel
        /// shaders, so they too depend on triShaders not yet being released.
        /// </summary>
        public PipelineState GetPipelineState_444() { return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps444); }
        public PipelineState GetPipelineState_422() { return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_422); }

        public RGBAToYUVShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
            Utilities.SafeDispose(ref ps444);
            Utilities.SafeDispose(ref ps_422);
        }
    }

    /// <summary>
    /// Counterpart of RGBAToYUVShaders over YUV2RGB.fx, with the same two entry points, the same
    /// macro on PS_422 and the same borrowing of the triangle vertex shader.
    /// </summary>
    [ShaderCollection("YUV to rgb", SchaderCollectionStorage.PreferShared)]
    public sealed class YUVToRGBAShaders : IDisposable
    {
        private const string baseEffectPath = "/fx/converters/";
        Direct3D11GraphicsDevice graphicsDevice;
        FullScreenTriangleShaders triShaders;

        [ShaderDescriptor(baseEffectPath + "/YUV2RGB.fx", "PS_444", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps444;

        [ShaderDescriptor(baseEffectPath + "/YUV2RGB.fx", "PS_422", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("USE_MASK", "1")]
        PixelShaderResource ps_422;

        public PipelineState GetPipelineState_444() { return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps444); }
        public PipelineState GetPipelineState_422() { return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_422); }

        public YUVToRGBAShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
        }

        /// <summary>
        /// Releases the borrowed collection before disposing the owned shaders, as in the other
        /// converters.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
            Utilities.SafeDispose(ref ps444);
            Utilities.SafeDispose(ref ps_422);
        }
    }
}

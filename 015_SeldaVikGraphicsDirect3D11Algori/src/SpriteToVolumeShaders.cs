/*
 * Shader collections used by the distance-field and volume algorithms. Each class declares its
 * shaders as fields whose ShaderDescriptor attribute names the effect file, entry point and stage.
 * The shaders are handed out through getters or combined into PipelineState objects, and Dispose
 * frees each one. The algorithms obtain these collections from the device's
 * ShaderCollectionFactory and return them through its Release method.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    /// <summary>
    /// Two compute variants of the same ray-triangle entry point, differing only in the macro
    /// below.
    /// </summary>
    [ShaderCollection("Distance field generators", SchaderCollectionStorage.PreferShared)]
    public class DistanceFieldGeneratorShaders : IDisposable
    {
        // Data.
        [ShaderDescriptor("/fx/algorithms//distancefields/SignedDistanceField_RayTriangle.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource cs;

        /// <summary>
        /// Same file and entry point as cs, built with STORE_ID_VOLUME set to 1.
        /// </summary>
        [ShaderDescriptor("/fx/algorithms//distancefields/SignedDistanceField_RayTriangle.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderMacro("STORE_ID_VOLUME", "1")]
        private ComputeShaderResource cs_id;

        /// <summary>
        /// Variant built without the macro.
        /// </summary>
        public ComputeShaderResource ShaderPosition()
        {
            return cs;
        }

        /// <summary>
        /// Variant built with STORE_ID_VOLUME.
        /// </summary>
        public ComputeShaderResource ShaderPositionId()
        {
            return cs_id;
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref cs);
            SeldaVik.Core.Utilities.SafeDispose(ref cs_id);
        }
    }

    /// <summary>
    /// Vertex and geometry stages only; the pixel stage is supplied by the caller.
    /// </summary>
    [ShaderCollection("Distance field generator : GS", SchaderCollectionStorage.PreferShared)]
    public class DistanceFieldGeneratorGSShaders : IDisposable
    {
        // Data.
        [ShaderDescriptor("/fx/algorithms//distancefields/DistanceField_GS.fx", "VS", ShaderByteCodeType.VertexShader)]
        private VertexShaderResource vs;
        [ShaderDescriptor("/fx/algorithms//distancefields/DistanceField_GS.fx", "GS", ShaderByteCodeType.GeometryShader)]
        private GeometryShaderResource gs;

        /// <summary>
        /// Builds a new pipeline each call around the caller's pixel shader, which this
        /// collection's Dispose does not free.
        /// </summary>
        public PipelineState GetPipelineState(PixelShaderResource pixelShader)
        {
            PipelineState VS_GS_FS = PipelineState.VS_GS_PS(this.vs, this.gs, pixelShader);

            return VS_GS_FS;
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.vs);
            SeldaVik.Core.Utilities.SafeDispose(ref this.gs);
        }

    }

    // Draw Metaballs to Volume
    [ShaderCollection("Metaballs to volume", SchaderCollectionStorage.PreferShared)]
    public class DrawMetaballsShaders : IDisposable
    {
        // Data.

        [ShaderDescriptor("/fx/algorithms//distancefields/MetaBallsToVolume.fx", "CSBlob", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource cs_blob;
        /// <summary>
        /// Chosen by DrawMetaballs.Apply when cubic is true.
        /// </summary>
        [ShaderDescriptor("/fx/algorithms//distancefields/MetaBallsToVolume.fx", "CS_Cubic", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource cs_cubic;

        /// <summary>
        /// Chosen by DrawMetaballs.Apply when cubic is false.
        /// </summary>
        public ComputeShaderResource Blob()
        {
            return this.cs_blob;
        }

        public ComputeShaderResource Cubic()
        {
            return this.cs_cubic;
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.cs_blob);
            SeldaVik.Core.Utilities.SafeDispose(ref this.cs_cubic);
        }

        /// <summary>
        /// DrawMetaballs creates this collection through CreateShaderCollection with no factory
        /// delegate.
        /// </summary>
        public DrawMetaballsShaders() { }
    }


    // JumpFlood
    [ShaderCollection("Distance field generator : GS", SchaderCollectionStorage.PreferShared)]
    public class JumpFloodShaders : IDisposable
    {
        /// <summary>
        /// Kept so Dispose can return the nested collection to the same factory.
        /// </summary>
        private readonly Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Obtained in the constructor and released in Dispose; supplies the vertex shader shared
        /// by every pipeline below.
        /// </summary>
        private FullScreenTriangleShaders fullScreenTriangleShaders;

        /// <summary>
        /// Each pixel shader here pairs with the full-screen-triangle vertex shader in one of the
        /// getters below.
        /// </summary>
        [ShaderDescriptor("/fx/algorithms//distancefields/JumpFlood.fx", "PS_Edge", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps_edge;
        [ShaderDescriptor("/fx/algorithms//distancefields/JumpFlood.fx", "PS_Init", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps_init;
        [ShaderDescriptor("/fx/algorithms//distancefields/JumpFlood.fx", "PS_Init_Invert", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps_init_invert;
        [ShaderDescriptor("/fx/algorithms//distancefields/JumpFlood.fx", "PS_JumpFlood", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps_jumpflood;
        [ShaderDescriptor("/fx/algorithms//distancefields/JumpFlood.fx", "PS_Get_Unsigned", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps_get_unsigned;
        [ShaderDescriptor("/fx/algorithms//distancefields/JumpFlood.fx", "PS_Get_Signed_TwoPass", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps_get_signed_twopass;
        [ShaderDescriptor("/fx/algorithms//distancefields/JumpFlood.fx", "PS_Get_Signed_Edge", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps_get_signed_edge;


        /// <summary>
        /// JumpFlood creates this collection through a factory delegate that calls this constructor
        /// with its device.
        /// </summary>
        public JumpFloodShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.fullScreenTriangleShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
        }

        /// <summary>
        /// Each getter builds a new PipelineState on every call; JumpFlood calls them once per
        /// pass.
        /// </summary>
        public PipelineState GetPipelineState_Edge()
        {
            return PipelineState.VSPS(this.fullScreenTriangleShaders.VS_FullScreenTriangle_Position, this.ps_edge);
        }
        public PipelineState GetPipelineState_Init()
        {
            return PipelineState.VSPS(this.fullScreenTriangleShaders.VS_FullScreenTriangle_Position, this.ps_init);
        }
        public PipelineState GetPipelineState_Init_Invert()
        {
            return PipelineState.VSPS(this.fullScreenTriangleShaders.VS_FullScreenTriangle_Position, this.ps_init_invert);
        }
        public PipelineState GetPipelineState_JumpFlood()
        {
            return PipelineState.VSPS(this.fullScreenTriangleShaders.VS_FullScreenTriangle_Position, this.ps_jumpflood);
        }
        public PipelineState GetPipelineState_Get_Unsigned()
        {
            return PipelineState.VSPS(this.fullScreenTriangleShaders.VS_FullScreenTriangle_Position, this.ps_get_unsigned);
        }
        public PipelineState GetPipelineState_Get_Signed_TwoPass()
        {
            return PipelineState.VSPS(this.fullScreenTriangleShaders.VS_FullScreenTriangle_Position, this.ps_get_signed_twopass);
        }
        public PipelineState GetPipelineState_Get_Signed_Edge()
        {
            return PipelineState.VSPS(this.fullScreenTriangleShaders.VS_FullScreenTriangle_Position, this.ps_get_signed_edge);
        }

        /// <summary>
        /// Frees all seven pixel shaders, then returns the nested full-screen-triangle collection
        /// to the factory.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.ps_edge);
            SeldaVik.Core.Utilities.SafeDispose(ref this.ps_init_invert);
            SeldaVik.Core.Utilities.SafeDispose(ref this.ps_init);
            SeldaVik.Core.Utilities.SafeDispose(ref this.ps_jumpflood);
            SeldaVik.Core.Utilities.SafeDispose(ref this.ps_get_unsigned);
            SeldaVik.Core.Utilities.SafeDispose(ref this.ps_get_signed_twopass);
            SeldaVik.Core.Utilities.SafeDispose(ref this.ps_get_signed_edge);
            this.graphicsDevice.ShaderCollectionFactory.Release(this.fullScreenTriangleShaders);
        }


    }


    // Sprite to Volume
    [ShaderCollection("Sprites to volume", SchaderCollectionStorage.PreferShared)]
    public class SpriteToVolumeShaders : IDisposable
    {
        // Data.

        [ShaderDescriptor("/fx/algorithms//distancefields/BlurVolume.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource cs_blur;

        /// <summary>
        /// Vertex, geometry and pixel stages from one effect file, combined by Render.
        /// </summary>
        [ShaderDescriptor("/fx/algorithms//distancefields/PointListToVolume.fx", "VS", ShaderByteCodeType.VertexShader)]
        private VertexShaderResource vs;
        [ShaderDescriptor("/fx/algorithms//distancefields/PointListToVolume.fx", "GS", ShaderByteCodeType.GeometryShader)]
        private GeometryShaderResource gs;
        [ShaderDescriptor("/fx/algorithms//distancefields/PointListToVolume.fx", "PS", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps;

        /// <summary>
        /// Used by PointToVolume.Apply when blur is requested.
        /// </summary>
        public ComputeShaderResource Blur()
        {
            return this.cs_blur;
        }

        /// <summary>
        /// Builds a new pipeline each call; PointToVolume.Apply sets it before the caller's draw.
        /// </summary>
        public PipelineState Render()
        {
            return PipelineState.VS_GS_PS(this.vs, this.gs, this.ps);
        }

        /// <summary>
        /// The blur shader and vs, gs and ps are all disposed here.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.cs_blur);
            SeldaVik.Core.Utilities.SafeDispose(ref this.vs);
            SeldaVik.Core.Utilities.SafeDispose(ref this.gs);
            SeldaVik.Core.Utilities.SafeDispose(ref this.ps);
        }
    }
}

/*
 * Holds two pixel-shader variants of one colour-matrix effect and pairs either one with the shared
 * full-screen-triangle vertex shader to make a pipeline state. The first variant is plain and the
 * second is built with USE_MASK set to 1. Nothing in this class assigns the two shader fields.
 * Instead, they carry descriptor attributes that name the effect file, the entry point and the
 * macros. The constructor only acquires the triangle shader collection, and Dispose returns it to
 * the factory before disposing both pixel shaders.
 */
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D;
using System;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    [ShaderCollection("Color matrix compositing", SchaderCollectionStorage.Default)]
    public sealed class ColorMatrixShader: IDisposable
    {
        private const string baseEffectPath = "/fx/compositing/effects/";

        private Direct3D11GraphicsDevice graphicsDevice;

        private FullScreenTriangleShaders triShaders;

        [ShaderDescriptor(baseEffectPath + @"/ColorMatrix.fx", "PS", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps;

        /// <summary>
        /// Same file and entry point as ps; the USE_MASK macro is the only difference between the
        /// two.
        /// </summary>
        [ShaderDescriptor(baseEffectPath + @"/ColorMatrix.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("USE_MASK", "1")]
        private PixelShaderResource ps_mask;

        public PipelineState GetPipelineState()
        {
            return PipelineState.VSPS(this.triShaders.VS_FullScreenTriangle_Position_UV, this.ps);
        }

        public PipelineState GetPipelineStateMask()
        {
            return PipelineState.VSPS(this.triShaders.VS_FullScreenTriangle_Position_UV, this.ps_mask);
        }

        public ColorMatrixShader(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            // Taken from the device's collection factory rather than constructed here, so Dispose
            // gives it back with Release instead of disposing it.
            this.triShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
        }
        public void Dispose()
        {
            // Release required shaders.
            this.graphicsDevice.ShaderCollectionFactory.Release(this.triShaders);

            // Dispose available PSOs.
            SeldaVik.Core.Utilities.SafeDispose(ref ps);
            SeldaVik.Core.Utilities.SafeDispose(ref ps_mask);
        }
    }
}

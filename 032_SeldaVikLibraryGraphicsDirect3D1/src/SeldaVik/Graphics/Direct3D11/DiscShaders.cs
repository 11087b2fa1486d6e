/*
 * Builds the shader pipelines for disc rendering from one effect file, with clipping and
 * non-clipping variants of the domain, geometry and pixel stages. GetPipeline and GetPipelineRGBA
 * turn the clipping flag into one index that selects matching variants across those stages. Both
 * methods share the vertex and hull stages. They differ only in the source of the domain shader.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Graphics.Direct3D11
{
    public sealed class DiscShaders : IDisposable
    {
        public struct ShaderSelectionOptions
        {
            public bool EnableRadiusCurve;
            public bool EnableColorCurve;            
            public bool EnableClipping;
        }

        private const string shader = "/fx/scene/misc/DiscRenderer.fx";

        [ShaderDescriptor(shader, "VS", ShaderByteCodeType.VertexShader)]
        private VertexShaderResource vs;

        [ShaderDescriptor(shader, "HS", ShaderByteCodeType.HullShader)]
        private HullShaderResource hs;

        [ShaderDescriptor(shader, "DS", ShaderByteCodeType.DomainShader)]
        [ShaderBoolMacro("ENABLE_CLIPPING", ShaderBoolMacro.Mode.Define)]
        private DomainShaderResource[] ds;

        /// <summary>
        /// This is the same domain entry point as ds, compiled with COLOR_RGBA defined. Only
        /// GetPipelineRGBA reads it.
        /// </summary>
        [ShaderDescriptor(shader, "DS", ShaderByteCodeType.DomainShader)]
        [ShaderMacro("COLOR_RGBA", "1")]
        [ShaderBoolMacro("ENABLE_CLIPPING", ShaderBoolMacro.Mode.Define)]
        private DomainShaderResource[] ds_rgba;

        [ShaderDescriptor(shader, "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderBoolMacro("ENABLE_CLIPPING", ShaderBoolMacro.Mode.Define)]
        private GeometryShaderResource[] gs;

        [ShaderDescriptor(shader, "PS", ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("ENABLE_CLIPPING", ShaderBoolMacro.Mode.Define)]
        private PixelShaderResource[] ps;
        
        

        public void Dispose()
        {
            Utilities.SafeDispose(ref vs);
            Utilities.SafeDispose(ref hs);
            Utilities.SafeDisposeAll(ds);
            Utilities.SafeDisposeAll(ds_rgba);
            Utilities.SafeDisposeAll(gs);
            Utilities.SafeDisposeAll(ps);
        }

        public PipelineState GetPipeline(ref ShaderSelectionOptions options)
        {
            // The index is 1 with clipping and 0 without. One index picks the domain, geometry and
            // pixel variants together, so these arrays must line up by index.
            int bits = 0;
            if (options.EnableClipping)
            {
                bits++;
            }
                        
            return new PipelineState(vs, hs, ds[bits], gs[bits], ps[bits]);
        }

        /// <summary>
        /// This works like GetPipeline except that the domain stage comes from ds_rgba.
        /// </summary>
        public PipelineState GetPipelineRGBA(ref ShaderSelectionOptions options)
        {
            int bits = 0;
            if (options.EnableClipping)
            {
                bits++;
            }
            return new PipelineState(vs, hs, ds_rgba[bits], gs[bits], ps[bits]);
        }
    }
}

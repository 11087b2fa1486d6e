/*
 * Lists the shaders the histopyramid builder uses, each named by effect file and entry point in a
 * ShaderDescriptor attribute. There are two compute shaders for the count and offset passes and
 * two VS/GS/PS sets for the point draws. The fields are never assigned in this class: the
 * accessors hand them out and Dispose releases all eight.
 */
using System;
using SeldaVik.Core.Graphics;
using SeldaVik.Core;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
namespace SeldaVik.Graphics.Direct3D11.Algorithms
{

    [ShaderCollection("Histopyramids", SchaderCollectionStorage.Default)]
    public class HistoPyramidShaders:IDisposable
    {
        //count histo...
        [ShaderDescriptor("/fx/algorithms//histopyramid/HistoPyramid3.fx", "CS_GenerateCount", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource generateCount;

        //generate offsets
        [ShaderDescriptor("/fx/algorithms//histopyramid/HistoPyramid3.fx", "CS_GenerateOffsets", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource generateOffsets;

        /// <summary>
        /// These three stages make up the pipeline for the first draw in
        /// HistoPyramid3dBuilder.Apply, which renders the points into the count volume.
        /// </summary>
        [ShaderDescriptor("/fx/algorithms//histopyramid/RenderPointsToVolume.fx", "VS", ShaderByteCodeType.VertexShader)]
        VertexShaderResource renderPointsVS;

        [ShaderDescriptor("/fx/algorithms//histopyramid/RenderPointsToVolume.fx", "GS", ShaderByteCodeType.GeometryShader)]
        GeometryShaderResource renderPointsGS;

        [ShaderDescriptor("/fx/algorithms//histopyramid/RenderPointsToVolume.fx", "PS", ShaderByteCodeType.PixelShader)]
        PixelShaderResource renderPointsPS;

        /// <summary>
        /// These three stages make up the pipeline for the second draw, which reads the finest
        /// offset mip in vertex slot 1.
        /// </summary>
        [ShaderDescriptor("/fx/algorithms//histopyramid/WriteParticleIndices3.fx", "VS", ShaderByteCodeType.VertexShader)]
        VertexShaderResource writeIndicesVS;

        [ShaderDescriptor("/fx/algorithms//histopyramid/WriteParticleIndices3.fx", "GS", ShaderByteCodeType.GeometryShader)]
        GeometryShaderResource writeIndicesGS;

        [ShaderDescriptor("/fx/algorithms//histopyramid/WriteParticleIndices3.fx", "PS", ShaderByteCodeType.PixelShader)]
        PixelShaderResource writeIndicesPS;


        /// <summary>
        /// Get count compute shader.
        /// </summary>
        public ComputeShaderResource Count()
        {
            // Used for the reduction passes, each of which reads one count mip and writes the next
            // smaller one.
            return generateCount;
        }

        /// <summary>
        /// Gets offsets compute shader.
        /// </summary>
        public ComputeShaderResource Offsets()
        {
            // Used for the offset passes, which run from the coarsest mip back down to mip 0.
            return generateOffsets;
        }

        /// <summary>
        /// Gets point rendering pipeline state.
        /// </summary>
        public PipelineState RenderPointsPipeline()
        {
            // A pipeline state is composed from the three stage fields on every call rather than
            // kept in a field.
            return PipelineState.VS_GS_PS(renderPointsVS, renderPointsGS, renderPointsPS);
        }

        /// <summary>
        /// Gets index writing pipeline state.
        /// </summary>
        public PipelineState WriteIndices()
        {
            return PipelineState.VS_GS_PS(writeIndicesVS, writeIndicesGS, writeIndicesPS);
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref generateCount);
            SeldaVik.Core.Utilities.SafeDispose(ref generateOffsets);

            SeldaVik.Core.Utilities.SafeDispose(ref renderPointsVS);
            SeldaVik.Core.Utilities.SafeDispose(ref renderPointsGS);
            SeldaVik.Core.Utilities.SafeDispose(ref renderPointsPS);

            SeldaVik.Core.Utilities.SafeDispose(ref writeIndicesVS);
            SeldaVik.Core.Utilities.SafeDispose(ref writeIndicesGS);
            SeldaVik.Core.Utilities.SafeDispose(ref writeIndicesPS);
        }
    }

}

/*
 * Holds the two sets of compute shader variants for the buffer emitter effect and hands out one
 * variant per flag. Both sets vary the initial-position macro, and the second also fixes the color
 * macro on. Each getter turns its flag into index 0 or 1, and Dispose releases every variant in
 * both arrays.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : buffer emitter", SchaderCollectionStorage.PreferShared)]
    public class BufferEmitterShaders : IDisposable
    {
        [ShaderDescriptor("/fx/particles/emitters//BufferEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] simplePosition;

        [ShaderDescriptor("/fx/particles/emitters//BufferEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("PARTICLE_ENABLE_COLOR", "1")]
        ComputeShaderResource[] positionColor;


        public ComputeShaderResource GetPositionEmitter(bool allowInitial)
        {
            // A true flag selects index 1 and a false flag index 0, so both getters depend on each
            // array holding exactly two variants in that order.
            int index = allowInitial ? 1 : 0;
            return simplePosition[index];
        }

        public ComputeShaderResource GetPositionColorEmitter(bool allowInitial)
        {
            int index = allowInitial ? 1 : 0;
            return positionColor[index];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(simplePosition);
            Utilities.SafeDisposeAll(positionColor);
        }
    }
}

/*
 * Groups five compute entry points from one particle count buffer effect file into a single shared
 * collection and exposes each through a getter. The three reset getters return their shader
 * unchanged. UpdateCounter picks between two emit-counter variants according to whether the target
 * is a raw buffer. Dispose releases all five shaders.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : count buffers", SchaderCollectionStorage.PreferShared)]
    public class CounterShaders : IDisposable
    {
        [ShaderDescriptor("/fx/particles//ParticleCountBuffer.fx", "CS_Reset", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource reset;

        [ShaderDescriptor("/fx/particles//ParticleCountBuffer.fx", "CS_ResetCounter", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource resetCounter;

        [ShaderDescriptor("/fx/particles//ParticleCountBuffer.fx", "CS_ResetFrame", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource resetFrame;

        [ShaderDescriptor("/fx/particles//ParticleCountBuffer.fx", "CS_UpdateEmitCounter", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource updateCounter;

        [ShaderDescriptor("/fx/particles//ParticleCountBuffer.fx", "CS_UpdateEmitCounterBuffer", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource updateCounterBuffer;


        public void Dispose()
        {
            Utilities.SafeDispose(ref reset);
            Utilities.SafeDispose(ref resetCounter);
            Utilities.SafeDispose(ref resetFrame);
            Utilities.SafeDispose(ref updateCounter);
            Utilities.SafeDispose(ref updateCounterBuffer);
        }

        public ComputeShaderResource Reset()
        {
            return reset;
        }

        public ComputeShaderResource ResetCounter()
        {
            return resetCounter;
        }

        public ComputeShaderResource ResetFrame()
        {
            return resetFrame;
        }

        /// <summary>
        /// true returns the CS_UpdateEmitCounterBuffer entry and false returns
        /// CS_UpdateEmitCounter, so callers must pass the kind of buffer they are about to bind.
        /// </summary>
        public ComputeShaderResource UpdateCounter(bool rawBuffer)
        {
            if (rawBuffer)
            {
                return updateCounterBuffer;
            }
            else
            {
                return updateCounter;
            }
        }
    }
}

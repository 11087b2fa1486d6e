/*
 * Holds the two compute shaders that the position and size jitter behaviours use, one per
 * initializer file, both with entry point CS. PositionJitter and SizeJitter each get this
 * collection from the shader collection factory and release it back there. They fetch their shader
 * through ApplyPosition or ApplySize.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : position/size jitter", SchaderCollectionStorage.PreferShared)]
    public class JitterShaders : IDisposable
    {
        [ShaderDescriptor("/fx/particles/initializers//PositionJitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource position_jitter;

        [ShaderDescriptor("/fx/particles/initializers//SizeJitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource size_jitter;

        public void Dispose()
        {
            Utilities.SafeDispose(ref position_jitter);
            Utilities.SafeDispose(ref size_jitter);
        }

        public ComputeShaderResource ApplyPosition()
        {
            return position_jitter;
        }

        public ComputeShaderResource ApplySize()
        {
            return size_jitter;
        }
    }
}

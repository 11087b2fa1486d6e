/*
 * Holds four compute shaders that reset the age, color, size and collision data attributes of
 * particles, each loaded from its own initializer file. None of them has macro variants, so each
 * is a single field and each getter returns it unchanged. Dispose releases all four.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : default attributes initializers", SchaderCollectionStorage.PreferShared)]
    public class InitializerShaders : IDisposable
    {
        /// <summary>
        /// All four shaders use the same entry point name, CS, and differ only by source file.
        /// </summary>
        [ShaderDescriptor("/fx/particles/initializers//ResetAge.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource resetAge;

        [ShaderDescriptor("/fx/particles/initializers//ResetColor.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource resetColor;

        [ShaderDescriptor("/fx/particles/initializers//ResetSize.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource resetSize;

        [ShaderDescriptor("/fx/particles/initializers//ResetCollisionData.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource resetCollisionData;

        /// <summary>
        /// Each field is passed by reference, so the helper acts on the field itself and not only
        /// on a copy of the reference.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref resetAge);
            Utilities.SafeDispose(ref resetColor);
            Utilities.SafeDispose(ref resetSize);
            Utilities.SafeDispose(ref resetCollisionData);
        }

        public ComputeShaderResource ResetAge()
        {
            return resetAge;
        }

        public ComputeShaderResource ResetColor()
        {
            return resetColor;
        }

        public ComputeShaderResource ResetSize()
        {
            return resetSize;
        }

        public ComputeShaderResource ResetCollisionData()
        {
            return resetCollisionData;
        }
    }
}

/*
 * Holds the compute shaders for a field texture force: one set built from FieldTexture2d.fx and
 * one from FieldTexture3d.fx, each compiled with PARTICLE_USE_SELECTION off and on. The getters
 * pick a shader by dimension and selection flag, and Dispose frees both sets.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : field texture force", SchaderCollectionStorage.PreferShared)]
    public class TextureForceFieldShaders : IDisposable
    {
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderDescriptor("/fx/particles/behaviours/force//FieldTexture2d.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource[] csTexture2d;

        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderDescriptor("/fx/particles/behaviours/force//FieldTexture3d.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource[] csTexture3d;

        public ComputeShaderResource GetShader2d(bool useSelection)
        {
            // Selection off maps to element 0 and selection on maps to element 1.
            int mode = useSelection ? 1 : 0;
            return csTexture2d[mode];
        }

        public ComputeShaderResource GetShader3d(bool useSelection)
        {
            int mode = useSelection ? 1 : 0;
            return csTexture3d[mode];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(csTexture2d);
            Utilities.SafeDisposeAll(csTexture3d);
        }
    }
}

/*
 * Holds the noise force compute shader in two variants, compiled with PARTICLE_USE_SELECTION as 0
 * and as 1. GetShader returns the variant that matches a selection flag, and Dispose frees both.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : noise force", SchaderCollectionStorage.PreferShared)]
    public class NoiseForceShaders : IDisposable
    {
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderDescriptor("/fx/particles/behaviours/force//NoiseForce.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource[] csPosition;

        public ComputeShaderResource GetShader(bool useSelection)
        {
            // False picks element 0 and true picks element 1.
            int mode = useSelection ? 1 : 0;
            return csPosition[mode];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(csPosition);
        }
    }
}

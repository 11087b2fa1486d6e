/*
 * Holds the force-to-origin compute shader in two variants, compiled with PARTICLE_USE_SELECTION
 * as 0 and as 1. It returns the variant that matches a selection flag and disposes both.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : force to origin", SchaderCollectionStorage.PreferShared)]
    public class ForceOriginShaders : IDisposable
    {
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderDescriptor("/fx/particles/behaviours/force//OriginForce.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource[] cs;

        public ComputeShaderResource GetShader(bool useSelection)
        {
            // False picks element 0 and true picks element 1.
            int mode = useSelection ? 1 : 0;
            return cs[mode];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(cs);
        }
    }
}

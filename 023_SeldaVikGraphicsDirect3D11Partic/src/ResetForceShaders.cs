/*
 * Holds the compute-shader variants for the reset-force step, built from one effect file with the
 * PARTICLE_USE_SELECTION macro switch.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Core;
using System;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : reset force", SchaderCollectionStorage.Dynamic)]
    public class ResetForceShaders :
        IDisposable
    {
        [ShaderDescriptor("/fx/particles/behaviours/preintegrate//ResetForce.fx", "CS", ShaderByteCodeType.ShaderCacheOnly)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ParentSwitch)]
        ComputeShaderResource[] cs;

        public ComputeShaderResource GetShader(bool useSelection)
        {
            // Returns entry 1 when useSelection is true and entry 0 otherwise, so cs needs at
            // least two entries.
            int index = useSelection ? 1 : 0;
            return cs[index];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(cs);
        }
    }
}

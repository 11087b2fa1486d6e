/*
 * Holds the compute-shader variants for the force-by-mass step, built from one effect file with
 * the PARTICLE_USE_SELECTION macro switch.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Core;
using System;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : force by mass", SchaderCollectionStorage.Dynamic)]
    public class ForceByMassShaders :
        IDisposable
    {
        [ShaderDescriptor("/fx/particles/behaviours/preintegrate//ForceByMass.fx", "CS", ShaderByteCodeType.ShaderCacheOnly)]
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

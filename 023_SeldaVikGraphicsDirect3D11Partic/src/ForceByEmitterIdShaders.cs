/*
 * Holds the compute-shader variants for the force-by-emitter-id step, built from one effect file
 * with the PARTICLE_USE_SELECTION macro switch.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Core;
using System;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : force by emitterid id", SchaderCollectionStorage.Dynamic)]
    public class ForceByEmitterIdShaders :
        IDisposable
    {
        [ShaderDescriptor("/fx/particles/behaviours/preintegrate//ForceByEmitterId.fx", "CS", ShaderByteCodeType.ShaderCacheOnly)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ParentSwitch)]
        ComputeShaderResource[] cs;
        public ComputeShaderResource GetShader(bool useSelection)
        {
            // Index 1 serves useSelection true and index 0 serves false, so cs must hold at least
            // two entries.
            int index = useSelection ? 1 : 0;
            return cs[index];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(cs);
        }
    }
}

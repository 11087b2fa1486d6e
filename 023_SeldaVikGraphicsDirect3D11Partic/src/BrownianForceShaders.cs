/*
 * Holds the two compiled variants of the Brownian force compute shader, without and with the
 * PARTICLE_USE_SELECTION macro, and hands out one by flag.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : brownian force", SchaderCollectionStorage.PreferShared)]
    public class BrownianForceShaders : IDisposable
    {
        [ShaderDescriptor("/fx/particles/behaviours/force//BrownianForce.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.Both)]
        ComputeShaderResource[] csPosition;

        public ComputeShaderResource GetShader(bool useSelection)
        {
            // false picks element 0 and true picks element 1, so the array must hold at least two
            // entries.
            int useSelectionInt = useSelection ? 1 : 0;
            return csPosition[useSelectionInt];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(csPosition);
        }
    }
}

/*
 * Holds the two compiled variants of the constant force compute shader, without and with the
 * PARTICLE_USE_SELECTION macro, and returns one by flag.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : constant force", SchaderCollectionStorage.PreferShared)]
    public class ConstantForceShaders : IDisposable
    {
        [ShaderDescriptor("/fx/particles/behaviours/force//ConstantForce.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.Both)]
        ComputeShaderResource[] csPosition;

        public ComputeShaderResource GetPositionShader(bool useSelection)
        {
            // false maps to element 0 and true to element 1, so the array needs both entries
            // filled.
            int useSelectionInt = useSelection ? 1 : 0;
            return csPosition[useSelectionInt];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(csPosition);
        }
    }
}

/*
 * Holds the single compute shader, entry point CS of ApplySkinnedGeometry.fx as named by the
 * attribute on its field, hands it out through Apply and disposes it with the collection.
 */
using SeldaVik.Core.Graphics;
using System;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    [ShaderCollection("Compute apply skinning", SchaderCollectionStorage.Default)]
    public class ApplySkinningShaders : IDisposable
    {
        [ShaderDescriptor("/fx/algorithms//geometry/ApplySkinnedGeometry.fx", "CS", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource cs;

        public ComputeShaderResource Apply() => cs;

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref cs);
        }
    }
}

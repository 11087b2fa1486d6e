/*
 * Holds one compute shader per VolumeNoiseMode value, built from a single effect file, and hands
 * them out by mode.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    [ShaderCollection("Iq noise volume", SchaderCollectionStorage.PreferShared)]
    public class iqNoiseVolumeShaders : IDisposable
    {
        [ShaderDescriptor("/fx/algorithms//volumes/iqFbm_Volume.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderEnumMacroRange("OPERATION_MODE", typeof(VolumeNoiseMode))]
        private ComputeShaderResource[] cs;

        /// <summary>
        /// The mode's integer value is the array index, so Min (4) returns cs[4].
        /// </summary>
        public ComputeShaderResource GetShader(VolumeNoiseMode mode)
        {
            return this.cs[(int) mode];
        }
        public void Dispose()
        {
            Utilities.SafeDisposeAll(this.cs);
        }
    }
}

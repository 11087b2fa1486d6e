/*
 * Wraps the one compute shader from SlicePlane.fx, returned by CS() and released by Dispose.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using System;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public class SlicePlaneShaders : IDisposable
	{
		[ShaderDescriptor("/fx/modifiers/SlicePlane.fx", "CS", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource cs;

        public void Dispose()
        {
			SafeDispose(ref cs);
        }

		public ComputeShaderResource CS()
        {
			return cs;
        }
	}
}

/*
 * Holds two variants of the SplitPlane.fx compute shader, built with the RESET_GENERATION macro.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using System;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public class SplitPlaneShaders : IDisposable
	{
		[ShaderBoolMacro("RESET_GENERATION", ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderDescriptor("/fx/modifiers/SplitPlane.fx", "CS", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource[] cs;

        public void Dispose()
        {
			SafeDisposeAll(cs);
        }

		/// <summary>
		/// False returns entry 0 and true returns entry 1.
		/// </summary>
		public ComputeShaderResource CS(bool reset)
		{
			if (!reset)
				return cs[0];

			return cs[1];
		}
	}
}

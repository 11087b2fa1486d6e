/*
 * Holds the compiled compute shader variants for tube building. There are two classes, one for the
 * BuildTube.fx source and one for BuildTubeQuad.fx. Each class keeps three arrays, one for each
 * TUBE_RESOLUTION value (3, 4 or 6), and each array holds the variants of the PRESERVE_OLD_FACE
 * macro. A caller picks the resolution by calling CS3, CS4 or CS6, and the preserve flag then
 * picks the entry inside that array. Dispose releases all three arrays.
 */
using SeldaVik.Core.Graphics;
using System;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public class BuildTubeShaders : IDisposable
	{
		/// <summary>
		/// Variants of BuildTube.fx built with TUBE_RESOLUTION set to 3. The accessors index this
		/// array by the PRESERVE_OLD_FACE flag, so it must hold at least two entries.
		/// </summary>
		[ShaderMacro("TUBE_RESOLUTION", "3")]
		[ShaderBoolMacro("PRESERVE_OLD_FACE", ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderDescriptor("/fx/modifiers/BuildTube.fx", "CS", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource[] cs3;

		[ShaderMacro("TUBE_RESOLUTION", "4")]
		[ShaderBoolMacro("PRESERVE_OLD_FACE", ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderDescriptor("/fx/modifiers/BuildTube.fx", "CS", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource[] cs4;

		[ShaderMacro("TUBE_RESOLUTION", "6")]
		[ShaderBoolMacro("PRESERVE_OLD_FACE", ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderDescriptor("/fx/modifiers/BuildTube.fx", "CS", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource[] cs6;

		public void Dispose()
        {
			SafeDisposeAll(cs3);
			SafeDisposeAll(cs4);
			SafeDisposeAll(cs6);
		}

		/// <summary>
		/// Maps preserveFace to an index: false gives 0 and true gives 1. CS4 and CS6 use the same
		/// rule on their own arrays.
		/// </summary>
		public ComputeShaderResource CS3(bool preserveFace)
		{
			var id = 0;

			if (preserveFace)
				id = 1;

			return cs3[id];
		}

		public ComputeShaderResource CS4(bool preserveFace)
		{
			var id = 0;

			if (preserveFace)
				id = 1;

			return cs4[id];
		}

		public ComputeShaderResource CS6(bool preserveFace)
		{
			var id = 0;

			if (preserveFace)
				id = 1;

			return cs6[id];
		}
	}

	public class BuildTubeShadersQuad : IDisposable
	{
		/// <summary>
		/// Same layout as the BuildTube.fx set, compiled from BuildTubeQuad.fx instead, and indexed
		/// the same way by the accessors below.
		/// </summary>
		[ShaderMacro("TUBE_RESOLUTION", "3")]
		[ShaderBoolMacro("PRESERVE_OLD_FACE", ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderDescriptor("/fx/modifiers/BuildTubeQuad.fx", "CS", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource[] cs3;

		[ShaderMacro("TUBE_RESOLUTION", "4")]
		[ShaderBoolMacro("PRESERVE_OLD_FACE", ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderDescriptor("/fx/modifiers/BuildTubeQuad.fx", "CS", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource[] cs4;

		[ShaderMacro("TUBE_RESOLUTION", "6")]
		[ShaderBoolMacro("PRESERVE_OLD_FACE", ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderDescriptor("/fx/modifiers/BuildTubeQuad.fx", "CS", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource[] cs6;

		public void Dispose()
        {
			SafeDisposeAll(cs3);
			SafeDisposeAll(cs4);
			SafeDisposeAll(cs6);
		}

		public ComputeShaderResource CS3(bool preserveFace)
		{
			var id = 0;

			if (preserveFace)
				id = 1;

			return cs3[id];
		}

		public ComputeShaderResource CS4(bool preserveFace)
		{
			var id = 0;

			if (preserveFace)
				id = 1;

			return cs4[id];
		}

		public ComputeShaderResource CS6(bool preserveFace)
		{
			var id = 0;

			if (preserveFace)
				id = 1;

			return cs6[id];
		}
	}
}

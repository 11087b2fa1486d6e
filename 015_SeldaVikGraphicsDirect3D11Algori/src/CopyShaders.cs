/*
 * Groups four compute shaders, the CS_1 to CS_4 entry points of CopyByteAddress.fx, into one
 * shader collection. Copy1 to Copy4 return them through methods rather than properties, and
 * Dispose releases each one. GpuCopy receives an instance in its constructor and keeps it.
 */
using SeldaVik.Core.Graphics;
using SharpDX;
using System;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	/// <summary>
	/// Access to copy compute shader collection
	/// </summary>
	[ShaderCollection("Compute buffers copy operations", SchaderCollectionStorage.Default)]
	public class CopyShaders : IDisposable
	{
		[ShaderDescriptor("/fx/algorithms//copy/CopyByteAddress.fx", "CS_1", ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource cs1;

		[ShaderDescriptor("/fx/algorithms//copy/CopyByteAddress.fx", "CS_2", ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource cs2;

		[ShaderDescriptor("/fx/algorithms//copy/CopyByteAddress.fx", "CS_3", ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource cs3;

		[ShaderDescriptor("/fx/algorithms//copy/CopyByteAddress.fx", "CS_4", ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource cs4;


		public ComputeShaderResource Copy1()
		{
			return (cs1);
		}

		public ComputeShaderResource Copy2()
		{
			return (cs2);
		}

		public ComputeShaderResource Copy3()
		{
			return (cs3);
		}

		public ComputeShaderResource Copy4()
		{
			return (cs4);
		}


		/// <summary>
		/// A resource obtained from Copy1 to Copy4 should not be used after this runs, because each
		/// one is released here.
		/// </summary>
		public void Dispose()
		{
			SafeDispose(ref cs1);
			SafeDispose(ref cs2);
			SafeDispose(ref cs3);
			SafeDispose(ref cs4);
		}
	}
}

/*
 * Exposes a buffer multiplication operator that combines two structured buffers through a
 * MultiplyFloatOperations processor, built once with a shader collection from the device factory.
 * If either input is null, the result is default. Otherwise the processor runs and its Result read
 * view is returned.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.IO;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	public class MultiplyFloatProcessorNode: IDisposable
	{
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		private MultiplyFloatOperations processor;
		private SimpleFloatOpsShaders shaders;

		public MultiplyFloatProcessorNode(Direct3D11GraphicsDevice graphicsDevice)
		{
			if(graphicsDevice==null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}
			this.graphicsDevice=graphicsDevice;
			shaders=this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SimpleFloatOpsShaders>();
			processor=new MultiplyFloatOperations(this.graphicsDevice, shaders);
		}

		[Metadata("flt.library.graphics.direct3d11.processors.multiplybuffer", "*", "Direct3D11", SubCategory="Buffer.Value", Author="jdoe", Help="")]
		[Operator]
		public StructuredBufferReadView Apply(
			StructuredBufferReadView input1,
			StructuredBufferReadView input2)
		{
			if(input1 == null)
			{
				return default;
			}
			if(input2 == null)
			{
				return default;
			}
			processor.Apply(input1, input2);
			// The returned view belongs to the processor's Result; callers read it, but this node
			// owns the processor and disposes it.
			return processor.Result.ReadView;
		}

		public void Dispose()
		{
			SeldaVik.Core.Utilities.SafeDispose( ref processor);
			graphicsDevice.ShaderCollectionFactory.Release(shaders);
		}
	}
}

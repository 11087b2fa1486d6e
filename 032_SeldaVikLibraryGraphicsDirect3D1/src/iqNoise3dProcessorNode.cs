/*
 * Exposes a 3D noise operator over a structured buffer, matching the 2D node but with
 * three-component frequency and offset. Each call packs all settings into a new
 * iqNoiseProcessor3d.cbData, assigns it to the processor and runs it on the input, returning the
 * processor's Result view. The processor and its shader collection are created in the constructor
 * and last until Dispose, which disposes the processor before releasing the shaders.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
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
	public class iqNoise3dProcessorNode: IDisposable
	{
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		private iqNoiseProcessor3d processor;
		private iqNoiseBufferShaders shaders;

		public iqNoise3dProcessorNode(Direct3D11GraphicsDevice graphicsDevice)
		{
			if(graphicsDevice==null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}
			this.graphicsDevice=graphicsDevice;
			shaders=this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<iqNoiseBufferShaders>();
			processor=new iqNoiseProcessor3d(this.graphicsDevice, shaders);
		}

		[Metadata("flt.library.graphics.direct3d11.processors.iqnoise3d", "iqNoise3d", "Direct3D11", SubCategory="Buffer", Author="jdoe", Help="")]
		[Operator]
		public StructuredBufferReadView Apply(
			StructuredBufferReadView input,
			[Default(5f)]
			Vector3 frequency,
			Vector3 offset,
			[Default(1f)]
			float strength,
			[Default(1f)]
			float power,
			float valueOffset,
			float minValue=-1,
			float maxValue=1)
		{
			// A null input skips the run and returns default, leaving the processor's previous
			// Data untouched.
			if(input==null)
			{
				return default;
			}
			var data=new iqNoiseProcessor3d.cbData
			{
				frequency=frequency,
				maxValue=maxValue,
				minValue=minValue,
				offset=offset,
				power=power,
				strength=strength,
				valueOffset=valueOffset,
			};
			// Data is assigned before Apply so that the run uses this call's values.
			processor.Data=data;
			processor.Apply(input);
			return processor.Result.ReadView;
		}

		public void Dispose()
		{
			SeldaVik.Core.Utilities.SafeDispose( ref processor);
			graphicsDevice.ShaderCollectionFactory.Release(shaders);
		}
	}
}

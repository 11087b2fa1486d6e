/*
 * Exposes a 2D noise operator over a structured buffer. Each call packs the frequency, offset,
 * strength, power, value offset and min/max settings into the processor's cbData structure,
 * assigns it, and runs the processor on the input buffer. The processor and its shader collection
 * are created once and reused, and the result comes from the processor's Result buffer.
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
	public class iqNoise2dProcessorNode: IDisposable
	{
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		private iqNoiseProcessor2d processor;
		private iqNoiseBufferShaders shaders;

		public iqNoise2dProcessorNode(Direct3D11GraphicsDevice graphicsDevice)
		{
			if(graphicsDevice==null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}
			this.graphicsDevice=graphicsDevice;
			shaders=this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<iqNoiseBufferShaders>();
			processor=new iqNoiseProcessor2d(this.graphicsDevice, shaders);
		}

		[Metadata("flt.library.graphics.direct3d11.processors.iqnoise2d", "iqNoise2d", "Direct3D11", SubCategory="Buffer", Author="jdoe", Help="")]
		[Operator]
		public StructuredBufferReadView Apply(
			StructuredBufferReadView input,
			[Default(5f)]
			Vector2 frequency,
			Vector2 offset,
			[Default(1f)]
			float strength,
			[Default(1f)]
			float power,
			float valueOffset,
			float minValue=-1,
			float maxValue=1)
		{
			if(input==null)
			{
				return default;
			}
			// A new cbData is filled on each call, so any field not listed here keeps its default
			// value.
			var data=new iqNoiseProcessor2d.cbData
			{
				frequency=frequency,
				maxValue=maxValue,
				minValue=minValue,
				offset=offset,
				power=power,
				strength=strength,
				valueOffset=valueOffset,
			};
			// Data is assigned before Apply so that the run uses this call's settings.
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

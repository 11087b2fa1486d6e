/*
 * Exposes a 2D jump-flood distance-field operator. It forwards its settings and input texture to a
 * JumpFlood effect created once per node and returns the effect's output texture directly. When
 * disabled or given no input, it returns default instead of running the effect.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	public class JumpFlood2dNode: IDisposable
	{
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		private JumpFlood effect;

		public JumpFlood2dNode(Direct3D11GraphicsDevice graphicsDevice)
		{
			if(graphicsDevice==null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}
			this.graphicsDevice = graphicsDevice;
			effect = new JumpFlood(graphicsDevice);
		}

		[Metadata("flt.library.graphics.direct3d11.generators.sdfjumpflood", "DistanceField", "Direct3D11", SubCategory="JumpFlood", Author="jdoe", Help="")]
		[Operator]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView Apply(
			[Default(true)]
			bool enabled,
			JumpFlood.Mode mode,
			[Default(true)]
			bool invert,
			[Default(0.5f)]
			float referenceValue,
			[Default(true)]
			bool enableDiagonals,
			[Default(1f)]
			float scale,
			Texture2dReadView input)
		{
			if(enabled && input != null)
			{
				// All settings are passed on each call rather than stored, so the node keeps no
				// state besides the effect and the device.
				return effect.Apply(graphicsDevice.GraphicsContext, input, mode, invert,referenceValue, enableDiagonals, scale);
			}
			return default;
		}

		public void Dispose()
		{
			effect.Dispose();
		}
	}
}

/*
 * Exposes an operator that runs a LiquidDepthBlur effect over an input depth texture and its
 * matching color texture. A LiquidDepthShaders collection is obtained from the device's factory at
 * construction and is released in Dispose after the effect that uses it. Each call resizes the
 * effect to the input depth size, copies the blur parameters, runs Apply, and returns the effect's
 * depth and color textures.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	public class LiquidDepthBlurNode : IDisposable
	{
		private Direct3D11GraphicsDevice graphicsDevice;
		private LiquidDepthBlur effect;
		private LiquidDepthShaders shaders;

		public LiquidDepthBlurNode(Direct3D11GraphicsDevice graphicsDevice)
		{
			if(graphicsDevice==null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}
			this.graphicsDevice = graphicsDevice;
			// The factory is given a delegate that constructs the collection, whereas the other
			// nodes call the parameterless overload.
			shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<LiquidDepthShaders>(() =>
			{
				return new LiquidDepthShaders(graphicsDevice);
			});
			effect = new LiquidDepthBlur(graphicsDevice, shaders);
		}

		[Metadata("flt.library.graphics.direct3d11.generators.liquiddepthblur", "LiquidDepthBlur", "Direct3D11", SubCategory="Generators", Author="jdoe", Help="")]
		[Operator]
		public void Apply(out Texture2dReadView depth, out Texture2dReadView color, Texture2dReadView inputDepth, Texture2dReadView inputColor, float worldRadius=20, float scale=10, float falloff=2, float maximumRadius=8, float manualBlend=0)
		{
			if(inputDepth == null)
			{
				depth = default;
				color = default;
				return;
			}
			// Resizing comes before Apply so that the effect matches the incoming depth texture's
			// size.
			effect.SetSize(graphicsDevice.GraphicsContext, inputDepth.Size);
			effect.WorldRadius=worldRadius;
			effect.Scale=scale;
			effect.FallOff=falloff;
			effect.MaxRadius=maximumRadius;
			effect.ManualBlend=manualBlend;
			effect.Apply(graphicsDevice.GraphicsContext, inputDepth, inputColor);
			depth=effect.Depth;
			color=effect.Color;
		}

		public void Dispose()
		{
			effect.Dispose();
			graphicsDevice.ShaderCollectionFactory.Release(shaders);
		}
	}
}

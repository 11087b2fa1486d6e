/*
 * Provides graph operators that build render states from device presets. Each modifier clones its
 * input state, or the device default when the input is null, and then overwrites one part. Because
 * of this, an incoming state is never changed and calls can be chained. RasterizerBias also
 * creates custom rasterizer objects and caches them by description for the lifetime of the
 * instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Library;
using SeldaVik.Runtime.Attributes;
using SharpDX.Direct3D11;
using D3D11 = SharpDX.Direct3D11;
namespace SeldaVik.Library.Graphics.Direct3D11.States
{
	[ServiceImporter]
	public class RenderStateFunctions
	{
		Direct3D11GraphicsDevice graphicsDevice;
		/// <summary>
		/// Cache for RasterizerBias, keyed by the full rasterizer description. Entries are only
		/// ever added.
		/// </summary>
		private readonly Dictionary<RasterizerStateDescription, RasterizerState> biasStates = new Dictionary<RasterizerStateDescription, RasterizerState>();

		public RenderStateFunctions(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new ArgumentNullException(nameof(graphicsDevice));
			this.graphicsDevice = graphicsDevice;
		}

		[Metadata("flt.library.graphics.direct3d11.states.renderstate", "RenderState", "Direct3D11", Help = "")]
		[Slicewise(false)]
		[Operator(false)]
		public RenderState RenderState(RenderStatePreset preset)
		{
			return graphicsDevice.RenderStates.Combined.GetState(preset);
		}


		[Metadata("flt.library.graphics.direct3d11.states.rasterizer", "Rasterizer", "Direct3D11", Help = "")]
		[Slicewise(false)]
		[Operator(false)]
		public RenderState Rasterizer(RenderState state, RasterizerStatePreset preset)
		{
			// Cloning leaves the caller's state object with its old rasterizer.
			var result = state?.Clone() ?? graphicsDevice.RenderStates.Default.Clone();
			result.Rasterizer = graphicsDevice.RenderStates.Rasterizer.GetState(preset);
			return result;
		}

		[Metadata("flt.library.graphics.direct3d11.states.blend", "Blend", "Direct3D11", Help = "")]
		[Slicewise(false)]
		[Operator(false)]
		public RenderState Blend(RenderState state, BlendStatePreset preset)
		{
			var result = state?.Clone() ?? graphicsDevice.RenderStates.Default.Clone();
			result.Blend = graphicsDevice.RenderStates.Blend.GetState(preset);
			return result;
		}

		[Metadata("flt.library.graphics.direct3d11.states.logicalblend", "LogicalBlend", "Direct3D11", Help = "")]
		[Slicewise(false)]
		[Operator(false)]
		public RenderState LogicalBlend(RenderState state, LogicOperation preset)
		{
			var result = state?.Clone() ?? graphicsDevice.RenderStates.Default.Clone();
			// The logic-operation state goes into the Blend slot. It replaces any blend state set
			// earlier in a chain, and Blend likewise replaces a logic state.
			result.Blend = graphicsDevice.RenderStates.LogicalStates.GetState(preset);
			return result;
		}

		[Metadata("flt.library.graphics.direct3d11.states.depthstencil", "DepthStencil", "Direct3D11", Help = "")]		
		[Slicewise(false)]
		[Operator(false)]
		public RenderState DepthStencil(RenderState state, DepthStencilStatePreset preset, int stencilReference)
		{
			var result = state?.Clone() ?? graphicsDevice.RenderStates.Default.Clone();
			result.DepthStencil = graphicsDevice.RenderStates.DepthStencil.GetState(preset);
			// The stencil reference is stored on the state next to the depth-stencil object, so
			// both travel together.
			result.DepthStencilReference = stencilReference;
			return result;
		}

		[Metadata("flt.library.graphics.direct3d11.states.sampler"		
			, "Sampler", "Direct3D11", Help = "")]
		[Slicewise(false)]
		[Operator(false)]
		public SamplerState Sampler(SamplerStatePreset preset)
		{
			return graphicsDevice.RenderStates.Sampler.GetState(preset);
		}

		[Metadata("flt.library.graphics.direct3d11.states.samplerfilteradress"		
			, "Sampler", "Direct3D11", SubCategory = "FilterAndAddress", Help = "")]
		[Slicewise(false)]
		[Operator(false)]
		public SamplerState SamplerFilterAddress(SamplerFilterPreset filter, SamplerClampPreset address)
		{
			// Filter and address mode are chosen independently rather than through a single
			// combined preset.
			return graphicsDevice.RenderStates.Sampler.GetState(filter, address);
		}

		[Metadata("flt.library.graphics.direct3d11.states.rasterizerbias", "RasterizerBias", "Direct3D11", Help = "")]
		[Slicewise(false)]
		[Operator(false)]
		public RenderState RasterizerBias(RenderState state,RasterizerStatePreset preset, int depthBias =1, float slopeScaleBias = 0)
		{
			var result = state?.Clone() ?? graphicsDevice.RenderStates.Default.Clone();
			result.Rasterizer = graphicsDevice.RenderStates.Rasterizer.GetState(preset);
			// The description is a struct copy of the preset's values. Only the two bias fields
			// are overridden, so the shared preset object is left unchanged.
			RasterizerStateDescription state_desc = result.Rasterizer.Description;
			state_desc.DepthBias = depthBias;
			state_desc.SlopeScaledDepthBias = slopeScaleBias;
			var device = (D3D11.Device)graphicsDevice;
			// A rasterizer state object is created once per distinct description and reused.
			RasterizerState biasState;
			// Two calls with the same preset, depthBias 1 and slope 0, give equal descriptions, so
			// the second call reuses the first object. Changing depthBias to 2 creates and stores
			// a new one.
			if (!biasStates.TryGetValue(state_desc, out biasState))
			{
				biasState = new RasterizerState(device, state_desc);
				biasStates[state_desc] = biasState;
			}
			// The preset rasterizer assigned above served only as the source description and is
			// replaced here.
			result.Rasterizer = biasState;
			return result;
		}
	}
}

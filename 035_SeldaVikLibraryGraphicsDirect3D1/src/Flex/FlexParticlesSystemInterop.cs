/*
 * Moves particle data between the particle attribute buffers and the buffers the Flex solver uses,
 * using compute passes over all particles. CopyParticlesToFlex runs before the solver: one pass
 * writes position and mass into a temporary buffer, and a second writes active indices.
 * ExtractPosition runs after the solver and copies positions from that temporary buffer back to
 * the Position attribute. The shader collection is created in the constructor and released in
 * Dispose.
 */
using System;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Graphics.Direct3D11.Particles;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;

namespace SeldaVik.Library.Graphics.Direct3D11.Flex
{
	public class FlexParticlesSystemInterop : IDisposable
	{
		private Direct3D11GraphicsDevice graphicsDevice;
		private FlexInteropShaders interopShaders;

		public FlexParticlesSystemInterop(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			this.interopShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FlexInteropShaders>(
				SchaderCollectionStorage.PreferIsolated);
		}

		public void Dispose()
		{
			graphicsDevice.ShaderCollectionFactory.Release(interopShaders);
		}

		/// <summary>
		/// Both passes write through compute write slot 0, the first into posMassTemp and the
		/// second into activeIndices. Attaching the second view replaces the first, and slot 0 is
		/// detached at the end.
		/// </summary>
		public void CopyParticlesToFlex(ParticleBehaviourContext behaviourContext, ReadWriteStructuredBuffer posMassTemp, ReadWriteStructuredBuffer activeIndices)
		{
			var graphicsContext = graphicsDevice.GraphicsContext;
			ParticleAttribute attributes = ParticleAttribute.Position;
			
			// With a Mass attribute, the SetInverseMass shader runs and Mass is bound next to
			// Position; otherwise SetUniformMass runs with Position alone.
			if (behaviourContext.ResourceBinder.HasAttribute(ParticleAttribute.Mass))
			{
				attributes |= ParticleAttribute.Mass;
				graphicsContext.SetComputeState(interopShaders.SetInverseMass());
			}
			else
			{
				graphicsContext.SetComputeState(interopShaders.SetUniformMass());
			}

			var posMassResult = behaviourContext.ResourceBinder.BindForRead(graphicsContext, attributes, 1);

			graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(posMassTemp.WriteView,
				0, 0);

			behaviourContext.DispatchAll(graphicsContext);

			// The attribute binding is released before the index pass, which binds no particle
			// attributes.
			posMassResult.Dispose();
			graphicsContext.SetComputeState(interopShaders.SetActiveIndices());
			graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(activeIndices.WriteView,
				0, 0);
			
			behaviourContext.DispatchAll(graphicsContext);

			graphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
		}
		
		/// <summary>
		/// Reads posMassTemp from compute read slot 0 and writes the Position attribute, then
		/// detaches the read slot so the temporary buffer is not left bound.
		/// </summary>
		public void ExtractPosition(ParticleBehaviourContext behaviourContext, ReadWriteStructuredBuffer posMassTemp)
		{
			var graphicsContext = graphicsDevice.GraphicsContext;
			
			graphicsContext.SetComputeState(interopShaders.ExtractPosition());

			var binderResult = behaviourContext.ResourceBinder.BindForWrite(graphicsContext, ParticleAttribute.Position, 1);

			
			graphicsContext.ResourceBindings.AttachBufferReadView(posMassTemp.ReadView, 0, ResourceBindingStageFlags.Compute);
			behaviourContext.DispatchAll(graphicsContext);
			
			binderResult.Dispose();
			
			graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Compute);
		}
		
		/// <summary>
		/// Variant that also writes a smoothed-position buffer through write slot 0.
		/// </summary>
		public void ExtractPosition(ParticleBehaviourContext behaviourContext, ReadWriteStructuredBuffer posMassTemp, ReadWriteStructuredBuffer smoothTemp)
		{
			var graphicsContext = graphicsDevice.GraphicsContext;
			graphicsContext.SetComputeState(interopShaders.ExtractPosition());

			var binderResult = behaviourContext.ResourceBinder.BindForWrite(graphicsContext, ParticleAttribute.Position, 1);

			graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(smoothTemp.WriteView, 0, 0);
			graphicsContext.ResourceBindings.AttachBufferReadView(posMassTemp.ReadView, 0, ResourceBindingStageFlags.Compute);
			
			behaviourContext.DispatchAll(graphicsContext);
			
			binderResult.Dispose();
			
			// Both the write slot holding smoothTemp and the read slot are detached after the
			// dispatch.
			graphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
			graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Compute);
		}
	}
}

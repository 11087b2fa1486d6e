/*
 * Advances GPU particles one frame with a Flex solver. The This method stores settings, colliders
 * and callbacks, and Integrate uses them each frame. Integrate creates the solver on first use,
 * then pushes parameters, planes and collision objects. It runs the pre-integration callbacks and
 * a force compute pass, then copies positions and masses into a temporary buffer through
 * FlexParticlesSystemInterop. After the solver runs, positions and velocities are written back,
 * and smoothed positions, densities, anisotropy and neighbour data can be pulled into particle
 * attributes. Dispose releases the shaders, interop, collision container and solver.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;
using FlexLibrary = SeldaVik.Graphics.Direct3D11.Flex.FlexLibrary;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;

namespace SeldaVik.Library.Graphics.Direct3D11.Flex
{
	[ServiceImporter]
	public class FlexParticleIntegrator : IDisposable, IParticleIntegrator
	{
		private Direct3D11GraphicsDevice graphicsDevice;
		private FlexLibrary flexLibrary;
		private Solver solver;
		private CollisionObjectsHostContainer collisionObjects;
		private FlexParticlesSystemInterop interop;
		
		private ParticleInteractionMode interactionMode;
		
		private IntegratorShaders integratorShaders;

		private IReadOnlyList<SharpDX.Plane> collisionPlanes;
		private IReadOnlyList<CollisionObject> customColliders;
		private IReadOnlyList<Action<Solver, ParticleBehaviourContext>> preintegrateSolverActions;
		
		/// <summary>
		/// Solver parameters assembled by This and copied into the solver at the start of every
		/// Integrate call.
		/// </summary>
		private FlexParams p = new FlexParams();
		private int subSteps;
		private bool smoothPositions;
		private bool extractAniso;
		private bool extractDensity;
		private bool extractNeighbours;
		/// <summary>
		/// Packs a Flex phase word by masking each argument into its own bit range: group into the
		/// low 20 bits, flags into 0xf00000 and channels into 0x7f000000. Integrate passes group 0
		/// and channels 0x7f000000, so the result is (flags &amp; 0xf00000) | 0x7f000000, and flag
		/// bits outside 0xf00000 are dropped.
		/// </summary>
		private int NvFlexMakePhaseWithChannels(int group, int particleFlags, int shapeChannels) => group & 0xfffff | particleFlags & 0xf00000 | shapeChannels & 0x7f000000;

		/// <summary>
		/// Creates the interop helper and the integrator shader collection up front; both are
		/// released only in Dispose.
		/// </summary>
		public FlexParticleIntegrator(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			this.interop = new FlexParticlesSystemInterop(this.graphicsDevice);
			this.integratorShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<IntegratorShaders>(
				SchaderCollectionStorage.PreferIsolated);
		}

		/// <summary>
		/// Stores the inputs and returns the same instance, so repeated calls reconfigure one
		/// integrator and its solver rather than building a new one. Nothing is simulated here; the
		/// values take effect on the next Integrate.
		/// </summary>
		[Metadata("flt.library.graphics.direct3d11.particles.flex.integrator", "Integrator",
			"Flex", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
		[OperatorAttribute(false)]
		public IParticleIntegrator This(
			FlexLibrary flexLibrary,
			[DataCollector]
			IReadOnlyList<SharpDX.Plane> collisionPlanes,
			[DataCollector]
			IReadOnlyList<CollisionObject> colliders,
			[DataCollector]
			IReadOnlyList<Action<Solver, ParticleBehaviourContext>> preintegrateSolverActions,
			ClothSimulationSettings clothSettings, FluidSimulationSettings fluidSettings,
			SimulationSettings simulationSettings, FluidRenderSettings fluidRenderSettings,
			DiffuseSimulationSettings diffuseSettings, ParticleInteractionMode interactionMode = ParticleInteractionMode.Fluid, int iterationCount = 4,
			int subSteps = 2, bool smoothPositions = false, bool extractAniso = false, bool extractDensity = false, bool extractNeighbours = false,

			[BoolBehaviour(BoolBehaviour.Bang)]
			bool resetPhase = false)
		{
			this.flexLibrary = flexLibrary;

			// The iteration count is written into p before the five settings objects each apply
			// their own fields to the same struct by reference.
			p.numIterations = iterationCount;
			this.smoothPositions = smoothPositions;
			this.extractAniso = extractAniso;
			this.extractDensity = extractDensity;
			this.extractNeighbours = extractNeighbours;
			
			simulationSettings.Apply(ref p);
			clothSettings.Apply(ref p);
			fluidSettings.Apply(ref p);
			fluidRenderSettings.Apply(ref p);
			diffuseSettings.Apply(ref p);

			customColliders = colliders;
			this.collisionPlanes = collisionPlanes;
			this.preintegrateSolverActions = preintegrateSolverActions;
			this.interactionMode = interactionMode;

			this.subSteps = subSteps;
			
			// A false input leaves a pending reset in place; the flag is cleared only in
			// Integrate, after the phases are rewritten.
			if (resetPhase) this.resetPhase = true;

			return this;
		}

		/// <summary>
		/// Starts true so the first Integrate writes phases even before This requests it.
		/// </summary>
		private bool resetPhase = true;

		public void Integrate(
			Direct3D11GraphicsContext graphicsContext, ParticleBehaviourContext behaviourContext,
			List<IParticleCollider> enabledColliders, float deltaTime)
		{
			// Integrate does nothing until This has supplied a Flex library.
			if (flexLibrary == null)
				return;
			
			if (solver == null)
			{
				// The solver and collision container are built once on first use, sized from the
				// maximum particle count at that time, and a phase write is forced for the new
				// solver.
				solver = new Solver(flexLibrary, maxParticles: behaviourContext.MaxParticleCount, maxDiffuseParticles: 0);
				collisionObjects = new CollisionObjectsHostContainer(flexLibrary, 32);
				resetPhase = true;
			}


			if (resetPhase)
			{
				// Fluid mode sets the Fluid flag, Cloth sets SelfCollide, and any other mode
				// leaves the flags at zero; the packed value is written for all MaxParticleCount
				// slots.
				FlexPhase phase = 0;
				if (interactionMode == ParticleInteractionMode.Fluid)
					phase |= FlexPhase.Fluid;
				else if (interactionMode == ParticleInteractionMode.Cloth)
				{
					phase |= FlexPhase.SelfCollide;
				}

				var nvFlexMakePhaseWithChannels =
					this.NvFlexMakePhaseWithChannels(0, (int) phase, 0x7f000000);

				solver.SetPhase(nvFlexMakePhaseWithChannels, behaviourContext.MaxParticleCount);

				resetPhase = false;
			}

			// Parameters and collision planes are resent every frame, so changes made through This
			// apply without rebuilding the solver.
			solver.SolverParameters = p;
			solver.SetCollisionPlanes(collisionPlanes, false);
			solver.UpdateParameters();

			// The collision container is emptied and refilled from the colliders list each frame,
			// then uploaded as a whole.
			collisionObjects.Clear();

			for (int i = 0; i < customColliders.Count; i++)
			{
				collisionObjects.AddCollisionObject(customColliders[i]);
			}

			collisionObjects.SendToSolver(solver);

			// The active count comes from the emitter's current emit count, while the Flex buffers
			// below stay sized for MaxParticleCount.
			solver.SetActiveCount((int) behaviourContext.CountHandler.GetEmitData(graphicsDevice.GraphicsContext).EmitCount);

			// Temporary GPU buffer with 16 bytes, four 32-bit values, per particle; the interop
			// fills it with position and mass, and the solver writes its results back into it.
			var posMassTemp = graphicsDevice.ResourceCache.LockWriteableStructuredBuffer(
				new WriteableStructuredBufferDesc()
				{
					ElementCount = behaviourContext.MaxParticleCount,
					ElementSize = 16,
				});
			
			// One int per particle slot, filled by the interop's active-indices pass.
			var activeIndices = graphicsDevice.ResourceCache.LockWriteableStructuredBuffer(
				new WriteableStructuredBufferDesc()
				{
					ElementCount = behaviourContext.MaxParticleCount,
					ElementSize = sizeof(int),
				});
			
			// Each locked buffer is wrapped for Flex through its underlying Direct3D buffer. The
			// velocity attribute buffer is wrapped directly at 12 bytes per particle, so solver
			// velocities land in it without an extraction pass.
			FlexDirect3DBuffer flexPosMassTemp = FlexDirect3DBuffer.FromRawBuffer(flexLibrary,
				posMassTemp.Resource.ReadView.ParentBuffer, behaviourContext.MaxParticleCount, 16);
			
			FlexDirect3DBuffer flexActiveIndices = FlexDirect3DBuffer.FromRawBuffer(flexLibrary,
				activeIndices.Resource.ReadView.ParentBuffer, behaviourContext.MaxParticleCount, sizeof(int));

			FlexDirect3DBuffer flexVelocities =
				FlexDirect3DBuffer.FromRawBuffer(flexLibrary, behaviourContext.ResourceBinder.DataStore.GetReadView(
					ParticleAttribute.Velocity).ParentBuffer, behaviourContext.MaxParticleCount, 12);

			var deviceContext = graphicsDevice.GraphicsContext;

			// Callbacks run before forces and particle upload, so they can alter solver state for
			// this frame.
			for (int i = 0; i < preintegrateSolverActions.Count; i++)
			{
				preintegrateSolverActions[i](solver, behaviourContext);
			}

			// Forces are folded into the velocity attribute on the GPU before the solver reads
			// that buffer, so SetVelocities picks up this frame's forces.
			Applyforces(deviceContext, behaviourContext);
			
			interop.CopyParticlesToFlex(behaviourContext, posMassTemp.Resource, activeIndices.Resource);

			solver.SetParticles(flexPosMassTemp, behaviourContext.MaxParticleCount);
			solver.SetActiveIndices(flexActiveIndices, behaviourContext.MaxParticleCount);
			solver.SetVelocities(flexVelocities, behaviourContext.MaxParticleCount);

			solver.Update(deltaTime, subSteps);

			// Results return to the same buffers: positions and masses into the temporary buffer,
			// and velocities straight into the velocity attribute. ExtractPosition then copies
			// positions out to the Position attribute.
			solver.GetParticles(flexPosMassTemp, behaviourContext.MaxParticleCount);
			solver.GetVelocities(flexVelocities, behaviourContext.MaxParticleCount);

			interop.ExtractPosition(behaviourContext, posMassTemp.Resource);

			// The index and velocity wrappers and the index buffer are no longer needed;
			// posMassTemp stays locked and wrapped until the end of the method.
			flexActiveIndices.Dispose();
			flexVelocities.Dispose();


			activeIndices.Unlock();

			// Each optional extraction needs both its flag and the matching attribute in the data
			// store; without the attribute the step is skipped.
			if (smoothPositions && behaviourContext.ResourceBinder.DataStore.HasAttribute(ParticleAttribute.Flex_Smooth_Position))
			{
				FlexDirect3DBuffer flexSmooth = FlexDirect3DBuffer.FromRawBuffer(flexLibrary,
					behaviourContext.ResourceBinder.DataStore.GetReadView(ParticleAttribute.Flex_Smooth_Position)
						.ParentBuffer, behaviourContext.MaxParticleCount, 16);
				
				solver.GetSmoothParticles(flexSmooth, behaviourContext.MaxParticleCount);
				flexSmooth.Dispose();
			}

			if (extractDensity && behaviourContext.ResourceBinder.DataStore.HasAttribute(ParticleAttribute.Flex_Density))
			{
				FlexDirect3DBuffer flexDensity = FlexDirect3DBuffer.FromRawBuffer(flexLibrary,
					behaviourContext.ResourceBinder.DataStore.GetReadView(ParticleAttribute.Flex_Density)
						.ParentBuffer, behaviourContext.MaxParticleCount, 4);
				
				solver.GetDensities(flexDensity, behaviourContext.MaxParticleCount);
				flexDensity.Dispose();
			}
			
			if (extractAniso)
			{
				if (behaviourContext.ResourceBinder.DataStore.HasAttribute(ParticleAttribute.Flex_Aniso1))
				{
					// Three buffers of 16 bytes per particle receive the anisotropy output in one
					// solver call.
					FlexDirect3DBuffer q1 = FlexDirect3DBuffer.FromRawBuffer(flexLibrary,
						behaviourContext.ResourceBinder.DataStore.GetReadView(ParticleAttribute.Flex_Aniso1)
							.ParentBuffer, behaviourContext.MaxParticleCount, 16);
					
					FlexDirect3DBuffer q2 = FlexDirect3DBuffer.FromRawBuffer(flexLibrary,
						behaviourContext.ResourceBinder.DataStore.GetReadView(ParticleAttribute.Flex_Aniso2)
							.ParentBuffer, behaviourContext.MaxParticleCount, 16);
					
					FlexDirect3DBuffer q3 = FlexDirect3DBuffer.FromRawBuffer(flexLibrary,
						behaviourContext.ResourceBinder.DataStore.GetReadView(ParticleAttribute.Flex_Aniso3)
							.ParentBuffer, behaviourContext.MaxParticleCount, 16);

					solver.GetAnisotropy(q1, q2, q3);
					q1.Dispose();
					q2.Dispose();
					q3.Dispose();
				}
			}

			if (extractNeighbours)
			{
				if (behaviourContext.ResourceBinder.DataStore.HasAttribute(ParticleAttribute.Flex_Neighbour_Count))
				{
					FlexDirect3DBuffer neighbourCountBuffer = FlexDirect3DBuffer.FromRawBuffer(flexLibrary,
						behaviourContext.ResourceBinder.DataStore.GetReadView(ParticleAttribute.Flex_Neighbour_Count)
							.ParentBuffer, behaviourContext.MaxParticleCount, sizeof(int));
					
					// The neighbour list holds 96 ints per particle slot, so 1,000 slots give
					// 96,000 elements.
					FlexDirect3DBuffer neighbourBuffer = FlexDirect3DBuffer.FromRawBuffer(flexLibrary,
						behaviourContext.ResourceBinder.DataStore.GetReadView(ParticleAttribute.Flex_Neighbour)
							.ParentBuffer, behaviourContext.MaxParticleCount * 96, sizeof(int));
					
					FlexDirect3DBuffer apiToInternal = FlexDirect3DBuffer.FromRawBuffer(flexLibrary,
						behaviourContext.ResourceBinder.DataStore.GetReadView(ParticleAttribute.Flex_Neighbour_Api_To_Int)
							.ParentBuffer, behaviourContext.MaxParticleCount, sizeof(int));
					
					FlexDirect3DBuffer phases = FlexDirect3DBuffer.FromRawBuffer(flexLibrary,
						behaviourContext.ResourceBinder.DataStore.GetReadView(ParticleAttribute.Flex_Neighbour_Int_To_Api)
							.ParentBuffer, behaviourContext.MaxParticleCount, sizeof(int));

					solver.GetNeighbors(neighbourCountBuffer, neighbourBuffer, apiToInternal, phases);
					neighbourCountBuffer.Dispose();
					neighbourBuffer.Dispose();
					apiToInternal.Dispose();
					phases.Dispose();
				}
			}
			
			// The temporary buffer's lock and its Flex wrapper are released last, after all solver
			// reads are done.
			posMassTemp.Unlock();
			flexPosMassTemp.Dispose();
		}

		/// <summary>
		/// Binds Velocity and Force for writing and, when the Mass attribute exists, Mass for
		/// reading, then dispatches one compute pass over all particles. The shader variant is
		/// chosen by that same Mass check.
		/// </summary>
		private void Applyforces(Direct3D11GraphicsContext graphicsContext, ParticleBehaviourContext behaviourContext)
		{
			ParticleAttribute attributes = 0;
			bool hasExternalVelocities = behaviourContext.ResourceBinder.HasAttribute(ParticleAttribute.Mass);

			if (hasExternalVelocities)
			{
				attributes |= ParticleAttribute.Mass;
			}
			
			var binderResult = behaviourContext.ResourceBinder.BindForWrite(
				graphicsContext, ParticleAttribute.Velocity | ParticleAttribute.Force, 0);
			
			var binderResult2 = behaviourContext.ResourceBinder.BindForRead(
				graphicsContext, attributes, 0);

			graphicsContext.SetComputeState(integratorShaders.ApplyForces(hasExternalVelocities));
			behaviourContext.DispatchAll(graphicsContext);
			
			binderResult.Dispose();
			binderResult2.Dispose();
		}

		/// <summary>
		/// The shader collections, interop, collision objects and solver are released here.
		/// </summary>
		public void Dispose()
		{
			graphicsDevice.ShaderCollectionFactory.Release(integratorShaders);
			Utilities.SafeDispose(ref interop);
			Utilities.SafeDispose(ref collisionObjects);
			Utilities.SafeDispose(ref solver);
		}
	}
}

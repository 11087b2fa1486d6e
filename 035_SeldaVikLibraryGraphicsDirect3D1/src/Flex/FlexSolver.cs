/*
 * Runs the Flex particle simulation as a stateful operator that is evaluated repeatedly. On the
 * first call, or after reset, it creates a Solver and a collision container and runs every
 * collected init action against a shared FlexEnvironmentHost. It builds the GPU-side
 * FlexEnvironmentD3D only if those actions added particles. On each call that has particles, it
 * pushes settings, collision planes and colliders to the solver. Except on the call that
 * initialised, it then runs the update actions and render layers, writes positions and velocities
 * to the solver and steps it. Results come back as buffer views, per-rigid transforms and
 * neighbour buffers; with no library or no particles, every output is emptied or null.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;
using FlexLibrary = SeldaVik.Graphics.Direct3D11.Flex.FlexLibrary;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;
using System;
using System.Collections.Generic;
using Buffer = SharpDX.Direct3D11.Buffer;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11.Flex
{
    [ServiceImporter]
    public class FlexSolver : IDisposable
    {
        /// <summary>
        /// One host reused for the operator's lifetime; it is Reset whenever a new solver is
        /// created, so particles seeded for an old solver are not carried over.
        /// </summary>
        FlexEnvironmentHost environmentHost = new FlexEnvironmentHost(524288, 524288, 524288);
        private Direct3D11GraphicsDevice graphicsDevice;
        private Solver solver;
        private CollisionObjectsHostContainer collisionObjectsContainer;
        private FlexEnvironmentD3D environmentD3d;
        private Spread<Geometry> geometryData = new Spread<Geometry>();
        private Spread<Matrix> geometryTransformData = new Spread<Matrix>();
        /// <summary>
        /// Carries the position and velocity write views and the dispatch size to the render layers
        /// during the update step.
        /// </summary>
        RenderLayerContext layerContext;
        public FlexSolver(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.layerContext = new RenderLayerContext(graphicsDevice, graphicsDevice.GraphicsContext);
        }

        /// <summary>
        /// This is the solver description
        /// </summary>
        /// <param name="timeStep">TimeStep</param>
        /// <param name="maxParticles">Maximum number of particles</param>
        /// <param name="enableRestState">Enable the use of the rest state buffer.</param>
        /// <param name="selfCollide">This will allow particles to self collide.</param>
        /// <param name="selfCollideFilter">This will only allow particles within the same group to collide</param>
        /// <param name="enableFluid">The particle solver will run the SPH solver, useful for fluids.</param>
        /// <param name="useSmoothedPositions">Set to true, read from the SmoothPositionBuffer.</param>
        /// <param name="enableAnisotropy">Carry out post-processing for fluid surface smoothing</param>
        /// <param name="enableDensity">Calculation of fluid density for use in rendering</param>
        /// <param name="enableRigidTransforms">Enable support for rigid body transforms</param>
        /// <param name="enableNeightbours">Enable support for getting particle neighbours</param>
        /// <param name="subSteps">At the end of the update step this will run an internal loop for increasing stability</param>
        /// <param name="reset">Reset the solver, This should be enabled to initialize the simulation, spreads etc.</param>
        /// <param name="enabled">Enable the solver, You can stop simulations at any frame</param>
        [Metadata(
        "flt.library.graphics.direct3d11.particles.flex.solver",
        "Solver",
        category: "Flex",
        SubCategory = "Direct3D11",
        Author = "jmorrow",
        Help = ""
        )]
        [Operator(false)]
        public StructuredBufferReadView This(
            // Render layer for updates
            Spread<RenderLayerItem> renderLayers,
            // Per instance values
            out Spread<Geometry> geometries,
            out Spread<Matrix> geometryTransforms,
            // Instances
            out int particleCount,
            out StructuredBufferReadView texCoords,
            out StructuredBufferReadView rigidPosition,
            out StructuredBufferReadView rigidOrientation,
            out StructuredBufferReadView neightbours,
            out StructuredBufferReadView neightboursCount,
            out StructuredBufferReadView neightboursApiToInt,
            out StructuredBufferReadView neightboursIntToApi,
            // Options
            FlexLibrary flexLibrary,
            FlexSettings settings,
            // Init
            [DataCollector] IReadOnlyList<Action<FlexEnvironmentHost>> initActions,
            [DataCollector] IReadOnlyList<Action<Solver, FlexEnvironmentHost>> updateActions,
            [DataCollector] IReadOnlyList<Plane> collisionPlanes,
            [DataCollector] IReadOnlyList<CollisionObject> colliders,
            [Default(0.16f)] float timeStep,
            int maxParticles = 65536,
            bool enableRestState = false,
            bool selfCollide = true,
            bool selfCollideFilter = true,
            bool enableFluid = false,
            bool useSmoothedPositions = false,
            bool enableAnisotropy = false,
            bool enableDensity = true,
            bool enableRigidTransforms = false,
            bool enableNeightbours = false,
            int subSteps = 2,
            [BoolBehaviour(BoolBehaviour.Bang)]
            bool reset = false,
            bool enabled = true
            )
        {
            // Without a library nothing can be built, so every output is cleared and the method
            // returns before touching solver state; any existing solver is kept for a later call.
            if (flexLibrary == null)
            {
                particleCount = 0;
                
                geometryData.SliceCount = 0;
                geometryTransformData.SliceCount = 0;
                geometryTransforms = geometryTransformData;
                geometries = geometryData;

                rigidOrientation = null;
                rigidPosition = null;
                neightbours = null;
                neightboursIntToApi = null;
                neightboursApiToInt = null;
                neightboursCount = null;
                texCoords = null;
                return null;
            }

            // Disposing both objects nulls the solver, so the solver == null branch below rebuilds
            // everything on this same call.
            if (reset)
            {
                Utilities.SafeDispose(ref solver);
                Utilities.SafeDispose(ref environmentD3d);
            }

            // Marks the call that built the solver; on that call the update actions, render layers
            // and solver step are skipped, so the first output shows the freshly seeded state.
            bool init = false;

            if (solver == null)
            {
                // maxParticles is the only operator input that reaches the Solver constructor; the
                // other arguments are fixed.
                solver = new Solver(flexLibrary,
                    maxParticles,
                    0,
                    96,
                    6,
                    FeatureMode.Default);

                collisionObjectsContainer = new CollisionObjectsHostContainer(flexLibrary, 32);

                // Clears the host before the init actions run, so the particle count afterwards
                // comes only from this call's init actions.
                environmentHost.Reset();

                // Init DataHost
                var description = new FlexEnvironmentInitOptions
                {
                    InitAllAsActive = true,
                    SelfCollide = selfCollide,
                    SelfCollideFilter = selfCollideFilter,
                    EnableRestState = enableRestState,
                    EnableFluid = enableFluid,
                };

                var desc = new FlexEnvironmentD3DOptions()
                {
                    enableTextureCoordinates = true,
                    enableTriangleIndices = true,
                    EnableAnisotropy = enableAnisotropy,
                    EnableDensity = enableDensity,
                    EnableRigid = enableRigidTransforms,
                    EnableNeightbours = enableNeightbours
                };

                // Init actions run in the collected order and null entries are skipped; each
                // appends its particles, springs or geometry to environmentHost.
                if(initActions != null)
                {
                    foreach (Action<FlexEnvironmentHost> action in initActions)
                    {
                        action?.Invoke(environmentHost);
                    }
                }

                // If the init actions produced nothing, environmentD3d stays null. The solver
                // still exists, so later calls do not rerun init until reset, and each of them
                // falls through to the empty outputs at the end.
                if (environmentHost.bufferHost.ParticleCount > 0)
                {
                    environmentHost.Apply(solver, description);
                    environmentD3d = new FlexEnvironmentD3D(flexLibrary, solver, environmentHost, graphicsDevice, desc);

                }

                // Null-conditional because environmentD3d is only built when particles exist.
                environmentD3d?.ReadPositionVelocity(solver);
                init = true;
            }

            if (environmentHost.bufferHost.ParticleCount > 0)
            {
                // The parameters are read into a local, edited by ref in settings.Apply and
                // assigned back; without the assignment the edits would not reach the solver.
                var pars = solver.SolverParameters;
                settings.Apply(ref pars);
                solver.SolverParameters = pars;

                solver.SetCollisionPlanes(collisionPlanes);

                // Colliders are rebuilt every call: cleared, re-added in input order and sent with
                // update true. The container therefore holds exactly this call's colliders.
                collisionObjectsContainer.Clear();
              
                for (int i = 0; i < colliders.Count; i++)
                {
                    collisionObjectsContainer.AddCollisionObject(colliders[i]);
                }

                collisionObjectsContainer.SendToSolver(solver, update: true);

                // Follows every parameter, plane and collider change above and precedes the step
                // below.
                solver.UpdateParameters();

                // Skipped when disabled, which stops stepping while the outputs below are still
                // refreshed; also skipped on the init call.
                if (enabled && init == false)
                {
                    if (updateActions != null)
                    {
                        foreach (Action<Solver, FlexEnvironmentHost> action in updateActions)
                        {
                            action?.Invoke(solver, environmentHost);
                        }
                    }

                    // The solver's position and velocity buffers are bound as the first and second
                    // write views, so compute passes in renderLayers can edit particles before the
                    // step.
                    layerContext.StructuredBufferWriteView = environmentD3d.PositionBuffer.d3dWriteView;
                    layerContext.StructuredBufferWriteView2 = environmentD3d.VelocityBuffer.d3dWriteView;

                    // One thread group per 128 elements, rounded up. For example, a position
                    // buffer of 1000 elements gives iDivUp(1000, 128) = 8 groups in X.
                    layerContext.CustomDispatcher = new Dispatcher(
                        new Int3(MathUtils.iDivUp(environmentD3d.PositionBuffer.ElementCount, 128), 1, 1));

                    renderLayers.RenderAll(graphicsDevice.CommandEncoder, layerContext);

                    //Detatch resources
                    graphicsDevice.GraphicsContext.ResourceBindings.DetachWriteViewCompute(0);
                    graphicsDevice.GraphicsContext.ResourceBindings.DetachWriteViewCompute(1);

                    // Runs after both compute write slots are detached. It hands the GPU-edited
                    // positions and velocities to the solver before Update advances it by timeStep
                    // with subSteps.
                    environmentD3d.WritePositions(solver);
                    environmentD3d.WriteVelocities(solver);
                    solver.Update(timeStep, subSteps);
                }

                // The count comes from the host, that is from what the init actions seeded, not
                // from the solver.
                particleCount = environmentHost.bufferHost.ParticleCount;

                // useSmoothedPositions is passed to ReadData here, and the same flag later picks
                // which view is returned.
                environmentD3d.ReadData(solver, useSmoothedPositions);

                // geometryData is refilled from environmentD3d on every call and is what the
                // geometries output returns.
                geometryData.AssignFrom(environmentD3d.geometries);
  
                environmentHost.rigidBodyHost.ReadPose(solver);

                texCoords = environmentD3d.texcoordView;
                // Rigid outputs are set only when both rigid buffers exist. Otherwise they are
                // null and geometryTransformData keeps whatever slices it last had.
                if (environmentD3d.RigidPositionBuffer != null && environmentD3d.RigidOrientationBuffer != null)
                {
                    // rigidOrientation receives the orientation buffer's view and rigidPosition
                    // receives the position buffer's view.
                    rigidOrientation = environmentD3d.RigidOrientationBuffer.d3dReadView;
                    rigidPosition = environmentD3d.RigidPositionBuffer.d3dReadView;

                    // One matrix per rigid body, sized from RigidCount before the streams are
                    // mapped.
                    geometryTransformData.SliceCount = environmentHost.rigidBodyHost.RigidCount;

                    DataStream positionStream = environmentHost.rigidBodyHost.positionsBuffer.Map();
                    DataStream rotationStream = environmentHost.rigidBodyHost.rotationsBuffer.Map();

                    // Each stream is read sequentially, one Quaternion and one Vector3 per body,
                    // so the i-th rotation pairs with the i-th position. With SharpDX row vectors,
                    // rotation * translation rotates first and then moves.
                    for (int i = 0; i < environmentHost.rigidBodyHost.RigidCount; i++)
                    {
                        geometryTransformData[i] = Matrix.RotationQuaternion(rotationStream.Read<Quaternion>())
                            * Matrix.Translation(positionStream.Read<Vector3>());
                    }

                    // Both buffers stay mapped until all RigidCount reads are done.
                    environmentHost.rigidBodyHost.positionsBuffer.Unmap();
                    environmentHost.rigidBodyHost.rotationsBuffer.Unmap();

                    geometryTransforms = geometryTransformData;
                    geometries = geometryData;
                }
                else
                {
                    rigidOrientation = null;
                    rigidPosition = null;
                    geometryTransforms = geometryTransformData;
                    geometries = geometryData;
                }

                // Neighbour views are exposed only when all four neighbour buffers exist;
                // otherwise all four outputs are null together.
                if (environmentD3d.NeighbourBuffer != null && environmentD3d.NeighbourIntToIdBuffer != null
                    && environmentD3d.NeighbourIdToIntBuffer != null && environmentD3d.NeighbourCountBuffer != null)
                {
                    neightbours = environmentD3d.NeighbourBuffer.ReadView;
                    neightboursIntToApi = environmentD3d.NeighbourIntToIdBuffer.ReadView;
                    neightboursApiToInt = environmentD3d.NeighbourIdToIntBuffer.ReadView;
                    neightboursCount = environmentD3d.NeighbourCountBuffer.ReadView;
                }
                else
                {
                    neightbours = null;
                    neightboursIntToApi = null;
                    neightboursApiToInt = null;
                    neightboursCount = null;
                }

                // With useSmoothedPositions, the smoothed buffer's view is returned in place of
                // the raw positions.
                if (useSmoothedPositions)
                    return environmentD3d.SmoothedPositionBuffer.ReadView;

                return environmentD3d.PositionBuffer.ReadView;
            }
            // Reached when the host holds no particles, including after an init whose actions
            // seeded nothing; the outputs match the no-library case.
            particleCount = 0;
            geometryData.SliceCount = 0;
            geometryTransformData.SliceCount = 0;
            geometryTransforms = geometryTransformData;
            geometries = geometryData;

            rigidOrientation = null;
            rigidPosition = null;
            neightbours = null;
            neightboursIntToApi = null;
            neightboursApiToInt = null;
            neightboursCount = null;
            texCoords = null;
            return null;
        }

        /// <summary>
        /// Releases the solver, the GPU environment, the collision container and the render
        /// context; the shared host is not disposed here.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref solver);
            Utilities.SafeDispose(ref environmentD3d);
            Utilities.SafeDispose(ref collisionObjectsContainer);
            Utilities.SafeDispose(ref layerContext);
        }
    }
}

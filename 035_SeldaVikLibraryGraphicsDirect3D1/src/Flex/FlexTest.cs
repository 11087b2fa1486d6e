/*
 * Simulates a set of small cloth grids, one per input point, and returns their particle positions
 * as a GPU buffer view on every call. The solver, collider container and Direct3D environment are
 * built only on the first call or after a reset, when the host buffers are refilled with spring
 * grids and uploaded to the solver. Every call then rewrites the solver parameters, collision
 * planes and colliders, optionally steps the simulation and copies its state into the Direct3D
 * buffers behind the outputs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SharpDX;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;
using FlexLibrary = SeldaVik.Graphics.Direct3D11.Flex.FlexLibrary;

namespace SeldaVik.Library.Graphics.Direct3D11.Flex
{
    [ServiceImporter]
    public class FlexTest : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private SeldaVik.Graphics.Direct3D11.Flex.Solver solver;
        private CollisionObjectsHostContainer collisionObjectsContainer;
        private FlexEnvironmentD3D environmentD3d;
        /// <summary>
        /// Host-side buffers created once per node, with each of the three constructor arguments
        /// 512*1024 = 524288; Reset empties them on each rebuild.
        /// </summary>
        private FlexEnvironmentHost environmentHost = new FlexEnvironmentHost(512*1024, 512*1024, 512*1024);

        public FlexTest(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.particles.flex.test", "Test", "Flex", SubCategory ="Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public StructuredBufferReadView This(
            FlexLibrary flexLibrary,
            [Default(new float[] { 0.0f, -9.8f, 0.0f })]
            Vector3 gravity,
            Spread<Vector3> initial,
            Spread<Vector3> velocity,
            ClothSimulationSettings clothSettings,
            [DataCollector]
            IReadOnlyList<Plane> collisionPlanes,
            [DataCollector]
            IReadOnlyList<CollisionObject> colliders,
            [Default(0.16f)]
            float timeStep,
            bool reset,
            out Geometry geom,
            out StructuredBufferReadView texCoords,
            int maxCount = 64 * 1024,
            float radius = 0.2f,
            bool enabled = true
            )
        {
            
            // With no library every output is null and nothing is built, so a later call with a
            // library starts from scratch.
            if(flexLibrary == null)
            {
                geom = null;
                texCoords = null;
                return null;
            }
            // A reset disposes the solver and Direct3D environment, so the simulation starts over
            // from the current inputs.
            if (reset)
            {
                SeldaVik.Core.Utilities.SafeDispose(ref this.solver);
                SeldaVik.Core.Utilities.SafeDispose(ref this.environmentD3d);
            }
            if (this.solver == null)
            {
                this.solver = new SeldaVik.Graphics.Direct3D11.Flex.Solver(flexLibrary, maxCount, 0, 96, 6);
                this.collisionObjectsContainer = new CollisionObjectsHostContainer(flexLibrary, 32);

                this.environmentHost.Reset();

                // Each point in initial seeds its own grid with velocity[i]; the grid arguments
                // are fixed at 6 by 6, and radius is passed to the generator as well as to the
                // solver.
                for(int i=0; i<initial.SliceCount; i++)
                {
                    Generators.CreateSpringGrid(
                        this.environmentHost,
                        initial[i],
                        6,
                        6,
                        radius,
                        0,
                        0.9f,
                        0.8f,
                        0.5f,
                        velocity[i],
                        1.0f
                        );
                }

                // Every particle starts active, with self-collision and its filter switched on.
                var environmentD3DInitOptions = new FlexEnvironmentInitOptions
                {
                    InitAllAsActive = true,
                    SelfCollide = true,
                    SelfCollideFilter = true,
                };
                this.environmentHost.Apply(solver, environmentD3DInitOptions);

                var environmentD3DOptions = new FlexEnvironmentD3DOptions()
                {
                    enableTextureCoordinates = true,
                    enableTriangleIndices = true
                };
                this.environmentD3d = new FlexEnvironmentD3D(flexLibrary, this.solver, environmentHost, this.graphicsDevice, environmentD3DOptions);
            }

            // Parameters are set on every call, so changes to gravity, radius and the cloth
            // settings apply without a reset; where a field is assigned twice the later value
            // holds, e.g. numIterations ends at 8.
            var par = this.solver.SolverParameters;
            int size = Marshal.SizeOf<FlexParams>(par);

            par.numIterations = 4;
            par.gravity = gravity;
            // The solver radius is the input scaled by 1.05, so the default 0.2 becomes 0.21.
            par.radius = radius * 1.05f;
            par.solidRestDistance = 0.05f;
            par.fluidRestDistance = 0.0f;
            par.staticFriction = 0.0f;
            par.particleFriction = 0.0025f;
            par.restitution = 0.0f;
            par.adhesion = 0.0f;
            par.sleepThreshold = 0.0f;
            par.maxSpeed = float.MaxValue;
            par.maxAcceleration = 100.0f;    // approximately 10x gravity
            par.shockPropagation = 0.0f;
            par.dissipation = 0.0f;
            par.damping = 0.0f;
            par.cohesion = 0.025f;
            par.surfaceTension = 0.0f;
            par.viscosity = 0.0f;
            par.vorticityConfinement = 0.0f;
            par.anisotropyScale = 1.0f;
            par.anisotropyMin = 0.01f;
            par.anisotropyMax = 2.0f;
            par.smoothing = 1.0f;
            par.solidPressure = 1.0f;
            par.freeSurfaceDrag = 0.0f;
            par.buoyancy = 1.0f;
            par.diffuseThreshold = 100.0f;
            par.diffuseBuoyancy = 1.0f;
            par.diffuseDrag = 0.8f;
            par.diffuseBallistic = 16;
            par.diffuseLifetime = 2.0f;
            par.collisionDistance = 0.05f;
            par.particleCollisionMargin = 0.0f;
            par.shapeCollisionMargin = 0.0125f;
            par.radius = radius * 1.05f;
            par.dynamicFriction = 0.25f;
            par.dissipation = 0.0f;
            par.numIterations = 8;
            par.viscosity = 0.0f;
            par.collisionDistance = 0.05f;
            par.relaxationMode = RelaxationMode.Global;
            par.relaxationFactor = 0.25f;
            par.drag = clothSettings.Drag;
            par.lift = clothSettings.Lift;
            par.wind = clothSettings.Wind;

            this.solver.SolverParameters = par;

            this.solver.SetCollisionPlanes(collisionPlanes);

            // Planes and colliders are resent on every call, the container being cleared and
            // refilled from the current list first.
            this.collisionObjectsContainer.Clear();
            for (int i = 0; i < colliders.Count; i++)
            {
                this.collisionObjectsContainer.AddCollisionObject(colliders[i]);
            }
            this.collisionObjectsContainer.SendToSolver(solver, true);
            this.solver.UpdateParameters();

            // Skipping the step still reads the state back, so a disabled node keeps outputting
            // the last positions; a step advances by timeStep, 0.16 by default, with a fixed
            // second argument of 2.
            if (enabled)
            {
                solver.Update(timeStep, 2);
            }

            this.environmentD3d.ReadPositionVelocity(solver);

            // Both out values and the returned view come from environmentD3d, so they are replaced
            // on reset and released on Dispose.
            geom = this.environmentD3d.geometry;
            texCoords = this.environmentD3d.texcoordView;

            return this.environmentD3d.PositionBuffer.ReadView;
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.environmentD3d);
            SeldaVik.Core.Utilities.SafeDispose(ref this.collisionObjectsContainer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.solver);
        }
    }
}

/*
 * Simulates one or more pressurised closed meshes and returns their particle positions, with
 * normals and texture coordinates, as GPU buffer views on each call. On the first call or after a
 * reset, the mesh is read back from the GPU and copied once per world matrix into the host
 * buffers, each copy in its own group, then uploaded to the solver and wrapped in a Direct3D
 * environment. Every call reapplies settings, planes, per-copy pressure and colliders, optionally
 * steps with substeps, and reads the data back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using SharpDX;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;
using FlexLibrary = SeldaVik.Graphics.Direct3D11.Flex.FlexLibrary;

namespace SeldaVik.Library.Graphics.Direct3D11.Flex
{
    [ServiceImporter]
    public class Inflatable : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private SeldaVik.Graphics.Direct3D11.Flex.Solver solver;
        private CollisionObjectsHostContainer collisionObjectsContainer;
        private FlexEnvironmentD3D environmentD3d;
        private FlexEnvironmentHost environmentHost = new FlexEnvironmentHost(512 * 1024, 512 * 1024, 512 * 1024);

        public Inflatable(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.particles.flex.inflatable", "Inflatable", "Flex", SubCategory ="Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public StructuredBufferReadView This(
            FlexLibrary flexLibrary,
            Geometry initialGeometry,
            Spread<Matrix> world,
            Spread<Vector3> velocity,
            FlexSettings settings,
            [DataCollector]
            IReadOnlyList<Plane> collisionPlanes,
            [DataCollector]
            IReadOnlyList<CollisionObject> colliders,
            [Default(0.16f)]
            float timeStep,
            bool reset,
            out Geometry geom,
            out StructuredBufferReadView normalsView,
            out StructuredBufferReadView texCoordView,
            float pressure,
            bool enableRestState,
            float stretchStiffness = 0.8f,
            float bendStiffness = 0.8f,
            int substeps = 2,
            bool selfCollide = false,
            bool flipNormals = false,
            bool enableUV = false,
            int maxCount = 64 * 1024,
            bool enabled = true
        )
        {
            
            // Without a library all three outputs and the return are null and nothing is built.
            if(flexLibrary == null)
            {
                geom = null;
                normalsView = null;
                texCoordView = null;
                return null;
            }
            if (reset)
            {
                SeldaVik.Core.Utilities.SafeDispose(ref this.solver);
                SeldaVik.Core.Utilities.SafeDispose(ref this.environmentD3d);
            }
            // Mesh data, world, velocity, stiffness, flipNormals, selfCollide, enableRestState and
            // enableUV are used only while building, so changing them needs a reset.
            if (this.solver == null)
            {
                this.solver = new Solver(flexLibrary, maxCount, 0, 96, 6);
                this.collisionObjectsContainer = new CollisionObjectsHostContainer(flexLibrary, 32);

                this.environmentHost.Reset();

                RawBufferReadView indexView;
                RawBufferReadView posView;
                initialGeometry.TryGetReadView("POSITION", out posView);
                RawBufferReadView texCoordReadView;
                initialGeometry.TryGetReadView("TEXCOORD", out texCoordReadView);
                initialGeometry.TryGetIndexBufferReadView(out indexView);
                var v = this.graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Vector3>(posView.ParentBuffer);
                Vector2[] uvs = null;
                // UVs are read only if the geometry has a TEXCOORD view and enableUV is set;
                // otherwise null is passed to the mesh generator.
                if (texCoordReadView != null && enableUV) uvs = this.graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Vector2>(texCoordReadView.ParentBuffer);
                var ind = this.graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Int3>(indexView.ParentBuffer);
                // wPos is a separate array, so each copy is transformed from the untouched source
                // positions v rather than from the previous copy.
                var wPos = v.Select(po => po).ToArray();
                // One mesh per world matrix: three matrices give three copies, all starting with
                // velocity[0].
                for (int i = 0; i < world.SliceCount; i++)
                {
                    for (int j = 0; j < v.Length; j++)
                    {
                        wPos[j] = Vector3.TransformCoordinate(v[j], world[i]);
                    }
                    Generators.CreateTriangleMesh(
                        this.environmentHost,
                        wPos,
                        uvs,
                        ind,
                        0,
                        stretchStiffness,
                        bendStiffness,
                        velocity[0],
                        1.0f,
                        pressure,
                        flipNormals
                        );
                    // Each copy ends by starting a new group index, so the next copy goes into a
                    // separate group.
                    this.environmentHost.bufferHost.NewGroupIndex();
                }

                // Self-collision comes from the input with its filter off, and rest-state use
                // follows enableRestState.
                var environmentD3DInitOptions = new FlexEnvironmentInitOptions
                {
                    InitAllAsActive = true,
                    SelfCollide = selfCollide,
                    SelfCollideFilter = false,
                    EnableRestState = enableRestState

                };
                this.environmentHost.Apply(solver, environmentD3DInitOptions);

                var environmentD3DOptions = new FlexEnvironmentD3DOptions()
                {
                    enableTextureCoordinates = true,
                    enableTriangleIndices = true,
                };
                this.environmentD3d = new FlexEnvironmentD3D(flexLibrary, this.solver, environmentHost, this.graphicsDevice, environmentD3DOptions);
            }

            var par = this.solver.SolverParameters;
            settings.Apply(ref par);
            this.solver.SolverParameters = par;

            this.solver.SetCollisionPlanes(collisionPlanes);
            // Pressure is set for indices 0 to world.SliceCount - 1 on every call, so changing
            // pressure needs no reset; Update then runs against the solver with those values.
            for (int i = 0; i < world.SliceCount; i++)
            {
                this.environmentHost.inflatableHost.SetPressure(i, pressure);
            }
            this.environmentHost.inflatableHost.Update(solver);

            // The container is cleared and refilled from the current colliders on every call
            // before being sent.
            this.collisionObjectsContainer.Clear();
            for (int i = 0; i < colliders.Count; i++)
            {
                this.collisionObjectsContainer.AddCollisionObject(colliders[i]);
            }
            this.collisionObjectsContainer.SendToSolver(solver, true);
            this.solver.UpdateParameters();

            // When disabled the step is skipped but data is still read back, so the outputs keep
            // the last state; substeps defaults to 2.
            if (enabled)
            {
                solver.Update(timeStep, substeps);
            }

            // ReadData is called here with false, rather than ReadPositionVelocity as in the cloth
            // nodes, and normalView is output alongside positions and texture coordinates.
            this.environmentD3d.ReadData(solver, false);

            geom = this.environmentD3d.geometry;
            normalsView = this.environmentD3d.normalView;
            texCoordView = this.environmentD3d.texcoordView;

            return this.environmentD3d.PositionBuffer.ReadView;
        }

        public void Dispose()
        {
            // Released in reverse order of creation, the solver last.
            SeldaVik.Core.Utilities.SafeDispose(ref this.environmentD3d);
            SeldaVik.Core.Utilities.SafeDispose(ref this.collisionObjectsContainer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.solver);
        }
    }
}

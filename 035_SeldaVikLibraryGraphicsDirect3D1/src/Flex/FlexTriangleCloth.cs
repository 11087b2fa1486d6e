/*
 * Turns an indexed triangle mesh into simulated cloth and returns the particle positions as a GPU
 * buffer view on every call. On the first call or after a reset, the mesh's positions, indices and
 * optionally texture coordinates are read back from the GPU, transformed by world, and each
 * triangle is generated as a subdivided cloth triangle before being uploaded to the solver and
 * wrapped in a Direct3D environment. Each later call applies the settings, collision planes and
 * colliders, optionally steps, and reads the state back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Maths;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SharpDX;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;
using FlexLibrary = SeldaVik.Graphics.Direct3D11.Flex.FlexLibrary;

namespace SeldaVik.Library.Graphics.Direct3D11.Flex
{
    [ServiceImporter]
    public class FlexTriangleCloth : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private SeldaVik.Graphics.Direct3D11.Flex.Solver solver;
        private CollisionObjectsHostContainer collisionObjectsContainer;
        private FlexEnvironmentD3D environmentD3d;
        private FlexEnvironmentHost environmentHost = new FlexEnvironmentHost(512 * 1024, 512 * 1024, 512 * 1024);

        public FlexTriangleCloth(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.particles.flex.trianglecloth", "TriangleCloth", "Flex", SubCategory ="Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public StructuredBufferReadView This(
            FlexLibrary flexLibrary,
            Geometry initialGeometry,
            Matrix world,
            Spread<Vector3> velocity,
            FlexSettings settings,
            [DataCollector]
            IReadOnlyList<Plane> collisionPlanes,
            [DataCollector]
            IReadOnlyList<CollisionObject> colliders,
            [Default(0.16f)]
            float timeStep,
            float sitffness,
            bool reset,
            out Geometry geom,
            out StructuredBufferReadView texCoords,
            int maxCount = 64 * 1024,
            bool enabled = true,
            bool allowUv = false
        )
        {
            
            // Without a library all outputs are null and nothing is built.
            if(flexLibrary == null)
            {
                geom = null;
                texCoords = null;
                return null;
            }
            if (reset)
            {
                SeldaVik.Core.Utilities.SafeDispose(ref this.solver);
                SeldaVik.Core.Utilities.SafeDispose(ref this.environmentD3d);
            }
            // Only the first call or one after a reset builds the cloth, so initialGeometry,
            // world, velocity, sitffness and allowUv take effect only then.
            if (this.solver == null)
            {
                this.solver = new SeldaVik.Graphics.Direct3D11.Flex.Solver(flexLibrary, maxCount, 0, 96, 6);
                this.collisionObjectsContainer = new CollisionObjectsHostContainer(flexLibrary, 32);

                this.environmentHost.Reset();

                RawBufferReadView indexView;
                RawBufferReadView posView;
                initialGeometry.TryGetReadView("POSITION", out posView);
                initialGeometry.TryGetIndexBufferReadView(out indexView);
                // Buffers are read back to the CPU: positions as Vector3 and indices as Int3, one
                // element per triangle.
                var v = this.graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Vector3>(posView.ParentBuffer);
                var ind = this.graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Int3>(indexView.ParentBuffer);
                // UVs are read only when the geometry has a TEXCOORD view and allowUv is set; the
                // same test picks the generator below, so uvs is never read while null.
                bool p = initialGeometry.TryGetReadView("TEXCOORD", out RawBufferReadView texCoordView);
                Vector2[] uvs = null;
                if (p && allowUv) uvs = this.graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Vector2>(texCoordView.ParentBuffer);
                // Each triangle i gets velocity[i], so velocities are indexed per triangle, not
                // per vertex: a mesh of 12 triangles reads velocity[0] to velocity[11].
                for (int i = 0; i < ind.Length; i++)
                {
                    var w = ind[i];
                    // Vertices are transformed into world space only at build time, so world is
                    // baked into the initial particles.
                    var q1 = Vector3.TransformCoordinate(v[w.X], world);
                    var q2 = Vector3.TransformCoordinate(v[w.Y], world);
                    var q3 = Vector3.TransformCoordinate(v[w.Z], world);
                    if ( p && allowUv)
                    {
                        var u1 = uvs[w.X];
                        var u2 = uvs[w.Y];
                        var u3 = uvs[w.Z];
                        Generators.CreateSubDivTriangleUV(
                            environmentHost,
                            q1,
                            q2,
                            q3,
                            u1,
                            u2,
                            u3,
                            0,
                            sitffness,
                            velocity[i],
                            1.0f
                            );


                    }
                    else
                    {
                        Generators.CreateSubDivTriangle(
                            environmentHost,
                            q1,
                            q2,
                            q3,
                            0,
                            sitffness,
                            velocity[i],
                            1.0f
                            );
                    }
                }

                // All particles start active, with self-collision and its filter on.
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

            // Parameters are passed through settings.Apply on every call, so settings changes take
            // effect without a reset.
            var par = this.solver.SolverParameters;
            
            settings.Apply(ref par);

            this.solver.SolverParameters = par;

            this.solver.SetCollisionPlanes(collisionPlanes);

            // The collider container is cleared and refilled from the current list each call
            // before being sent to the solver.
            this.collisionObjectsContainer.Clear();
            for (int i = 0; i < colliders.Count; i++)
            {
                this.collisionObjectsContainer.AddCollisionObject(colliders[i]);
            }
            this.collisionObjectsContainer.SendToSolver(solver, true);
            this.solver.UpdateParameters();

            // A disabled node skips the step but still reads state back, so it keeps outputting
            // the last positions; the step uses timeStep (0.16 by default) with a fixed 2.
            if (enabled)
            {
                solver.Update(timeStep, 2);
            }

            this.environmentD3d.ReadPositionVelocity(solver);

            geom = this.environmentD3d.geometry;
            texCoords = this.environmentD3d.texcoordView;

            // The outputs belong to environmentD3d and are replaced on reset and released on
            // Dispose.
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

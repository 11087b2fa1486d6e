/*
 * Builds Flex springs from a mesh's triangle edges. This stores its settings in fields and returns
 * Apply as a delegate. When Apply is invoked with a solver, it reads the geometry's position and
 * index buffers back from the GPU. It adds one spring per triangle edge, with the rest length set
 * to the edge's current length, and passes the arrays to the solver. Because the settings live in
 * shared fields, the latest This call decides what every delegate returned by this instance does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Library.Graphics;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11.Flex
{
    [ServiceImporter]
    public class FlexGeometrySpringBuildAction : IDisposable
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;

        Geometry geometry;
        bool enabled;
        /// <summary>
        /// Every spring built by Apply gets this same coefficient.
        /// </summary>
        float stiffness = 1f;
        /// <summary>
        /// When true, Apply also passes the mesh's triangle indices to the solver as dynamic
        /// triangles.
        /// </summary>
        bool pushTriangles = false;

        public FlexGeometrySpringBuildAction(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.particles.flex.geometrysprings",
            "GeometrySprings",
            "Flex",
            SubCategory = "Direct3D11",
            Author = "jdoe",
            Help = "")]
        [Operator(false)]
        public Action<SeldaVik.Graphics.Direct3D11.Flex.Solver, ParticleBehaviourContext> This(
            [Default(true)]bool enabled,
            Geometry geometry,
            bool pushTriangles = false,
            float stiffness = 1f
            )
        {
            this.geometry = geometry;
            this.enabled = enabled;
            this.stiffness = stiffness;
            this.pushTriangles = pushTriangles;

            // Parameters are read from the fields when the solver invokes the delegate, not when
            // This is called.
            return Apply;
        }

        void Apply(SeldaVik.Graphics.Direct3D11.Flex.Solver solver, ParticleBehaviourContext behaviourContext)
        {
            if(enabled)
            {
                this.geometry.ReadVertexCountDebug(graphicsDevice.GraphicsContext);
                // Only the index count drives the loop below; three indices make one triangle.
                int icount = this.geometry.ReadIndexCountDebug(this.graphicsDevice.GraphicsContext);

                // geometry vertex resources
                RawBufferReadView iview, posView;
                
                // The POSITION view supplies the vertex positions that each spring's rest length
                // is measured from.
                this.geometry.TryGetReadView("POSITION", out posView);
                this.geometry.TryGetReadView("NORMAL", out RawBufferReadView norView);

                // index buffer resource
                this.geometry.TryGetIndexBufferReadView(out iview);

                // readback values
                var posData = graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Vector3>(posView.ParentBuffer);
                var norData = norView != null ? graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Vector3>(norView.ParentBuffer) : null;

                // The index buffer is read back twice: as Int3 triples for walking triangles, and
                // as flat ints for SetDynamicTriangles.
                var indexData = graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Int3>(iview.ParentBuffer);
                var indecesLinear = graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<int>(iview.ParentBuffer);

                // springs
                List<float> restlen = new List<float>();
                List<int> springIds = new List<int>();
                List<float> coeffs = new List<float>();

                // build springs
                int tricount = icount / 3;

                // Each triangle adds three springs: X-Y, Y-Z and Z-X. For example, 6 indices give
                // 2 triangles and 6 springs. An edge shared by two triangles is added once for
                // each of them.
                for(int i = 0; i < tricount; i++)
                {
                    Int3 tri = indexData[i];

                    Vector3 p0, p1, p2;

                    p0 = posData[tri.X];
                    p1 = posData[tri.Y];
                    p2 = posData[tri.Z];

                    // springIds holds the pairs flat, so spring k uses springIds[2k] and
                    // springIds[2k+1], with restlen[k] and coeffs[k] kept in step.
                    springIds.Add(tri.X); springIds.Add(tri.Y);
                    restlen.Add(Vector3.Distance(p0, p1));
                    coeffs.Add(stiffness);

                    springIds.Add(tri.Y); springIds.Add(tri.Z);
                    restlen.Add(Vector3.Distance(p1, p2));
                    coeffs.Add(stiffness);

                    springIds.Add(tri.Z); springIds.Add(tri.X);
                    restlen.Add(Vector3.Distance(p2, p0));
                    coeffs.Add(stiffness);
                }


                // set
                solver.SetSprings(springIds.ToArray(), restlen.ToArray(), coeffs.ToArray());
                // indexData.Length is passed as the triangle count, alongside the flat index
                // array.
                if(pushTriangles)
                    solver.SetDynamicTriangles(indecesLinear, null, indexData.Length);
            }
        }


        public void Dispose()
        {
            
        }
    }
}

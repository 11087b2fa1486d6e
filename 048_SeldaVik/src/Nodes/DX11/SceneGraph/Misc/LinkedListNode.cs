/*
 * Builds a 3D linked-list grid over a position buffer and exposes its buffers to compute shaders,
 * with the same scale and grid parameters as the histo-pyramid node. The LinkedList3D instance is
 * created with the node and initialized in AssignContainer. Each Apply resizes it and runs it with
 * a compute dispatch callback. ApplyGrid then binds the link and offset buffers.
 */
using System;
using System.Collections.Generic;
using SharpDX;
using SeldaVik.API;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using EvveTo.Particles;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using NorroLin.Lib.LinkedList;
using NorroLin.Lib;

namespace SeldaVik.Nodes.DX11.SceneGraph.Misc
{
    [API.DX11.SceneGraphNode(Name = "LinkedList", Category = "Grid", SubCategory = "Structures", SystemName = "flt.dx11.sg.llgrid")]
    public class LinkedListNode : API.DX11.ISceneGraphNodeInstance, IGridHashObject
    {
        INodeParameter<Vector3> scale;
        INodeParameter<int> grid;
        protected API.DX11.ISceneGraphNodeContainer Container { get; private set; }
        /// <summary>
        /// Created with the node; it is usable only after AssignContainer calls Initialize.
        /// </summary>
        LinkedList3D
            ll = new LinkedList3D();

        public int GridCount
        {
            get
            {
                return grid.Value;
            }
        }

        /// <summary>
        /// Divides each axis by Scale; the default 16 maps (16, 0, 8) to (1, 0, 0.5).
        /// </summary>
        public Matrix Transform
        {
            get
            {
                Vector3
                    scc = scale.Value;
                return Matrix.Scaling(1.0f / scc.X, 1.0f / scc.Y, 1.0f / scc.Z);
            }
        }
        public void AssignContainer(API.DX11.ISceneGraphNodeContainer container)
        {
            Container = container;
            Container.BindInterface<IGridHashObject>(this);

            scale = Container.CreateParameter<Vector3>("Scale", new Vector3(16, 16, 16));
            grid = Container.CreateParameter<int>("Grid", 64);

            ll.Initialize(container.RenderDevice, SeldaVik.DX11.EffectManager.Instance);
        }

        public void Apply(
            RenderContext context,
            IDxUnorderedResource positionbuffer,
            int ElementCount,
            int ProcessCount)
        {
            // Resized on every call from the current grid value and element count.
            ll.SetSize(grid.Value, ElementCount);

            Action<RenderContext> a = ctx =>
            {
                // Rounds up to whole groups of 64 threads: ProcessCount 100 gives (100 + 63) / 64
                // = 2 groups, and 128 also gives 2.
                ctx.Context.Dispatch((ProcessCount + 63) / 64, 1, 1);
            };
            ll.Apply(context, positionbuffer, Transform, a);

        }

        public void ApplyParticle(RenderContext context, IDxUnorderedResource positionbuffer, int ElementCount, ParticleReaderContext particles)
        {
            ll.SetSize(grid.Value, ElementCount);

            Action<RenderContext> a = ctx =>
            {
                // The particle path dispatches over all particles with 64 threads per group.
                particles.DispatchAll(ctx, 64);
            };
            ll.Apply(context, positionbuffer, Transform, a);
        }

        public void ApplyGrid(EffectInstance shader)
        {
            shader.SetBySemantic("GRIDCELLSIZE", GridCount);
            shader.SetBySemantic("POINTTRANSFORM", Transform);
            shader.SetBySemantic("LINKBUFFER", ll.LinkBuffer.ShaderView);
            shader.SetBySemantic("OFFSETBUFFER", ll.OffsetBuffer.ShaderView); 
        }

        public void Dispose()
        {
            // Disposes unconditionally and leaves the field set.
            ll.Dispose();
        }
    }
}

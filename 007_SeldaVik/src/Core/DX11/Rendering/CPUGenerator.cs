/*
 * Builds a mesh on the CPU once from an IGeometryGenerator, uploads it as immutable structured
 * buffers, and then copies it into GPU geometry buffers with compute passes. Reset must run before
 * the Initialize methods. It drops any previous buffers, collects vertices and indices through a
 * MultiListGeometryAppender, and creates the three buffers only when all three lists are
 * non-empty. InitializeVertices and InitializeIndices bind those buffers as sources and the
 * caller's buffers as unordered targets, dispatch groups of 64 threads, and clear the compute
 * stage. IsValid, and so every copy, depends on the position buffer alone, which Reset creates
 * last.
 */
using System;
using System.Linq;
using SharpDX.Direct3D11;
using FeralTic.DX11;
using SharpDX;
using FeralTic.DX11.Resources;
using SharpDX.Direct3D;
using SeldaVik.DX11;
using SeldaVik.Patches.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Geometry;

namespace SeldaVik.Core.DX11.Rendering
{
    public class CPUGenerator : IComputeGeometryInitializer
    {
        readonly RenderDevice device;
        EffectInstance copyinitialShader;

        public bool IsValid
        {
            get
            {
                return (this.initialpositionbuffer != null);
            }
        }

        private DX11StructuredBuffer initialpositionbuffer = null;

        public DX11StructuredBuffer InitialPositionBuffer
        {
            get { return initialpositionbuffer; }
        }

        private DX11StructuredBuffer initialnormalsbuffer = null;

        public DX11StructuredBuffer InitialNormalsBuffer
        {
            get { return initialnormalsbuffer; }
        }

        private DX11StructuredBuffer initialindexbuffer = null;

        public DX11StructuredBuffer InitialIndexBuffer
        {
            get { return initialindexbuffer; }
        }


        public CPUGenerator(RenderDevice device)
        {
            this.device = device;
            this.copyinitialShader = new EffectInstance(device, ShaderManager.Instance.GetShader("modifiers.compute.CopyInitialBuffers"));
        }

        /// <summary>
        /// The context is not used here: only the generator's output decides the new buffers, and
        /// calling Reset again replaces them.
        /// </summary>
        public void Reset(RenderContext context, IGeometryGenerator generator)
        {

            // Old buffers are released and nulled first. If the new generation yields nothing, the
            // instance ends up invalid rather than holding the previous mesh.
            if (this.initialpositionbuffer != null)
            {
                this.initialpositionbuffer.Dispose();
                this.initialpositionbuffer = null;
            }

            if (this.initialnormalsbuffer != null)
            {
                this.initialnormalsbuffer.Dispose();
                this.initialnormalsbuffer = null;
            }

            if (this.initialindexbuffer != null)
            {
                this.initialindexbuffer.Dispose();
                this.initialindexbuffer = null;
            }

            MultiListGeometryAppender appender = new MultiListGeometryAppender();
            generator.Generate(appender.AppendVertex, appender.AppendIndex);

            // If any list is empty, no buffer is created and IsValid stays false, so later
            // Initialize calls return at once. A generator that emits vertices but no indices is
            // treated as empty.
            if (appender.Indices.Count == 0 ||
                appender.Positions.Count == 0 ||
                appender.Normals.Count == 0)
                    return;

            this.initialindexbuffer = DX11StructuredBuffer.CreateImmutable(this.device,appender.Indices.ToArray());
            this.initialnormalsbuffer = DX11StructuredBuffer.CreateImmutable(this.device, appender.Normals.ToArray());
            // Created last, so IsValid turns true only after the index and normals buffers already
            // exist.
            this.initialpositionbuffer = DX11StructuredBuffer.CreateImmutable(this.device, appender.Positions.ToArray());
        }

        public void InitializeVertices(RenderContext context, DX11StructuredBuffer positionBuffer, DX11StructuredBuffer normalsBuffer, Func<StructuredGeometry> updateVertexArgAction)
        {

            if (!this.IsValid)
            {
                return;
            }

            this.copyinitialShader.SelectTechnique("CopyVertices");
            // The vertex count comes from the normals buffer, but the dispatch below is sized from
            // the positions, so the two lists are expected to match in length.
            this.copyinitialShader.SetBySemantic("VERTICESCOUNT", this.initialnormalsbuffer.ElementCount);
            this.copyinitialShader.SetBySemantic("INDICESCOUNT", this.initialindexbuffer.ElementCount);
            this.copyinitialShader.SetBySemantic("INITIALPOSITIONBUFFER", this.initialpositionbuffer.ShaderView);
            this.copyinitialShader.SetBySemantic("INITIALNORMALSBUFFER", this.initialnormalsbuffer.ShaderView);
            this.copyinitialShader.SetBySemantic("RWPOSITIONBUFFER", positionBuffer.UnorderedView);
            this.copyinitialShader.SetBySemantic("RWNORMALSBUFFER", normalsBuffer.UnorderedView);
            this.copyinitialShader.ApplyPass(context, 0);

            // Worked example: 24 positions give (24 + 63) / 64 = 1 group, and 130 positions would
            // give 3.
            int group = (this.initialpositionbuffer.ElementCount + 63) / 64;
            context.Context.Dispatch(group, 1, 1);
            context.CleanUpCS();
        }

        public void InitializeIndices(RenderContext context, DX11StructuredBuffer indexBuffer)
        {
            if (!this.IsValid)
            {
                return;
            }
            this.copyinitialShader.SelectTechnique("CopyIndices");
            this.copyinitialShader.SetBySemantic("INITIALINDEXBUFFER", this.initialindexbuffer.ShaderView);
            this.copyinitialShader.SetBySemantic("RWAPENDINDEXBUFFER", indexBuffer.UnorderedView);
            this.copyinitialShader.ApplyPass(context, 0);

            // Uses the same rounding for indices: 36 indices give 1 group, and 200 give (200 + 63)
            // / 64 = 4.
            int group = (this.initialindexbuffer.ElementCount + 63) / 64;
            context.Context.Dispatch(group, 1, 1);
            context.CleanUpCS();
        }

        /// <summary>
        /// Releases whichever mesh buffers the last successful Reset created.
        /// </summary>
        public void Dispose()
        {
            if (this.initialpositionbuffer != null) this.initialpositionbuffer.Dispose();
            if (this.initialnormalsbuffer != null) this.initialnormalsbuffer.Dispose();
            if (this.initialindexbuffer != null) this.initialindexbuffer.Dispose();
        }
    }
}

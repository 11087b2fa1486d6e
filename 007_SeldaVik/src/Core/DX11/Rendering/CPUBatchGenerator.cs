/*
 * Copies a mesh held in three assigned structured buffers (initial positions, normals and indices)
 * into the caller's writable geometry buffers with two compute passes of one shader. The buffers
 * are set from outside through the properties, and this class only disposes them.
 * InitializeVertices selects the CopyVertices technique, binds the source buffers as shader
 * resources and the targets as unordered views, and dispatches one group per 64 positions.
 * InitializeIndices does the same for indices with CopyIndices. Both calls do nothing until a
 * position buffer is set, and each ends by clearing the compute stage so its bindings do not carry
 * into later passes.
 */
using System;
using SharpDX.Direct3D11;
using FeralTic.DX11;
using SharpDX;
using FeralTic.DX11.Resources;
using SharpDX.Direct3D;
using SeldaVik.DX11;
using SeldaVik.Patches.DX11;
using SeldaVik.DX11.SceneGraph;


namespace SeldaVik.Core.DX11.Rendering
{
    public class CPUBatchGenerator : IComputeGeometryInitializer
    {
        readonly RenderDevice device;
        EffectInstance copyinitialShader;

        /// <summary>
        /// Valid as soon as a position buffer is present. The Initialize methods also read the
        /// normals and index buffers without checking them, so those must be assigned too.
        /// </summary>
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
            set { initialpositionbuffer = value; }
        }

        private DX11StructuredBuffer initialnormalsbuffer = null;

        public DX11StructuredBuffer InitialNormalsBuffer
        {
            get { return initialnormalsbuffer; }
            set { initialnormalsbuffer = value; }
        }

        private DX11StructuredBuffer initialindexbuffer = null;

        public DX11StructuredBuffer InitialIndexBuffer
        {
            get { return initialindexbuffer; }
            set { initialindexbuffer = value; }
        }


        public CPUBatchGenerator(RenderDevice device)
        {
            this.device = device;
            this.copyinitialShader = new EffectInstance(device, ShaderManager.Instance.GetShader("modifiers.compute.CopyInitialBuffers"));
        }

        public void InitializeVertices(RenderContext context, DX11StructuredBuffer positionBuffer, DX11StructuredBuffer normalsBuffer, Func<StructuredGeometry> updateVertexArgAction)
        {

            if (!this.IsValid)
            {
                return;
            }

            this.copyinitialShader.SelectTechnique("CopyVertices");
            // The vertex count given to the shader comes from the normals buffer, while the
            // dispatch size comes from the position buffer. The two are therefore expected to hold
            // the same number of elements.
            this.copyinitialShader.SetBySemantic("VERTICESCOUNT", this.initialnormalsbuffer.ElementCount);
            this.copyinitialShader.SetBySemantic("INDICESCOUNT", this.initialindexbuffer.ElementCount);
            this.copyinitialShader.SetBySemantic("INITIALPOSITIONBUFFER", this.initialpositionbuffer.ShaderView);
            this.copyinitialShader.SetBySemantic("INITIALNORMALSBUFFER", this.initialnormalsbuffer.ShaderView);
            this.copyinitialShader.SetBySemantic("RWPOSITIONBUFFER", positionBuffer.UnorderedView);
            this.copyinitialShader.SetBySemantic("RWNORMALSBUFFER", normalsBuffer.UnorderedView);
            this.copyinitialShader.ApplyPass(context, 0);

            // Rounds up to whole groups of 64: 100 positions give (100 + 63) / 64 = 2 groups,
            // which is 128 threads.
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
            
            int group = (this.initialindexbuffer.ElementCount + 63) / 64;
            context.Context.Dispatch(group, 1, 1);
            context.CleanUpCS();
        }

        /// <summary>
        /// Disposes whichever of the three buffers are set, including ones assigned from outside,
        /// so a caller that uses the setters gives up ownership of them.
        /// </summary>
        public void Dispose()
        {
            if (this.initialpositionbuffer != null) this.initialpositionbuffer.Dispose();
            if (this.initialnormalsbuffer != null) this.initialnormalsbuffer.Dispose();
            if (this.initialindexbuffer != null) this.initialindexbuffer.Dispose();
        }
    }
}

/*
 * Copies the current contents of another StructuredGeometry into new buffers entirely on the GPU.
 * SetSource must be called before either Initialize method, because both read the source's buffers
 * directly. No CPU-side count is used. Instead, each pass binds the source's vertex or index
 * counter buffer and launches with DispatchIndirect from the source's dispatcher argument buffer,
 * so the amount copied follows what the source holds on the device. Indices are written through an
 * append view on the target.
 */
using System;
using SharpDX.Direct3D11;
using FeralTic.DX11;
using SharpDX;
using FeralTic.DX11.Resources;
using SharpDX.Direct3D;
using SeldaVik.DX11;
using SeldaVik.Patches.DX11;

namespace SeldaVik.Core.DX11.Rendering
{
    public class CloneGenerator : IComputeGeometryInitializer
    {
        EffectInstance shader;
        RenderDevice device;
        StructuredGeometry source;
        public CloneGenerator(RenderDevice device)
        {
            this.device = device;
            this.shader = ShaderManager.Instance.GetShaderInstance(device, "modifiers.compute.Clone");
        }
        /// <summary>
        /// Only the reference is stored, so the source must stay alive and filled while the copies
        /// run.
        /// </summary>
        public void SetSource(StructuredGeometry source)
        {
            this.source = source;
        }
        public void InitializeVertices(RenderContext context, DX11StructuredBuffer positionBuffer, DX11StructuredBuffer normalsBuffer, Func<StructuredGeometry> updateVertexArgAction)
        {
            this.shader.SelectTechnique("CopyVertices");
            this.shader.SetBySemantic("VERTEXCOUNTERBUFFER", this.source.Vertices.VertexCountBuffer.ShaderView);
            this.shader.SetBySemantic("INITIALPOSITIONBUFFER", this.source.Vertices.PositionBuffer.ShaderView);
            this.shader.SetBySemantic("INITIALNORMALSBUFFER", this.source.Vertices.NormalsBuffer.ShaderView);
            this.shader.SetBySemantic("RWPOSITIONBUFFER", positionBuffer.UnorderedView);
            this.shader.SetBySemantic("RWNORMALSBUFFER", normalsBuffer.UnorderedView);
            this.shader.ApplyPass(context, 0);
            // Group counts are read from the argument buffer at byte offset 0, so the count never
            // has to be read back to the CPU.
            context.Context.DispatchIndirect(this.source.VertexDispatcher.ArgumentBuffer,0);
            context.CleanUpCS();
        }

        public void InitializeIndices(RenderContext context, DX11StructuredBuffer indexBuffer)
        {
            this.shader.SelectTechnique("AppendIndices");
            this.shader.SetBySemantic("INDEXCOUNTERBUFFER", this.source.Indices.IndexCountBuffer.ShaderView);
            this.shader.SetBySemantic("INITIALINDEXBUFFER", this.source.Indices.IndexReadBuffer.ShaderView);
            this.shader.SetBySemantic("RWAPPENDINDEXBUFFER", indexBuffer.UnorderedView);
            this.shader.ApplyPass(context, 0);
            context.Context.DispatchIndirect(this.source.IndexDispatcher.ArgumentBuffer, 0);
            context.CleanUpCS();
        }

        /// <summary>
        /// Releases the shader instance that the constructor obtained from the ShaderManager.
        /// </summary>
        public void Dispose()
        {
            shader.Dispose();
        }
    }
}

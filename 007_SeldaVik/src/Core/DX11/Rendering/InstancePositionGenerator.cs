/*
 * Repeats one generated mesh once per instance position, filling the target geometry with every
 * copy. The mesh comes from an IGeometryGenerator and is built lazily into a CPUGenerator on the
 * first InitializeVertices. That cached copy is discarded whenever the generator requests a
 * rebuild, a different generator is set, or the object is disposed, so the next InitializeVertices
 * builds it again. InitializeIndices reads the same cache and so needs InitializeVertices to have
 * run first. Both passes size their dispatch from per-instance counts multiplied by the instance
 * count given to SetPositionBuffer.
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
    public class InstancePositionGenerator : IComputeGeometryInitializer
    {
        EffectInstance shader;
        RenderDevice device;


        DX11StructuredBuffer instancePositionBuffer;
        int instanceCount;

        IGeometryGenerator generator;
        CPUGenerator cpuGen;

        public InstancePositionGenerator(RenderDevice device)
        {
            this.device = device;
            this.shader = ShaderManager.Instance.GetShaderInstance(device, "generators.InstancePositionBuilder");
            this.Properties = new Prop();
        }

        /// <summary>
        /// The cache is cleared before the new generator is stored, so the next InitializeVertices
        /// rebuilds the mesh from it.
        /// </summary>
        public void SetGenerator(IGeometryGenerator generator)
        {
            if (this.generator != generator)
            {
                this.generator_RebuildRequested(this, EventArgs.Empty);
            }
            this.generator = generator;
            this.generator.RebuildRequested += new EventHandler(generator_RebuildRequested);
        }

        /// <summary>
        /// Only disposes the cached CPU mesh; the rebuild itself waits for the next
        /// InitializeVertices.
        /// </summary>
        void generator_RebuildRequested(object sender, EventArgs e)
        {
            if(this.cpuGen != null)
            {
                this.cpuGen.Dispose();
                this.cpuGen = null;
            }
        }

        /// <summary>
        /// The buffer is bound as shader input, and instanceCount multiplies every total in both
        /// passes. Both stay in effect until the next call.
        /// </summary>
        public void SetPositionBuffer(DX11StructuredBuffer instancePositionBuffer, int instanceCount)
        {
            this.instancePositionBuffer = instancePositionBuffer;
            this.instanceCount = instanceCount;
        }

        public void InitializeVertices(RenderContext context, DX11StructuredBuffer positionBuffer, DX11StructuredBuffer normalsBuffer, Func<StructuredGeometry> updateVertexArg)
        {

            if (this.instancePositionBuffer == null || this.generator == null) return;


            // Built once, then reused until a rebuild request clears it.
            if (this.cpuGen == null)
            {
                this.cpuGen = new CPUGenerator(this.device);
                this.cpuGen.Reset(context, this.generator);
            }


            int vertexpergeometry = this.cpuGen.InitialPositionBuffer.ElementCount;
            // For example, 24 vertices per mesh and 10 instances give 240 vertices, which dispatch
            // (240 + 63) / 64 = 4 groups below.
            int totalvertices = vertexpergeometry * this.instanceCount;

            this.shader.SelectTechnique("GenerateVertices");
            this.shader.SetBySemantic("VERTEXPERINSTANCE", vertexpergeometry);
            this.shader.SetBySemantic("ELEMENTCOUNT", totalvertices);

            this.shader.SetBySemantic("RWPOSITIONBUFFER", positionBuffer.UnorderedView, totalvertices);
            this.shader.SetBySemantic("RWNORMALSBUFFER", normalsBuffer.UnorderedView);
            this.shader.SetBySemantic("INSTANCEPOSITIONBUFFER", this.instancePositionBuffer.ShaderView);
            this.shader.SetBySemantic("POSITIONBUFFER", this.cpuGen.InitialPositionBuffer.ShaderView);
            this.shader.SetBySemantic("NORMALSBUFFER", this.cpuGen.InitialNormalsBuffer.ShaderView);

            this.shader.ApplyPass(context, 0);
            int group = (totalvertices + 63) / 64;
            context.Context.Dispatch(group, 1, 1);
            context.CleanUpCS();
        }

        public void InitializeIndices(RenderContext context, DX11StructuredBuffer indexBuffer)
        {
            if (this.instancePositionBuffer == null || this.generator == null) return;
            // The cache is created only in InitializeVertices, so this pass depends on that method
            // having run. With 36 indices per mesh and 10 instances, 360 indices dispatch (360 +
            // 63) / 64 = 6 groups.
            int indicesPerInstance = this.cpuGen.InitialIndexBuffer.ElementCount;
            int vertexPerInstance = this.cpuGen.InitialPositionBuffer.ElementCount;
            int totalIndices = indicesPerInstance * this.instanceCount;


            this.shader.SelectTechnique("GenerateIndices");
            this.shader.SetBySemantic("VERTEXPERINSTANCE", vertexPerInstance);
            this.shader.SetBySemantic("INDEXPERINSTANCE", indicesPerInstance);
            this.shader.SetBySemantic("ELEMENTCOUNT", totalIndices);
            this.shader.SetBySemantic("RWINDEXBUFFER", indexBuffer.UnorderedView, totalIndices);
            this.shader.SetBySemantic("INDEXBUFFER", this.cpuGen.InitialIndexBuffer.ShaderView);
            this.shader.ApplyPass(context, 0);
            int group = (totalIndices + 63) / 64;

            context.Context.Dispatch(group, 1, 1);
            context.CleanUpCS();
        }

        public void Dispose()
        {
            // Drops the cached mesh through the rebuild handler, then disposes the shader if it
            // implements IDisposable and clears the field.
            this.generator_RebuildRequested(this, EventArgs.Empty);
            IDisposable disposableShader = this.shader as IDisposable;
            if (disposableShader != null)
            {
                disposableShader.Dispose();
                this.shader = null;
            }
        }

        /// <summary>
        /// Has no members; the constructor sets Properties to a new instance of it.
        /// </summary>
        public class Prop
        {
            public Prop() { }
        }

        public Prop Properties { get; set; }
    }
}

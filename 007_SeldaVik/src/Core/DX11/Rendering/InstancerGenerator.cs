/*
 * Builds instanced geometry on the GPU. A list of matrices is uploaded into an immutable
 * structured buffer, and a compute shader copies a base mesh once per matrix into position, normal
 * and index buffers that the caller supplies. The base mesh comes from a geometry generator
 * through a CPUGenerator that is created only when first needed. That CPUGenerator is thrown away
 * whenever the generator is replaced or asks for a rebuild, so the next vertex pass recreates it.
 * InitializeVertices must run before InitializeIndices, because only the vertex pass creates the
 * CPUGenerator that the index pass reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.DX11;

using SharpDX;
using SharpDX.Direct3D11;


namespace SeldaVik.Core.DX11.Rendering
{
    public class InstancerGenerator:IComputeGeometryInitializer
    {
        
        private EffectInstance shader;
        private RenderDevice device;
        private DX11StructuredBuffer matrixBuffer;
        private SeldaVik.DX11.SceneGraph.IGeometryGenerator generator;
        private CPUGenerator cpuGen;

        private Prop jf;
        public Prop Properties
        {
            get { return jf; }
            set { jf = value; }
        }
        
        public InstancerGenerator(FeralTic.DX11.RenderDevice device)
        {
            this.device = device;
            this.shader = ShaderManager.Instance.GetShaderInstance(device, "generators.InstanceBuilder");
            Properties = new Prop();
        }

        /// <summary>
        /// Disposes the cached CPUGenerator so that the next InitializeVertices rebuilds the base
        /// mesh from the new generator.
        /// </summary>
        public void SetGenerator(SeldaVik.DX11.SceneGraph.IGeometryGenerator generator)
        {
            if (cpuGen != null)
            {
                cpuGen.Dispose();
                cpuGen = null;
            }
            this.generator = generator;
            this.generator.RebuildRequested += new EventHandler(generator_RebuildRequested);
        }

        /// <summary>
        /// Only drops the cached base mesh here; the actual rebuild waits until the next
        /// InitializeVertices call.
        /// </summary>
        void generator_RebuildRequested(object sender, EventArgs e)
        {
            if (cpuGen != null)
            {
                cpuGen.Dispose();
                cpuGen = null;
            }
        }

        /// <summary>
        /// Replaces the matrix buffer. An empty list leaves it null, which makes both Initialize
        /// methods return without dispatching anything.
        /// </summary>
        public void SetMatrices(List<SharpDX.Matrix> matrices)
        {
            if (matrixBuffer != null) { matrixBuffer.Dispose(); matrixBuffer = null; }
            if (matrices.Count > 0)
            {
                matrixBuffer = DX11StructuredBuffer.CreateImmutable<SharpDX.Matrix>(device, matrices.ToArray());
            }
        }

        public void InitializeVertices(FeralTic.DX11.RenderContext context, FeralTic.DX11.Resources.DX11StructuredBuffer positionBuffer, FeralTic.DX11.Resources.DX11StructuredBuffer normalsBuffer, Func<StructuredGeometry> updateVertexArg)
        {
            
            if (matrixBuffer == null || generator == null)
                return;

            

            // The base mesh is built once and reused on later calls until SetGenerator or a
            // rebuild request clears it.
            if (cpuGen == null)
            {
                cpuGen = new CPUGenerator(device);
                cpuGen.Reset(context, generator);
            }

            var matrices = matrixBuffer.ElementCount;
            var vertices = cpuGen.InitialPositionBuffer.ElementCount;
            // Each instance gets a full copy of the base vertices. For example, 3 matrices times
            // 24 vertices gives 72 output vertices.
            var totVertex = vertices*matrices;
            
            shader.SelectTechnique("GenerateVertices");
            shader.SetBySemantic("VERTEXPERINSTANCE", vertices);
            shader.SetBySemantic("ELEMENTCOUNT", totVertex);
            
            shader.SetBySemantic("RWPOSITIONBUFFER", positionBuffer.UnorderedView, totVertex);
            shader.SetBySemantic("RWNORMALSBUFFER", normalsBuffer.UnorderedView);
            
            shader.SetBySemantic("TRANSFORMBUFFER", matrixBuffer.ShaderView);
            shader.SetBySemantic("POSITIONBUFFER", cpuGen.InitialPositionBuffer.ShaderView);
            shader.SetBySemantic("NORMALSBUFFER", cpuGen.InitialNormalsBuffer.ShaderView);

            shader.ApplyPass(context, 0);

            const uint groupSize = 64;
            // Rounds up so that a final partial group covers the remainder. For 72 vertices, (72 +
            // 63) / 64 = 2 groups, and 64 vertices gives exactly 1.
            int groupCount = ((int)(totVertex) + (int)groupSize - 1) / (int)groupSize;

            context.Context.Dispatch(groupCount, 1, 1);
            context.CleanUpCS();
        }

        public void InitializeIndices(FeralTic.DX11.RenderContext context, FeralTic.DX11.Resources.DX11StructuredBuffer indexBuffer)
        {
            if (matrixBuffer == null || generator == null)
                return;

            var matrices = matrixBuffer.ElementCount;
            var inddices = cpuGen.InitialIndexBuffer.ElementCount;
            var vertices = cpuGen.InitialPositionBuffer.ElementCount;

            // Despite its name, totVertex counts output indices here: the base index count times
            // the matrix count, e.g. 36 × 3 = 108.
            var totVertex = inddices * matrices;

            shader.SelectTechnique("GenerateIndices");            
            shader.SetBySemantic("VERTEXPERINSTANCE", vertices); 
            shader.SetBySemantic("INDEXPERINSTANCE", inddices);
            shader.SetBySemantic("ELEMENTCOUNT", totVertex);

            shader.SetBySemantic("RWINDEXBUFFER", indexBuffer.UnorderedView, totVertex);
            shader.SetBySemantic("INDEXBUFFER", cpuGen.InitialIndexBuffer.ShaderView);
            shader.ApplyPass(context, 0);

            const uint groupSize = 64;
            int groupCount = ((int)(totVertex) + (int)groupSize - 1) / (int)groupSize;

            context.Context.Dispatch(groupCount, 1, 1);
            context.CleanUpCS();
        }

        /// <summary>
        /// Releases the matrix buffer and the cached base mesh; the shader instance is not disposed
        /// here.
        /// </summary>
        public void Dispose()
        {
            if (matrixBuffer != null) { matrixBuffer.Dispose(); matrixBuffer = null; }
            if (cpuGen != null) { cpuGen.Dispose(); cpuGen = null; }
        }

        public class Prop
        {

        }

        
    }
}

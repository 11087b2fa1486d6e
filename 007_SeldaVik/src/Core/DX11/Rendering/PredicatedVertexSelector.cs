/*
 * Selects vertices of a structured geometry on the GPU into a pooled append buffer exposed as
 * FilteredBuffer, with an optional triangle predicate applied. The compute effect is rebuilt from
 * the SelectVertices host source at construction and whenever the handler raises
 * InvalidateRequest. A rebuild splices in the predicate's include code and call, and defines
 * PREDICATED, only while a predicate interface is present. Apply runs three passes that share a
 * pooled per-vertex count buffer: Clear, ComputeEdgeCount over the indices, and SelectVertices
 * appending vertex ids. The filtered buffer stays locked after Apply until UnlockFilter or Dispose
 * returns it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

using FeralTic.DX11.Resources;
using FeralTic.DX11;
using FeralTic.DX11.Geometry;

using SeldaVik.DX11;


namespace SeldaVik.Core.DX11.Rendering
{
    /// <summary>
    /// Runs Predicates on the vertex to determine which vertices to keep for the lookup buffer and sorting process.
    /// </summary>
    public class PredicatedVertexSelector : SeldaVik.DX11.Interfaces.ILookupTableBuilder 
    {
        private readonly RenderDevice device;

        /// <summary>
        /// Supplies the current predicate; its Interface may be null, which builds the unpredicated
        /// variant.
        /// </summary>
        private readonly GenericHandler<TrianglePredicateBuilder> predicateHandler;

        EffectInstance shader;

        public PredicatedVertexSelector(RenderDevice device, GenericHandler<TrianglePredicateBuilder> handler)
        {
            if (device == null)throw new ArgumentNullException ("device");
            if (handler == null)throw new ArgumentNullException ("handler");

            this.device = device;

            this.predicateHandler = handler;

            // Recompiles whenever the predicate changes, so the next Apply uses the new predicate
            // code.
            this.predicateHandler.InvalidateRequest += (s, e) =>
            {
                this.CompileShader();
            };

            this.CompileShader();
        }

        void CompileShader()
        {
            string shaderbase = "modifiers.compute.SelectVertices";

            List<ShaderMacro> macros = new List<ShaderMacro>();

            string mainCode = ShaderManager.Instance.GetShaderHostCode(shaderbase);

            // Stays empty with no predicate, so the include marker is simply removed from the host
            // code.
            string includeCode = "";
            if (this.predicateHandler.Interface != null)
            {
                includeCode += this.predicateHandler.Interface.IncludeCode;
                includeCode += this.predicateHandler.Interface.HiddenCbufferCode;
            }

            mainCode = mainCode.Replace("#include <subshaders.fxh>", includeCode);

            if (this.predicateHandler.Interface != null)
            {
                macros.Add(new ShaderMacro("PREDICATED", "1"));
                // Turns the marker into an assignment of the predicate's call on the variable tri.
                mainCode = mainCode.Replace("#include <predicate_apply.fxh>", "predicate=" + this.predicateHandler.Interface.FunctionCall("tri"));
            }            

            // Guid.Empty is the key for this host shader, shared by every selector built from this
            // source.
            var effect = ShaderManager.Instance.GetHostShader(Guid.Empty, shaderbase, mainCode, macros.ToArray());

            // When compilation fails the previous instance is kept, so shader is null while no
            // compile has yet succeeded.
            if (effect.IsCompiled)
            {
                shader = new EffectInstance(device, effect);
            }
        }

        //** Filter vertex Buffer on predicate
        ResourcePoolEntry<DX11StructuredBuffer> filteredvertexidbuffer;

        /// <summary>
        /// Valid after Apply; holds the vertex ids appended by the SelectVertices pass.
        /// </summary>
        public DX11StructuredBuffer FilteredBuffer { get { return filteredvertexidbuffer; } }

        /// <summary>
        /// Method iterates over the vertex and indices buffers to select the vertices kept by the predicate.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="geometry"></param>
        public void Apply(RenderContext context, StructuredGeometry geometry)
        {
            // Capacity, not live count: both locked buffers are sized to every slot of the
            // position buffer, since the actual vertex count is only known on the GPU.
            int maxsize = geometry.Vertices.PositionBuffer.ElementCount;

            // Temporary per-vertex counts shared by all three passes and returned to the pool at
            // the end of Apply.
            var edgecountbuffer = device.ResourcePool.LockStructuredBuffer<uint>(maxsize);

            //** Count instances of appearance of vertices across edges;

            filteredvertexidbuffer = device.ResourcePool.LockStructuredBuffer<uint>(maxsize, eDxBufferMode.Append);

            // The first pass runs over the live vertex count through the vertex dispatcher and
            // writes the count buffer before any counting happens.
            shader.SelectTechnique("Clear");

            shader.SetBySemantic("VERTEXCOUNTERBUFFER", geometry.Vertices.VertexCountBuffer.ShaderView);
            shader.SetBySemantic("RWEDGECOUNTBUFFER", edgecountbuffer.Element.UnorderedView);
            shader.ApplyPass(context, 0);


            context.Context.DispatchIndirect(geometry.VertexDispatcher.ArgumentBuffer, 0);
            context.CleanUpCS();

            // Runs once per index thread through the index dispatcher, reading positions, normals
            // and indices to accumulate per-vertex counts.
            shader.SelectTechnique("ComputeEdgeCount");

            shader.SetBySemantic("POSITIONBUFFER", geometry.Vertices.PositionBuffer.ShaderView);
            shader.SetBySemantic("NORMALSBUFFER", geometry.Vertices.NormalsBuffer.ShaderView);
            shader.SetBySemantic("INDEXCOUNTERBUFFER", geometry.Indices.IndexCountBuffer.ShaderView);
            shader.SetBySemantic("INDEXBUFFER", geometry.Indices.IndexReadBuffer.ShaderView);
            shader.SetBySemantic("RWEDGECOUNTBUFFER", edgecountbuffer.Element.UnorderedView);

            // Must come before ApplyPass so the predicate's values are in place when the pass is
            // applied.
            if(this.predicateHandler.Interface != null)
            this.predicateHandler.Interface.Apply(shader); //** Add Predicate Properties.

            shader.ApplyPass(context, 0);
            context.Context.DispatchIndirect(geometry.IndexDispatcher.ArgumentBuffer, 0);
            context.CleanUpCS();


            // The last pass reads the finished counts and appends the ids of the chosen vertices.
            shader.SelectTechnique("SelectVertices");

            shader.SetBySemantic("VERTEXCOUNTERBUFFER", geometry.Vertices.VertexCountBuffer.ShaderView);
            shader.SetBySemantic("EDGECOUNTBUFFER", edgecountbuffer.Element.ShaderView);
            shader.SetBySemantic("APPENDVERTEXIDBUFFER", filteredvertexidbuffer.Element.UnorderedView,0);
            shader.ApplyPass(context,0);

            context.Context.DispatchIndirect(geometry.VertexDispatcher.ArgumentBuffer, 0);
            context.CleanUpCS();

            // Unlocked only after all three dispatches have been issued on the context.
            edgecountbuffer.UnLock();
            
        }

        //** Unlocking
        public void UnlockFilter()
        {
            // Returns the filtered id buffer to the pool; FilteredBuffer must not be used after
            // this.
            if (filteredvertexidbuffer != null) filteredvertexidbuffer.UnLock();
        }

        public void Dispose()
        {
            if (filteredvertexidbuffer != null) filteredvertexidbuffer.UnLock();
        }
    }
}

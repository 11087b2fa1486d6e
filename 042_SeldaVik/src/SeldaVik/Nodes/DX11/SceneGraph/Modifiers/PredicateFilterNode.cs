/*
 * Selects vertices of an upstream compute geometry with a predicate and exposes their ids,
 * together with the upstream position and normal buffers, through IFilteredPositionBuffer.
 * PredicateHandler turns the SelectVertices host code into shader source, and the shader is
 * rebuilt whenever the handler requests it. Each Update first updates the upstream geometry. It
 * then runs three indirect compute passes that share edgeCountBuffer: clear it per vertex, fill it
 * per index using the predicate, then append the ids of selected vertices to idBuffer. The
 * compiled bytecode can be persisted and reloaded.
 */
using System.Linq;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using FeralTic.DX11;
using SharpDX.Direct3D;
using FeralTic.DX11.Geometry;
using SharpDX.Direct3D11;
using SharpDX;
using FeralTic.DX11.Resources;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11;
using SeldaVik.Runtime;
using SeldaVik.DX11.Interfaces;

namespace SeldaVik.Nodes.DX11.SceneGraph.Modifiers
{
    [SceneGraphNode(Name = "VertexFilter", Category = "Geometry", SubCategory = "", SystemName = "flt.dx11.sg.csg.vertexfilter")]
    public class PredicateFilterNode : ISceneGraphNodeInstance, IFilteredPositionBuffer, IBinaryPersistableNodeInstance
    {
        private ISceneGraphNodeContainer container;
        private GenericHandler<IComputeGeometryObject> computeGeometry;
        private PredicateHandler predicateHandler;

        /// <summary>
        /// Holds one uint per vertex (MaxVertexCount elements). The Clear and ComputeEdgeCount
        /// passes write it as a UAV, and SelectVertices reads it as a shader view.
        /// </summary>
        private DX11StructuredBuffer edgeCountBuffer; 
        /// <summary>
        /// Append buffer of selected vertex ids, sized like edgeCountBuffer. It stays null until
        /// the first Update that has an upstream geometry.
        /// </summary>
        private DX11StructuredBuffer idBuffer;

        private DX11Effect effect;
        private EffectInstance shader;

        private EffectInstance dispatchShader;

        /// <summary>
        /// Registers this node as the IFilteredPositionBuffer provider and compiles the shader
        /// once. Later recompiles happen only when the predicate handler raises RebuildRequested.
        /// </summary>
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IFilteredPositionBuffer>(this);
            this.computeGeometry = new GenericHandler<IComputeGeometryObject>(this.container);
            this.dispatchShader = new EffectInstance(this.container.RenderDevice, ShaderManager.Instance.GetShader("modifiers.compute.GenerateIndirectBuffers"));
            this.predicateHandler = new PredicateHandler(container);
            this.predicateHandler.RebuildRequested += (sender,args) => { this.CompileShader(); };
            this.CompileShader();
        }

        public void Dispose()
        {
            // Both buffers are always created and released together in Update, so a non-null
            // idBuffer means edgeCountBuffer is set as well.
            if (this.idBuffer != null)
            {
                this.idBuffer.Dispose();
                this.edgeCountBuffer.Dispose();
            }
        }

        private void CompileShader()
        {

            // In embedded mode no compile happens. The shader then comes only from LoadObject.
            if (this.container.Context.AppMode == AppMode.Embedded) return;

            var shaderCode=ShaderManager.Instance.GetShaderHostCode("modifiers.compute.SelectVertices");
            // ProcessCode returns a pair: the processed code and a list that is passed as an array
            // to GetHostShader, which is keyed by this node's id.
            var result=this.predicateHandler.ProcessCode(shaderCode);
            this.effect=ShaderManager.Instance.GetHostShader(this.container.NodeId,"modifiers.compute.SelectVertices",result.Item1,result.Item2.ToArray());
            // If compilation fails, shader keeps its previous instance, which is null on first
            // compile.
            if (this.effect.IsCompiled)
            {
                this.shader = new EffectInstance(this.container.RenderDevice, this.effect);
            }
        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            if (this.computeGeometry.HasInterface)
            {
                this.computeGeometry.Interface.Update(parent, settings);

                var geo = this.computeGeometry.Interface;
                var context = this.container.RenderContext;

                if(this.idBuffer!=null)
                {
                    // The buffers must match the upstream capacity. For example, if MaxVertexCount
                    // grows from 1000 to 2000, both buffers are released here and recreated at
                    // 2000 elements below.
                    if(this.idBuffer.ElementCount!=computeGeometry.Interface.Geometry.Vertices.MaxVertexCount)
                    {
                        this.idBuffer.Dispose();
                        this.idBuffer=null;
                        this.edgeCountBuffer.Dispose();
                        this.edgeCountBuffer=null;
                    }
                }

                if(this.idBuffer==null)
                {
                    this.edgeCountBuffer=DX11StructuredBuffer.CreateWriteable<uint>(this.container.RenderDevice,computeGeometry.Interface.Geometry.Vertices.MaxVertexCount,eDxBufferMode.Default);
                    this.idBuffer=DX11StructuredBuffer.CreateAppend<uint>(this.container.RenderDevice,computeGeometry.Interface.Geometry.Vertices.MaxVertexCount);
                }

                // Pass 1 is dispatched per vertex through the vertex dispatcher's argument buffer
                // and resets the per-vertex counts.
                this.shader.SelectTechnique("Clear");
                this.shader.SetBySemantic("RWEDGECOUNTBUFFER",this.edgeCountBuffer.UnorderedView);
                this.shader.SetBySemantic("VERTEXCOUNTERBUFFER", geo.Geometry.Vertices.VertexCountBuffer.ShaderView);
                this.shader.ApplyPass(context, 0);
                context.Context.DispatchIndirect(geo.Geometry.VertexDispatcher.ArgumentBuffer,0);
                // CleanUpCS runs between passes. edgeCountBuffer is bound as a UAV here and read
                // as a shader view in pass 3, and Direct3D 11 does not allow both bindings at
                // once.
                context.CleanUpCS();

                // Pass 2 is dispatched per index. It reads positions and normals, so the predicate
                // parameters applied next can test them.
                this.shader.SelectTechnique("ComputeEdgeCount");
                this.shader.SetBySemantic("RWEDGECOUNTBUFFER",this.edgeCountBuffer.UnorderedView);
                this.shader.SetBySemantic("INDEXCOUNTERBUFFER", geo.Geometry.Indices.IndexCountBuffer.ShaderView);
                this.shader.SetBySemantic("INDEXBUFFER", geo.Geometry.Indices.IndexReadBuffer.ShaderView);
                this.shader.SetBySemantic("POSITIONBUFFER", geo.Geometry.Vertices.PositionBuffer.ShaderView);
                this.shader.SetBySemantic("NORMALSBUFFER", geo.Geometry.Vertices.NormalsBuffer.ShaderView);
                this.predicateHandler.Apply(this.shader);

                this.shader.ApplyPass(context, 0);
                context.Context.DispatchIndirect(geo.Geometry.IndexDispatcher.ArgumentBuffer,0);
                context.CleanUpCS();

                this.shader.SelectTechnique("SelectVertices");
                this.shader.SetBySemantic("EDGECOUNTBUFFER",this.edgeCountBuffer.ShaderView);
                this.shader.SetBySemantic("VERTEXCOUNTERBUFFER", geo.Geometry.Vertices.VertexCountBuffer.ShaderView);
                // The initial count of 0 resets the append counter, so each Update rebuilds the id
                // list instead of adding to the previous one.
                this.shader.SetBySemantic("APPENDVERTEXIDBUFFER",this.idBuffer.UnorderedView,0);
                this.shader.ApplyPass(context, 0);
                context.Context.DispatchIndirect(geo.Geometry.VertexDispatcher.ArgumentBuffer,0);
                context.CleanUpCS();

            }

        }



        public DX11StructuredBuffer PositionBuffer
        {
            // Returns null when no upstream compute geometry is connected.
            get
            {
                if (this.computeGeometry.HasInterface)
                {
                    return this.computeGeometry.Interface.Geometry.Vertices.PositionBuffer;
                }
                else return null;
            }
        }

        public DX11StructuredBuffer NormalsBuffer
        {
            get
            {
                if (this.computeGeometry.HasInterface)
                {
                    return this.computeGeometry.Interface.Geometry.Vertices.NormalsBuffer;
                }
                else return null;
            }
        }

        /// <summary>
        /// Null until the first Update with a connected upstream geometry. Its contents are
        /// replaced on each Update.
        /// </summary>
        public DX11StructuredBuffer IDLookupBuffer
        {
            get { return this.idBuffer; }
        }

        /// <summary>
        /// Reports only whether an upstream geometry is connected. It does not reflect whether the
        /// shader compiled.
        /// </summary>
        public bool IsValid
        {
            get { return this.computeGeometry.HasInterface; }
        }



        #region IBinaryPersistableNodeInstance Members

        public byte[] PersistObject
        {
            // Bytecode of the most recently created effect, from CompileShader or LoadObject.
            get { return this.effect.ByteCode; }
        }

        /// <summary>
        /// Builds the effect from stored bytecode without compiling. This gives the node a shader
        /// even in embedded mode, where CompileShader returns early.
        /// </summary>
        public void LoadObject(byte[] data)
        {
            this.effect = DX11Effect.LoadFromByteCode(data);
            this.shader = new EffectInstance(this.container.RenderDevice, this.effect);
        }

        #endregion
    }
}

/*
 * Owns the GPU resources of a geometry built and changed by compute shaders: a vertex store, a
 * double-buffered append index store, a raw buffer that also serves as the index buffer, and
 * indirect argument buffers for dispatches and draws. The constructor loads the two compute
 * effects, the null geometry and the pass counter. Initialize must run before any other call and
 * can be repeated to rebuild the buffers. Vertices and indices are seeded by CopyInitial or
 * CopyHybrid. Drawing needs CopyIndices to fill the raw buffer and GenerateDrawCall to fill the
 * draw arguments, then Bind and Draw.
 */
namespace SeldaVik.Core.DX11.Rendering
{
	using FeralTic.DX11;
	using FeralTic.DX11.Resources;
	using SeldaVik.DX11.SceneGraph;
	using SharpDX;
	using SharpDX.Direct3D;
	using SharpDX.Direct3D11;
	using System;
	
	public class StructuredGeometry
	{
		private RenderDevice device;
		private DX11NullGeometry nullgeom;
		private ComputeVertexGeometry vertices;
		private AppendIndexBuffer indices;
		private IndexedIndirectBuffer drawIndirectBuffer;
		private DispatchIndirectBuffer vertexIndirectDispatch;
		private DispatchIndirectBuffer indexIndirectDispacth;
		private DX11RawBuffer rawindexbuffer;
		private DX11IndexBuffer indexbuffer;
		private EffectInstance buildIndeShader;
		private EffectInstance generateIndirectShader;
		private VertexPassCounter vertexpasscounter;
		public DX11RawBuffer RawIndexBuffer
		{
			get { return this.rawindexbuffer; }
		}
		public DX11IndexBuffer IndexBuffer
		{
			get { return this.indexbuffer; }
		}
		public ComputeVertexGeometry Vertices
		{
			get { return this.vertices; }
		}
		public AppendIndexBuffer Indices
		{
			get { return this.indices; }
		}
		public IndexedIndirectBuffer IndexDrawer
		{
			get { return this.drawIndirectBuffer; }
		}
		public DispatchIndirectBuffer VertexDispatcher
		{
			get { return this.vertexIndirectDispatch; }
		}
		public DispatchIndirectBuffer IndexDispatcher
		{
			get { return this.indexIndirectDispacth; }
		}
		public VertexPassCounter PassCounter
		{
			get { return this.vertexpasscounter; }
		}
		private int index;
		public int Index
		{
			get { return this.index; }
			set { this.index = value; }
		}
		/// <summary>
		/// Binds the null geometry, the chosen topology (triangles by default) and the index buffer
		/// that shares memory with rawindexbuffer.
		/// </summary>
		public void Bind(RenderContext context,SharpDX.Direct3D.PrimitiveTopology topology = SharpDX.Direct3D.PrimitiveTopology.TriangleList)
		{
			nullgeom.Bind(context);
			context.Context.InputAssembler.PrimitiveTopology = topology;
			indexbuffer.Bind(context);
		}
		/// <summary>
		/// Like Bind but with no index buffer and points by default, so each vertex can be drawn on
		/// its own.
		/// </summary>
		public void BindVertex(RenderContext context,SharpDX.Direct3D.PrimitiveTopology topology = SharpDX.Direct3D.PrimitiveTopology.PointList)
		{
			nullgeom.Bind(context);
			context.Context.InputAssembler.PrimitiveTopology = topology;
		}
		public void Draw(RenderContext context)
		{
			// The index count, instance count and offsets are read on the GPU, so GenerateDrawCall
			// must have run since the index set last changed.
			context.Context.DrawIndexedInstancedIndirect(this.drawIndirectBuffer.ArgumentBuffer, 0);
		}
		
		public StructuredGeometry(FeralTic.DX11.RenderDevice device)
		{
			this.device = device;
			
			// The effects, the null geometry and the pass counter are made once per instance;
			// ReleaseResources does not touch them, so they outlive Initialize and Dispose.
			this.buildIndeShader = new FeralTic.DX11.EffectInstance(device,SeldaVik.DX11.ShaderManager.Instance.GetShader("modifiers.compute.BuildIndexBuffer"));
			this.generateIndirectShader = new FeralTic.DX11.EffectInstance(device,SeldaVik.DX11.ShaderManager.Instance.GetShader("modifiers.compute.GenerateIndirectBuffers"));
			
			this.nullgeom = new FeralTic.DX11.Resources.DX11NullGeometry(device,1);
			this.vertexpasscounter = new VertexPassCounter(this.device);
		}
		/// <summary>
		/// Can be called again when properties change. Old vertex, index, raw and indirect buffers
		/// and the indexbuffer are released first.
		/// </summary>
		public void Initialize(ComputeGeometryProperties properties)
		{
			// Every field is null-checked there, so on the first call, with nothing yet created,
			// nothing is released.
			this.ReleaseResources();
			
			this.drawIndirectBuffer = new IndexedIndirectBuffer(device);
			this.indexIndirectDispacth = new DispatchIndirectBuffer(device);
			this.vertexIndirectDispatch = new DispatchIndirectBuffer(device);
			
			this.vertices = new ComputeVertexGeometry(device,properties);
			this.indices = new AppendIndexBuffer(device,properties.MaxIndexCount);
			
			// One uint per index: with the default MaxIndexCount of 65536 this is 65536 * 4 =
			// 262144 bytes, and AllowIndexBuffer lets indexbuffer below use the same memory.
			this.rawindexbuffer = DX11RawBuffer.CreateWriteable(device,properties.MaxIndexCount*sizeof(uint),new RawBufferBindings() { AllowIndexBuffer = true,WriteMode = eRawBufferWriteMode.Default });
			this.indexbuffer = DX11IndexBuffer.CreateFromRawBuffer(device,this.rawindexbuffer);
			this.Index = properties.Index;
		}
		public void Dispose()
		{
			this.ReleaseResources();
		}
		private void ReleaseResources()
		{
			if (this.vertices != null)
			{
				vertices.Dispose();
				vertices = null;
			}
			if (!(this.indices == null))
			{
				indices.Dispose();
				indices = null;
			}
			if (this.drawIndirectBuffer != null) { this.drawIndirectBuffer.Dispose(); this.drawIndirectBuffer = null; }
			if (this.indexIndirectDispacth != null) { this.indexIndirectDispacth.Dispose(); this.indexIndirectDispacth = null; }
			if (this.vertexIndirectDispatch != null) { this.vertexIndirectDispatch.Dispose(); this.vertexIndirectDispatch = null; }
			if (this.indexbuffer != null) { this.indexbuffer.Dispose(); this.indexbuffer = null; }
			if(this.rawindexbuffer!=null)
			{
				this.rawindexbuffer.Dispose();
				this.rawindexbuffer = null;
			}
		}
		public void CopyInitial(RenderContext context,IComputeGeometryInitializer initializer)
		{
			this.vertexpasscounter.ResetCounter();
			// The callback lets the initializer recompute the dispatch arguments partway through,
			// and hands back this geometry.
			initializer.InitializeVertices(context,vertices.PositionBuffer,vertices.NormalsBuffer,() => {
			                               	this.UpdateDispatchers(context); return this;
			                               });
			initializer.InitializeIndices(context,indices.IndexWriteBuffer);
			// Counters are copied before the swap so the stored index count belongs to the buffer
			// just filled, which the swap then makes IndexReadBuffer.
			UpdateDispatchers(context);
			SwapIndexBuffers();
		}
		public void CopyHybrid(RenderContext context,IHybridInitializer initializer)
		{
			this.vertexpasscounter.ResetCounter();
			initializer.Initialize(context, this.vertices.PositionBuffer, this.vertices.NormalsBuffer, 
			                       this.indices.IndexWriteBuffer);
			UpdateDispatchers(context);
			SwapIndexBuffers();
		}
		/// <summary>
		/// Copies both append counters into their count buffers, runs one thread group that turns
		/// the counts into dispatch arguments in the write buffers, then moves those into the
		/// argument buffers used by DispatchIndirect.
		/// </summary>
		public void UpdateDispatchers(RenderContext context)
		{
			//Copy index buffer counter
			this.indices.CopyCounter(context);
			//Copy vertex buffer counter
			this.vertices.UpdateCounter(context);
			
			this.generateIndirectShader.SelectTechnique("GenerateDispatchBuffers");
			this.generateIndirectShader.SetBySemantic("VERTEXCOUNTERBUFFER", this.vertices.VertexCountBuffer.ShaderView);
			this.generateIndirectShader.SetBySemantic("INDEXCOUNTERBUFFER", this.indices.IndexCountBuffer.ShaderView);
			this.generateIndirectShader.SetBySemantic("RWVERTEXDISPATCHBUFFER", this.vertexIndirectDispatch.WriteBuffer.UnorderedView);
			this.generateIndirectShader.SetBySemantic("RWINDEXDISPATCHBUFFER", this.indexIndirectDispacth.WriteBuffer.UnorderedView);
			this.generateIndirectShader.ApplyPass(context, 0);
			context.Context.Dispatch(1, 1, 1);
			context.CleanUpCS();
			
			//Update vertex buffer dispatch call
			this.indexIndirectDispacth.UpdateArgumentBuffer(context);
			this.vertexIndirectDispatch.UpdateArgumentBuffer(context);
			// Records this pass's vertex count; CopyInitial and CopyHybrid reset the counter
			// first.
			this.vertexpasscounter.AppendPass(context, this.vertices.VertexCountBuffer);
		}
		/// <summary>
		/// Runs the same argument generation for a caller's vertex counter and dispatcher and
		/// leaves this geometry's own buffers untouched.
		/// </summary>
		public void UpdateVertexDispatcher(RenderContext context,DX11RawBuffer vertexCounter,DispatchIndirectBuffer indirectBuffer)
		{
			this.generateIndirectShader.SelectTechnique("GenerateVertexDispatchCall");
			this.generateIndirectShader.SetBySemantic("VERTEXCOUNTERBUFFER",vertexCounter.ShaderView);
			this.generateIndirectShader.SetBySemantic("RWVERTEXDISPATCHBUFFER", indirectBuffer.WriteBuffer.UnorderedView);
			this.generateIndirectShader.ApplyPass(context, 0);
			context.Context.Dispatch(1, 1, 1);
			context.CleanUpCS();
			//Update vertex buffer dispatch call
			indirectBuffer.UpdateArgumentBuffer(context);
		}
		public void GenerateDrawCall(RenderContext context,int instancecount=1)
		{
			// Unlike UpdateDispatchers, this counts the read buffer, so after a swap it sees the
			// index set that was last completed.
			context.Context.CopyStructureCount(this.indices.IndexCountBuffer.Buffer, 0, this.indices.IndexReadBuffer.UnorderedView);
			this.generateIndirectShader.SelectTechnique("GenerateDrawCall");
			// instancecount goes straight into the draw arguments, so Draw renders that many
			// instances.
			this.generateIndirectShader.SetBySemantic("INSTANCECOUNT",instancecount);
			this.generateIndirectShader.SetBySemantic("INDEXCOUNTERBUFFER",this.indices.IndexCountBuffer.ShaderView);
			this.generateIndirectShader.SetBySemantic("RWINDEXDRAWBUFFER",this.drawIndirectBuffer.WriteBuffer.UnorderedView);
			this.generateIndirectShader.ApplyPass(context,0);
			context.Context.Dispatch(1,1,1);
			context.CleanUpCS();
			this.drawIndirectBuffer.UpdateArgumentBuffer(context);
		}
		public void GenerateDrawCallFromUAV(RenderContext context,UnorderedAccessView uav)
		{
			// Takes the count from any append view the caller passes, always with one instance.
			context.Context.CopyStructureCount(this.indices.IndexCountBuffer.Buffer, 0, uav);
			this.generateIndirectShader.SelectTechnique("GenerateDrawCall");
			this.generateIndirectShader.SetBySemantic("INSTANCECOUNT",1);
			this.generateIndirectShader.SetBySemantic("INDEXCOUNTERBUFFER",this.indices.IndexCountBuffer.ShaderView);
			this.generateIndirectShader.SetBySemantic("RWINDEXDRAWBUFFER",this.drawIndirectBuffer.WriteBuffer.UnorderedView);
			this.generateIndirectShader.ApplyPass(context,0);
			context.Context.Dispatch(1,1,1);
			context.CleanUpCS();
			this.drawIndirectBuffer.UpdateArgumentBuffer(context);
		}
		public void SwapIndexBuffers()
		{
			this.indices.Swap();
		}
		/// <summary>
		/// Fills rawindexbuffer from the read buffer and its stored count through the index
		/// dispatcher, so that dispatcher must come from an UpdateDispatchers run for the same
		/// index set.
		/// </summary>
		public void CopyIndices(RenderContext context)
		{
			this.buildIndeShader.SetBySemantic("INDEXBUFFER",this.indices.IndexReadBuffer.ShaderView);
			this.buildIndeShader.SetBySemantic("INDEXCOUNTBUFFER",this.indices.IndexCountBuffer.ShaderView);
			this.buildIndeShader.SetBySemantic("RWINDEXBUFFER",this.rawindexbuffer.UnorderedView);		
			this.buildIndeShader.ApplyPass(context,0);
			context.Context.DispatchIndirect(this.indexIndirectDispacth.ArgumentBuffer,0);
			context.CleanUpCS();
		}
	}
}

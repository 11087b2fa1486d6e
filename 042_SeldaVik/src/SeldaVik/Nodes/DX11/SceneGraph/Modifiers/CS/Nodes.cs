/*
 * Two compute nodes blend weight channels with the BlendWeightBuffer effect: BlendFaceWeight works
 * on the weight buffers of the geometry's index data, and BlendVertexWeight works on those of its
 * vertex data. Each reads Channel 1 and Channel 2 and writes Channel Out. With Use Map on, each
 * also reads Channel Map and switches from the Blend3WayStatic technique to Blend3WayBuffer.
 * Initialized creates the parameters and resolves every effect variable and pass into a
 * VariableCache, so PrepareShader only sets values, applies the chosen pass and dispatches. The
 * face node dispatches indirectly with the index dispatcher's arguments, while the vertex node
 * binds its vertex fetcher and lets it dispatch.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using FeralTic.DX11.Resources;
using SeldaVik.Patches.DX11;
using FeralTic.DX11;
using SharpDX.Direct3D11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.Runtime;
using SharpDX.Mathematics.Interop;
using SharpDX.DXGI;


using SharpDX;
using SeldaVik.Core.DX11;


namespace SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS
{
	[SceneGraphNode(Name = "BlendFaceWeight", Category = "Modifiers", SubCategory = "Compute", SystemName = "flt.dx11.sg.csmod.blendfaceweight")]
	public class BlendFaceWeight : AbstractComputeSimpleNode
	{
		INodeParameter<float> amount;
		INodeParameter<int> channel1;
		INodeParameter<int> channel2;
		INodeParameter<int> channelOut;


		INodeParameter<bool> useMap;
		INodeParameter<int> channelMap;

		/// <summary>
		/// Built once from ShaderInstance; currentPass holds the pass chosen on the latest
		/// PrepareShader call.
		/// </summary>
		VariableCache variableCache;
		EffectPass currentPass;
		protected override void Initialized()
		{
			amount = Container.CreateParameter<float>("Amount", 0f);
			// The default channels read 0 and 1 and write 2, so a fresh node needs at least three
			// face weight buffers or PrepareShader does nothing.
			channel1 = Container.CreateParameter<int>("Channel 1", 0);
			channel2 = Container.CreateParameter<int>("Channel 2", 1);
			channelOut = Container.CreateParameter<int>("Channel Out", 2);


			useMap = Container.CreateParameter<bool>("Use Map", false);
			channelMap = Container.CreateParameter<int>("Channel Map", 0);

			// The cache is built from ShaderInstance here, so the effect instance must already
			// exist when Initialized runs.
			this.variableCache = new VariableCache(this.ShaderInstance);
		}
		protected override void PrepareModify(RenderContext context, Core.DX11.Rendering.StructuredGeometry geom)
		{

		}
		/// <summary>
		/// Holds the effect variables looked up by semantic and the first pass of both techniques,
		/// so no name lookups repeat on each PrepareShader call.
		/// </summary>
		class VariableCache
		{
			public EffectScalarVariable Amount;
			public EffectShaderResourceVariable BlendBuffer;
			public EffectShaderResourceVariable VertexCountBuffer;
			public EffectShaderResourceVariable WeightBuffer1;
			public EffectShaderResourceVariable WeightBuffer2;
			public EffectUnorderedAccessViewVariable RWWeightBuffer;


			public EffectPass Blend3WayBuffer;
			public EffectPass Blend3WayStatic;

			public VariableCache(FeralTic.DX11.EffectInstance e)
			{
				this.Amount = e.GetVariableBySemantic("AMOUNT").AsScalar();
				this.VertexCountBuffer = e.GetVariableBySemantic("VERTEXCOUNTERBUFFER").AsShaderResource();
				this.WeightBuffer1 = e.GetVariableBySemantic("WEIGHTBUFFER1").AsShaderResource();
				this.WeightBuffer2 = e.GetVariableBySemantic("WEIGHTBUFFER2").AsShaderResource();


				this.BlendBuffer = e.GetVariableBySemantic("BLENDBUFFER").AsShaderResource();
				this.RWWeightBuffer = e.GetVariableBySemantic("RWWEIGHTBUFFER").AsUnorderedAccessView();

				this.Blend3WayBuffer = e.Effect.GetTechniqueByName("Blend3WayBuffer").GetPassByIndex(0);
				this.Blend3WayStatic = e.Effect.GetTechniqueByName("Blend3WayStatic").GetPassByIndex(0);

			}
		}
		protected override void PrepareShader(IComputeGeometryObject geometry)
		{
			// With fewer than three face weight buffers nothing is bound or dispatched; a geometry
			// with two buffers returns here even if the chosen channels are 0 and 1.
			if (geometry.Geometry.Indices.WeightBufferCount < 3) return;
			this.variableCache.Amount.Set(amount.Value);
			// The shader's VERTEXCOUNTERBUFFER slot receives the index count buffer, since this
			// node works on face data.
			this.variableCache.VertexCountBuffer.SetResource(geometry.Geometry.Indices.IndexCountBuffer.ShaderView);
			this.variableCache.WeightBuffer1.SetResource(geometry.Geometry.Indices.GetWeightBuffer(this.channel1.Value).ShaderView);
			this.variableCache.WeightBuffer2.SetResource(geometry.Geometry.Indices.GetWeightBuffer(this.channel2.Value).ShaderView);
			
			// The output channel is bound by its unordered view for writing, while the two inputs
			// are bound as shader resource views.
			this.variableCache.RWWeightBuffer.Set(geometry.Geometry.Indices.GetWeightBuffer(this.channelOut.Value).UnorderedView);
			// With Use Map set, a fourth weight buffer fills BLENDBUFFER and the Blend3WayBuffer
			// pass is chosen; otherwise BLENDBUFFER is not set and Blend3WayStatic is chosen.
			if (this.useMap.Value)
			{
				this.variableCache.BlendBuffer.SetResource(geometry.Geometry.Indices.GetWeightBuffer(this.channelMap.Value).ShaderView);
				this.currentPass = this.variableCache.Blend3WayBuffer;
			}
			else
			{
				this.currentPass = this.variableCache.Blend3WayStatic;
			}

			// The chosen pass is applied here and dispatched once per face.
			this.currentPass.Apply(this.RenderContext);
			// The dispatch sizes are read on the GPU from the index dispatcher's argument buffer
			// at offset 0.
			this.RenderContext.Context.DispatchIndirect(geometry.Geometry.IndexDispatcher.ArgumentBuffer, 0);
		}

		protected override bool AutoDispatch
		{
			get { return true; }
		}

		protected override string ShaderName
		{
			get
			{
				return "BlendWeightBuffer";
			}
		}
		protected override bool Iterative
		{
			get
			{
				return false;
			}
		}
		/// <summary>
		/// False here and true in BlendVertexWeight, matching the index and vertex weight buffers
		/// that each node reads.
		/// </summary>
		protected override bool PerVertex
		{
			get
			{
				return false;
			}
		}
		/// <summary>
		/// Nothing is unbound or read back after the blend.
		/// </summary>
		protected override void EndShader(IComputeGeometryObject geometry)
		{
		}
	}

	[SceneGraphNode(Name = "BlendVertexWeight", Category = "Modifiers", SubCategory = "Compute", SystemName = "flt.dx11.sg.csmod.blendvertexweight")]
	public class BlendVertexWeight : AbstractComputeSimpleNode
	{
		INodeParameter<float> amount;
		INodeParameter<int> channel1;
		INodeParameter<int> channel2;
		INodeParameter<int> channelOut;


		INodeParameter<bool> useMap;
		INodeParameter<int> channelMap;

		/// <summary>
		/// The fetcher, and the binder it creates in Initialized, bind the vertex data and issue
		/// the dispatch in place of a direct DispatchIndirect call.
		/// </summary>
		DefaultVertexFetcher fetcher = new DefaultVertexFetcher();
		IComputeVertexBinder fetchBinder = null;
		VariableCache variableCache;
		EffectPass currentPass;
		protected override void Initialized()
		{
			amount = Container.CreateParameter<float>("Amount", 0f);
			channel1 = Container.CreateParameter<int>("Channel 1", 0);
			channel2 = Container.CreateParameter<int>("Channel 2", 1);
			channelOut = Container.CreateParameter<int>("Channel Out", 2);


			useMap = Container.CreateParameter<bool>("Use Map", false);
			channelMap = Container.CreateParameter<int>("Channel Map", 0);

			// The binder is made from the same ShaderInstance the cache reads, so both must refer
			// to one effect instance.
			fetchBinder = fetcher.CreateBinder(this.ShaderInstance);

			this.variableCache = new VariableCache(this.ShaderInstance);
		}
		protected override void PrepareModify(RenderContext context, Core.DX11.Rendering.StructuredGeometry geom)
		{

		}
		/// <summary>
		/// Same as the face node's cache, except that it has no VERTEXCOUNTERBUFFER slot.
		/// </summary>
		class VariableCache
		{
			public EffectScalarVariable Amount;
			public EffectShaderResourceVariable BlendBuffer;
			public EffectShaderResourceVariable WeightBuffer1;
			public EffectShaderResourceVariable WeightBuffer2;
			public EffectUnorderedAccessViewVariable RWWeightBuffer;


			public EffectPass Blend3WayBuffer;
			public EffectPass Blend3WayStatic;

			public VariableCache(FeralTic.DX11.EffectInstance e)
			{
				this.Amount = e.GetVariableBySemantic("AMOUNT").AsScalar();
				this.BlendBuffer = e.GetVariableBySemantic("BLENDBUFFER").AsShaderResource();
				this.WeightBuffer1 = e.GetVariableBySemantic("WEIGHTBUFFER1").AsShaderResource();
				this.WeightBuffer2 = e.GetVariableBySemantic("WEIGHTBUFFER2").AsShaderResource();
				this.RWWeightBuffer = e.GetVariableBySemantic("RWWEIGHTBUFFER").AsUnorderedAccessView();

				this.Blend3WayBuffer = e.Effect.GetTechniqueByName("Blend3WayBuffer").GetPassByIndex(0);
				this.Blend3WayStatic = e.Effect.GetTechniqueByName("Blend3WayStatic").GetPassByIndex(0);

			}
		}
		protected override void PrepareShader(IComputeGeometryObject geometry)
		{
			// Weight buffers are counted on Vertices here; fewer than three skips the whole blend.
			if (geometry.Geometry.Vertices.WeightBufferCount < 3) return;
			this.variableCache.Amount.Set(amount.Value);
			this.variableCache.WeightBuffer1.SetResource(geometry.Geometry.Vertices.GetWeightBuffer(this.channel1.Value).ShaderView);
			this.variableCache.WeightBuffer2.SetResource(geometry.Geometry.Vertices.GetWeightBuffer(this.channel2.Value).ShaderView);

			this.variableCache.RWWeightBuffer.Set(geometry.Geometry.Vertices.GetWeightBuffer(this.channelOut.Value).UnorderedView);
			if (this.useMap.Value)
			{
				this.variableCache.BlendBuffer.SetResource(geometry.Geometry.Vertices.GetWeightBuffer(this.channelMap.Value).ShaderView);
				this.currentPass = this.variableCache.Blend3WayBuffer;
			}
			else
			{
				this.currentPass = this.variableCache.Blend3WayStatic;
			}

			// The fetcher applies pass 0 of the current technique when it dispatches, so the chosen
			// pass's technique is selected too.
			this.currentPass.Apply(this.RenderContext);
			this.ShaderInstance.SelectTechnique(this.useMap.Value ? "Blend3WayBuffer" : "Blend3WayStatic");
			// The binder receives this geometry before the fetcher dispatches on it.
			fetchBinder.Bind(geometry.Geometry);
			fetcher.Dispatch(this.RenderContext, this.ShaderInstance, geometry.Geometry);
		}

		protected override bool AutoDispatch
		{
			get { return true; }
		}

		protected override string ShaderName
		{
			get
			{
				return "BlendWeightBuffer";
			}
		}

		protected override bool Iterative
		{
			get
			{
				return false;
			}
		}
		protected override bool PerVertex
		{
			get
			{
				return true;
			}
		}
		protected override void EndShader(IComputeGeometryObject geometry)
		{
		}
	}
}

#region usings
using SeldaVik.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;

using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;

using SeldaVik.API;
using SeldaVik.API.DX11;

using FeralTic;
using FeralTic.DX11;
using FeralTic.DX11.Resources;

using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX;


using Newtonsoft.Json;
#endregion usings

namespace SeldaVik.Patches.DX11
{
	/// <summary>
	/// Scene-graph node that bends geometry in place on the GPU. It runs only once a function
	/// builder is connected; without one it compiles no shader and Modify passes the geometry on.
	/// </summary>
	[SceneGraphNode(Name = "Bender", Category = "Modifiers", SubCategory = "Compute", SystemName = "flt.dx11.sg.csmod.bender")]
	public class ComputeLibraryBenderNode : ISceneGraphNodeInstance, IComputeModifierObject, IBinaryPersistableNodeInstance
	{
		private IComputeVertexFetcher fetcher;

		protected GenericHandler<BenderFunctionBuilder> subdisplacer;
		protected ComputeModifierHandler submodifiers;

		protected INodeParameter<bool> enabled;

		protected ISceneGraphNodeContainer Container { get;  private set; }
		protected RenderContext RenderContext { get;  private set; }
		protected EffectInstance ShaderInstance { get; private set; }

		public virtual Boolean IsInPlace
		{
			get
			{
				return true;
			}
		}

		DX11Effect effect;

		private string ShaderHostPath
		{
			get
			{
				return "modifiers.compute.bender";
			}
		}

		private string GetHostCode()
		{
			return ShaderManager.Instance.GetShaderHostCode(this.ShaderHostPath);
		}

		public void AssignContainer(ISceneGraphNodeContainer container)
		{
			fetcher = new DefaultVertexFetcher();
			this.Container = container;

			Container.BindInterface<IComputeModifierObject>(this);

			RenderContext = container.RenderContext;

			subdisplacer = new GenericHandler<BenderFunctionBuilder>(container);
			submodifiers = new ComputeModifierHandler(container);

			subdisplacer.InvalidateRequest += InvalidateRequest;

			Container.AddHandler<IComputeVertexFetcher>();

			Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
			Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

			this.enabled = container.PresetEnabledToggle();
		}

		private void InvalidateRequest(object sender, EventArgs e)
		{
			CompileShader();
		}

		private void Sink_SubObjectDisconnected(object instance)
		{
			if (instance is IComputeVertexFetcher)
			{
				// Falls back to the default fetcher so that fetcher is never null when
				// CompileShader or Modify reads it.
				fetcher = new DefaultVertexFetcher();
				CompileShader();
			}
		}

		private void Sink_SubObjectConnected(object instance)
		{
			if (instance is IComputeVertexFetcher)
			{
				fetcher = (IComputeVertexFetcher)instance;
				CompileShader();
			}
		}

		private void SubShader_WantRecompile(object sender, EventArgs e)
		{
			CompileShader();
		}

		/// <summary>
		/// Skipped in design mode, so ShaderInstance stays null there and Modify only passes the
		/// geometry on. Any earlier instance is disposed first, so a failed compile leaves no stale
		/// shader running.
		/// </summary>
		private void CompileShader()
		{
			if (this.Container.Context.AppMode == AppMode.Server) return;

			if (ShaderInstance != null)
			{
				ShaderInstance.Dispose();
				ShaderInstance = null;
			}

			if (subdisplacer.Interface != null)
			{
				List<ShaderMacro> mc = new List<ShaderMacro>();

				// The fetcher macro is always added. It picks the vertex-fetch path the host code
				// compiles against, so changing the fetcher requires a recompile.
				mc.Add(fetcher.Macro);

				String srcfragment = GetHostCode();

				String sub = "";

				if (subdisplacer.Interface != null)
				{
					sub += subdisplacer.Interface.IncludeCode;
					mc.Add(new ShaderMacro("USE_DISPLACER", "1"));
				}

				// The subshader include must be replaced before the function call is spliced in.
				// The spliced call names a function defined by that included code.
				srcfragment = srcfragment.Replace("#include <subshaders.fxh>", sub);

				if (subdisplacer.Interface != null)
				{
					srcfragment = srcfragment.Replace("#include <dispfunction.fxh>", "position = " + subdisplacer.Interface.FunctionName + "(p);");
				}

				effect = ShaderManager.Instance.GetHostShader(
					Container.NodeId,
					ShaderHostPath,
					srcfragment, mc.ToArray());

				// Compile errors leave ShaderInstance null rather than throwing, which makes
				// Modify pass the geometry on unmodified until the next successful compile.
				if (effect.IsCompiled)
				{
					ShaderInstance = new EffectInstance(RenderContext.Device, effect);
				}
			}
		}


		public void Dispose()
		{
		}

		protected virtual void OnAfterModify(IComputeGeometryObject parent)
		{
		}

		public void Modify(IComputeGeometryObject parent, IComputeModifierObject parentmodifier, SceneGraphSettings settings)
		{
			if (PreModify != null) PreModify(this, parent);

			// When disabled or without a shader, child modifiers still run on the unmodified
			// geometry. PostModify then fires after them, which is the reverse of the enabled order.
			if (ShaderInstance != null && enabled.Value)
			{
				this.RenderContext.ClearShaderStages();

				fetcher.PreProcess(RenderContext, parent.Geometry);

				ShaderInstance.SetBySemantic("RWPOSITIONBUFFER", parent.Geometry.Vertices.PositionBuffer.UnorderedView);
				ShaderInstance.SetBySemantic("RWNORMALSBUFFER", parent.Geometry.Vertices.NormalsBuffer.UnorderedView);

				if (subdisplacer.Interface != null) subdisplacer.Interface.Apply(ShaderInstance);

				fetcher.Dispatch(RenderContext, ShaderInstance, parent.Geometry);

				this.RenderContext.CleanUpCS();

				OnAfterModify(parent);

				if (PostModify != null) PostModify(this, parent);

				submodifiers.Apply(parent, this, settings);
			}
			else
			{
				submodifiers.Apply(parent, this, settings);
				if (PostModify != null) PostModify(this, parent);
			}
		}

		public event EventHandler<IComputeGeometryObject> PreModify;
		public event EventHandler<IComputeGeometryObject> PostModify;

		public byte[] PersistObject
		{
			get
			{

				// Throws if no compile has happened yet, because effect is only assigned by a
				// compile or by LoadObject.
				return this.effect.ByteCode;
			}
		}

		public void LoadObject(byte[] data)
		{
			this.effect = DX11Effect.LoadFromByteCode(data);

			// This creates an instance without checking IsCompiled, unlike CompileShader.
			ShaderInstance = new EffectInstance(RenderContext.Device, effect);
		}
	}
}

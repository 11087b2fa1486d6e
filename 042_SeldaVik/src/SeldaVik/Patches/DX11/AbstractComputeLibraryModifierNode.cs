/*
 * Provides a base for GPU compute modifiers that change scene-graph geometry. AssignContainer
 * wires the node: it creates the Default Amount and enabled parameters, library connection
 * handlers whose rebuild requests trigger a recompile, and a handler for child modifiers.
 * CompileShader takes host code from the shader manager, lets the handlers splice in connected
 * library code and macros, and keeps an EffectInstance only when compilation succeeds. Modify
 * binds the geometry, runs that shader through an indirect dispatch and then passes the geometry
 * to child modifiers. The compiled bytecode can be saved and loaded again without recompiling.
 */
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
	/// Subclasses supply the host shader name, PerVertex and PrepareShader, and can hook into
	/// setup, modification and sub-object events through the virtual members.
	/// </summary>
	public abstract class AbstractComputeLibraryModifierNode : ISceneGraphNodeInstance, IComputeModifierObject, IBinaryPersistableNodeInstance
	{
		/// <summary>
		/// Set by CompileShader or LoadObject, and read by PersistObject.
		/// </summary>
		DX11Effect effect;

		/// <summary>
		/// Supplies the spliced code and macros, HasDisplacer, and per-frame Apply of connected
		/// library values.
		/// </summary>
		LibraryConnectionHandlers handlers;
		protected ComputeModifierHandler submodifiers;

		protected INodeParameter<bool> enabled;

		INodeParameter<Single> defaultamount;

		protected abstract String ShaderHostName { get; }

		protected ISceneGraphNodeContainer Container { get; private set; }
		protected RenderContext RenderContext { get; private set; }
		protected EffectInstance ShaderInstance { get; private set; }

		protected virtual bool AllowPredicate
		{
			get
			{
				return false;
			}
		}

		protected virtual bool DefaultDisplace
		{
			get
			{
				return true;
			}
		}

		protected virtual bool AllowPoint
		{
			get
			{
				return true;
			}
		}

		protected abstract Boolean AllowDirection { get; }
		protected abstract Boolean AllowOperator { get; }

		public virtual Boolean IsInPlace
		{
			get
			{
				return true;
			}
		}

		private string ShaderHostPath
		{
			get
			{
				// For example, a ShaderHostName of "twist" gives "modifiers.compute.twist", which
				// serves both as the key for the host code and as the host path for compilation.
				return "modifiers.compute." + ShaderHostName;
			}
		}

		private string GetHostCode()
		{
			return ShaderManager.Instance.GetShaderHostCode(this.ShaderHostPath);
		}

		protected virtual ShaderMacro[] AdditionalMacros
		{
			get
			{
				return new ShaderMacro[] {};
			}
		}

		protected virtual Boolean AutoDispatch
		{
			get
			{
				return false;
			}
		}

		protected virtual void Initialized()
		{ }

		public void AssignContainer(ISceneGraphNodeContainer container)
		{
			this.Container = container;

			Container.BindInterface<IComputeModifierObject>(this);

			this.defaultamount = this.Container.CreateParameter<float>("Default Amount", 1f);

			RenderContext = container.RenderContext;

			handlers = new LibraryConnectionHandlers(container);
			handlers.RebuildRequested += InvalidateRequest;

			submodifiers = new ComputeModifierHandler(container);
			Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
			Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

			// Initialized runs after every field above is assigned, so overrides can rely on
			// Container, RenderContext, handlers and both parameters.
			this.enabled = container.PresetEnabledToggle();

			Initialized();

			// When DefaultDisplace is false, the first compile waits until the handlers raise
			// RebuildRequested.
			if (this.DefaultDisplace)
			{
				CompileShader();
			}
		}

		private void InvalidateRequest(object sender, EventArgs e)
		{
			CompileShader();
		}

		private void Sink_SubObjectDisconnected(object instance)
		{
			this.OnSubObjectDisconnect(instance);
		}

		private void SubShader_WantRecompile(object sender, EventArgs e)
		{
			CompileShader();
		}

		private void Sink_SubObjectConnected(object instance)
		{
			this.OnSubObjectConnect(instance);
		}

		protected virtual void OnSubObjectConnect(object instance)
		{

		}

		protected virtual void OnSubObjectDisconnect(object instance)
		{

		}

		protected abstract void PrepareShader(IComputeGeometryObject geometry);

		protected void CompileShader()
		{
			// Design mode never compiles, leaving ShaderInstance null so Modify passes the
			// geometry on untouched.
			if (this.Container.Context.AppMode == AppMode.Server) return;

			// The old instance is dropped before rebuilding, so a failed compile leaves
			// ShaderInstance null instead of stale.
			if (ShaderInstance != null)
			{
				ShaderInstance.Dispose();
				ShaderInstance = null;
			}

			// When DefaultDisplace is true, a shader is built even with no displacer connected.
			// Otherwise nothing is compiled and Modify passes the geometry on untouched.
			if (handlers.HasDisplacer || DefaultDisplace)
			{
				List<ShaderMacro> mc = new List<ShaderMacro>();
				// Subclass macros go first and the handlers' macros are appended after them.
				mc.AddRange(AdditionalMacros);

				String srcfragment = GetHostCode();

				// Item1 is the host code with library code spliced in, and Item2 holds the macros
				// that code needs.
				var result = handlers.ProcessCode(srcfragment);
				mc.AddRange(result.Item2);

				effect = ShaderManager.Instance.GetHostShader(
					Container.NodeId,
					ShaderHostPath,
					result.Item1, mc.ToArray());

				// A failed compile throws nothing here, so ShaderInstance stays null and Modify
				// takes the pass-through branch.
				if (effect.IsCompiled)
				{
					ShaderInstance = new EffectInstance(RenderContext.Device, effect);
				}
			}
		}


		public void Dispose()
		{
			handlers.Dispose();
		}

		protected virtual void OnAfterModify(IComputeGeometryObject parent)
		{
		}

		protected virtual void PrepareModify(RenderContext context, StructuredGeometry geom)
		{

		}

		protected abstract Boolean PerVertex { get; }

		public void Modify(IComputeGeometryObject parent, IComputeModifierObject parentmodifier, SceneGraphSettings settings)
		{
			if (PreModify != null) PreModify(this, parent);

			if (ShaderInstance != null && enabled.Value)
			{
				this.RenderContext.ClearShaderStages();

				PrepareModify(this.RenderContext, parent.Geometry);

				// Per-index modifiers write vertices and use the index buffer as append/consume,
				// while per-vertex ones skip these bindings.
				if (!this.PerVertex)
				{
					parent.Geometry.Vertices.BindForWrite(ShaderInstance);
					parent.Geometry.Indices.BindAppendConsume(ShaderInstance);
				}

				// This is the fallback strength from the Default Amount pin, 1 unless changed.
				ShaderInstance.SetBySemantic("FIXEDDISPLACEAMOUNT", this.defaultamount.Value);

				handlers.Apply(ShaderInstance);
				PrepareShader(parent);

				// When AutoDispatch is true, this method applies no pass and issues no dispatch.
				if (!AutoDispatch)
				{
					ShaderInstance.ApplyPass(RenderContext, 0);
					// PerVertex chooses which prebuilt indirect argument buffer sets the
					// thread-group count.
					if (this.PerVertex)
						RenderContext.Context.DispatchIndirect(parent.Geometry.VertexDispatcher.ArgumentBuffer, 0);
					else
						RenderContext.Context.DispatchIndirect(parent.Geometry.IndexDispatcher.ArgumentBuffer, 0);

				}

				this.RenderContext.CleanUpCS();

				OnAfterModify(parent);

				// In this branch PostModify fires before child modifiers run, while the else
				// branch fires it after them.
				if (PostModify != null) PostModify(this, parent);

				submodifiers.Apply(parent, this, settings);
			}
			else
			{
				submodifiers.Apply(parent, this, settings);
				if (PostModify != null) PostModify(this, parent);
			}

			return;
		}

		public event EventHandler<IComputeGeometryObject> PreModify;
		public event EventHandler<IComputeGeometryObject> PostModify;

		public byte[] PersistObject
		{
			get
			{

				return this.effect.ByteCode;
			}
		}

		public void LoadObject(byte[] data)
		{
			this.effect = DX11Effect.LoadFromByteCode(data);

			// RenderContext is assigned in AssignContainer, so that call has to come first.
			ShaderInstance = new EffectInstance(RenderContext.Device, effect);

		}
	}

}

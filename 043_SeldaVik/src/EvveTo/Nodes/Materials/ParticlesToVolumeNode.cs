/*
 * Builds a 3D single-channel float volume from the positions of a connected particle system and
 * exposes it through DistanceVolume. Both nodes clear an updated flag on the container's
 * begin-frame event and set it at the end of Update, so the GPU work runs at most once per frame
 * however often Update is called. ParticlesFieldBuilderNode does this in one compute dispatch over
 * up to Max Metaballs positions. FastParticlesFieldBuilderNode first draws the particles with
 * additive blending into a texture array, then runs a compute pass that writes a position volume
 * from that array, then a second that writes the final volume from the position volume. Changing
 * any resolution parameter disposes the textures and recreates them.
 */
namespace EvveTo.Nodes.Materials
{
	using System;
	using System.ComponentModel.Composition;
	using System.Linq;
	using EvveTo.Particles;

	using FeralTic.DX11;
	using FeralTic.DX11.Utils;
	using FeralTic.DX11.Geometry;
	using FeralTic.DX11.Resources;

	using SeldaVik.API;
	using SeldaVik.API.DX11;
	using SeldaVik.DX11;
	using SeldaVik.DX11.Shading;

	using SeldaVik.DX11.Interfaces;
	using SeldaVik.DX11.SceneGraph;
	using SeldaVik.Graphics.Direct3D11;

	using SharpDX;
	using SharpDX.Direct3D;
	using SharpDX.Direct3D11;
	using SharpDX.DXGI;
	using SeldaVik.Core.DX11;
	
	[SceneGraphNode(
			Name = "ParticlesPotential",
			Category = "Volumes",
			SubCategory = "",
			SystemName = "flt.dx11.particlespotentialfield")]
	public class ParticlesFieldBuilderNode : ISceneGraphNodeInstance, ISdfResource
	{
		/// <summary>
		/// The three resolution values size the volume only once one of them changes; maxmetaballs
		/// caps how many particle positions the shader is told to read.
		/// </summary>
		private INodeParameter<Int32>
			resx,
			resy,
			resz,
			maxmetaballs;

		private INodeParameter<Single> 
			potential;

		/// <summary>
		/// Update does nothing until particlesHandler has an interface; the transform source is
		/// optional and falls back to the identity matrix.
		/// </summary>
		private GenericHandler<IParticleSystemObject> particlesHandler;
		private GenericHandler<ITransformObject> transformHandler;

		private EffectInstance shader;

		private ISceneGraphNodeContainer Container { get; set; }
		private RenderContext RenderContext { get; set; }

		/// <summary>
		/// Cleared by Context_OnBeginFrame and set by Update, so only the first Update call in each
		/// frame dispatches.
		/// </summary>
		private bool updated;

		/// <summary>
		/// Written through its unordered view and returned by DistanceVolume; ResChanged disposes
		/// and replaces it, so a reference taken before a resolution change points to a disposed
		/// texture.
		/// </summary>
		private DX11RenderTexture3D volumeTarget;

		#region Interface

		public void AssignContainer(ISceneGraphNodeContainer container)
		{
			this.Container = container;
			// Dispose removes this with a new delegate for the same method and target, which
			// matches by delegate equality.
			this.Container.Context.OnBeginFrame += new EventHandler(Context_OnBeginFrame);
			RenderContext = container.RenderContext;

			this.Container.BindInterface<ISdfResource>(this);

			this.particlesHandler = new GenericHandler<IParticleSystemObject>(container);
			this.transformHandler = new GenericHandler<ITransformObject>(container);

			this.potential = container.CreateParameter<Single>("Potential", 0.1f);

			this.resx = container.CreateParameter<Int32>("Res X", 64);
			this.resx.ValueChanged += new EventHandler(this.ResChanged);

			this.resy = container.CreateParameter<Int32>("Res Y", 64);
			this.resy.ValueChanged += new EventHandler(this.ResChanged);

			this.resz = container.CreateParameter<Int32>("Res Z", 64);
			this.resz.ValueChanged += new EventHandler(this.ResChanged);

			this.maxmetaballs = container.CreateParameter<Int32>("Max Metaballs", 512);
			// Created at 64 cubed so the volume already matches the default parameters before any
			// ValueChanged fires.
			this.volumeTarget = new DX11RenderTexture3D(this.Container.RenderDevice, 64, 64, 64, Format.R32_Float, false);
			this.shader = EffectManager.Instance.GetInstance(container.RenderDevice, "csg.ParticlesToVolume");
		}

		void Context_OnBeginFrame(object sender, EventArgs e)
		{
			this.updated = false;
		}
		/// <summary>
		/// Rebuilds from all three current values whichever one changed; setting Res X to 128 with
		/// the others at default gives 128x64x64.
		/// </summary>
		private void ResChanged(object sender, EventArgs e)
		{
			if (this.volumeTarget != null)
			{
				this.volumeTarget.Dispose();
			}
			this.volumeTarget = new DX11RenderTexture3D(
				this.Container.RenderDevice,
				this.resx.Value, this.resy.Value, this.resz.Value,
				Format.R32_Float,
				false);
		}
		public void Update(IRenderObject parent, SceneGraphSettings settings)
		{
			// Returns before setting updated, so a frame with no particle source leaves the flag
			// as it was.
			if (!this.particlesHandler.HasInterface)
			{
				return;
			}
			Matrix transform = Matrix.Identity;

			if (this.transformHandler.HasInterface)
			{
				transform = this.transformHandler.Interface.Matrix;
			}

			// The particle system is updated on every call, even when the dispatch below is
			// skipped, so the bound position buffer and count are current for this frame.
			this.particlesHandler.Interface.Update(parent, settings);
			ParticleReaderContext particles = this.particlesHandler.Interface.Particles;

			// With Max Metaballs 512, 2000 particles give 512 and 100 particles give 100, so the
			// shader never reads past the buffer or the cap.
			int metaballcount = Math.Min(this.maxmetaballs.Value, particles.ParticleCount);

			RenderContext context = settings.RenderContext;


			if (!this.updated)
			{
				// Reciprocal of each dimension; 64 voxels give 0.015625 per axis.
				Vector3 invgridsize = new Vector3(1f/volumeTarget.Width, 1f / volumeTarget.Height, 1f / volumeTarget.Depth);               
				shader.SetBySemantic("POTENTIAL", this.potential.Value);
				shader.SetBySemantic("TRANSFORM", transform);
				shader.SetBySemantic("RWVOLUMETEXTURE", this.volumeTarget.UnorderedView);
				shader.SetBySemantic("INVGRIDSIZE", invgridsize);
				shader.SetBySemantic("METABALLSBUFFER", particles.GetShaderView(ParticleAttribute.Position));
				shader.SetBySemantic("METABALLSCOUNT", metaballcount);

				// ApplyPass binds the values set above to the compute stage before the dispatch
				// reads them.
				shader.ApplyPass(context, 0);
				// One group per 4x4x4 voxels; 64 cubed gives 16x16x16 groups. The counts round
				// up, so sizes not divisible by 4 still have their last voxels written.
				context.Context.Dispatch((this.volumeTarget.Width + 3) / 4, (this.volumeTarget.Height + 3) / 4, (this.volumeTarget.Depth + 3) / 4);
				context.CleanUpCS();
			}
			// Set outside the block, so later calls in the same frame skip the dispatch.
			this.updated = true;
		}
		#endregion
		#region Disposable
		/// <summary>
		/// After this DistanceVolume returns null.
		/// </summary>
		public void Dispose()
		{
			if (this.Container != null)
			{
				this.Container.Context.OnBeginFrame -= new EventHandler(Context_OnBeginFrame);
			}
			if (this.volumeTarget != null)
			{
				this.volumeTarget.Dispose();
				this.volumeTarget = null;
			}
			
		}
		#endregion

		public IDxTexture3D DistanceVolume
		{
			get
			{
				return this.volumeTarget;
			}
		}
	}


	[SceneGraphNode(
			Name = "PotentialField",
			Category = "Volumes",
			SubCategory = "Particles",
			SystemName = "flt.dx11.particlespotentialfieldfast")]
	public class FastParticlesFieldBuilderNode : ISceneGraphNodeInstance, ISdfResource
	{
		/// <summary>
		/// Same resolution parameters as the other node, but here they size three textures that
		/// must stay the same size.
		/// </summary>
		private INodeParameter<Int32>
			resx,
			resy,
			resz;

		private INodeParameter<Single>
			potential;

		private GenericHandler<IParticleSystemObject> particlesHandler;
		private GenericHandler<ITransformObject> transformHandler;

		/// <summary>
		/// Render target for the particle draw, read by the second pass; its ElementCount is passed
		/// to the shader as VOLUMESLICECOUNT.
		/// </summary>
		private DX11RenderTextureArray arrayTarget;
		/// <summary>
		/// Four-channel float volume written by the AverageToVolume pass and read by the
		/// EvaluatePotential pass.
		/// </summary>
		private DX11RenderTexture3D positionTarget;
		private DX11RenderTexture3D volumeTarget;
		/// <summary>
		/// Additive blend so particles that land on the same texel add up instead of overwriting
		/// each other; no culling and default depth-stencil.
		/// </summary>
		private RenderState state;
		
		private EffectInstance shader;
		private DX11NullDrawer nulldrawer;
		private ISceneGraphNodeContainer Container { get; set; }
		private RenderContext RenderContext { get; set; }

		private bool updated;

		#region Interface

		public void AssignContainer(ISceneGraphNodeContainer container)
		{
			this.Container = container;
			this.Container.Context.OnBeginFrame += new EventHandler(Context_OnBeginFrame);
			RenderContext = container.RenderContext;
			this.Container.BindInterface<ISdfResource>(this);

			this.particlesHandler = new GenericHandler<IParticleSystemObject>(container);
			this.transformHandler = new GenericHandler<ITransformObject>(container);

			this.potential = container.CreateParameter<Single>("Potential", 0.1f);

			this.resx = container.CreateParameter<Int32>("Res X", 64);
			this.resx.ValueChanged += new EventHandler(this.ResChanged);

			this.resy = container.CreateParameter<Int32>("Res Y", 64);
			this.resy.ValueChanged += new EventHandler(this.ResChanged);

			this.resz = container.CreateParameter<Int32>("Res Z", 64);
			this.resz.ValueChanged += new EventHandler(this.ResChanged);


			// All three textures start at 64 in each dimension to match the defaults, so the
			// dispatch sizes below fit every one of them.
			this.volumeTarget = new DX11RenderTexture3D(this.Container.RenderDevice, 64, 64, 64, Format.R32_Float, false);

			this.arrayTarget = new DX11RenderTextureArray(this.Container.RenderDevice, 64, 64, 64, Format.R32G32B32A32_Float, true);
			this.positionTarget = new DX11RenderTexture3D(this.Container.RenderDevice, 64, 64, 64, Format.R32G32B32A32_Float, false);

			this.shader = EffectManager.Instance.GetInstance(container.RenderDevice, "csg.WriteParticlesToVolume");
			this.nulldrawer = new DX11NullDrawer();
			this.state = new RenderState();
			this.state.Blend = container.RenderDevice.RenderStates.Blend.GetState(
				SeldaVik.Core.Graphics.BlendStatePreset.Additive);

			this.state.Rasterizer = container.RenderDevice.RenderStates.Rasterizer.GetState(
				SeldaVik.Core.Graphics.RasterizerStatePreset.StandardNoneSolid);

			this.state.DepthStencil = container.RenderDevice.RenderStates.DepthStencil.GetState(
				SeldaVik.Core.Graphics.DepthStencilStatePreset.Default);
		}

		void Context_OnBeginFrame(object sender, EventArgs e)
		{
			updated = false;
		}
		/// <summary>
		/// The old textures are released only when volumeTarget exists; all three are then
		/// recreated from the same three values so they stay the same size.
		/// </summary>
		private void ResChanged(object sender, EventArgs e)
		{
			if (this.volumeTarget != null)
			{
				this.arrayTarget.Dispose();
				this.volumeTarget.Dispose();
				if (this.positionTarget != null)
				{
					this.positionTarget.Dispose();
				}
			}
			this.arrayTarget = new DX11RenderTextureArray(this.Container.RenderDevice,
				this.resx.Value, this.resy.Value, this.resz.Value,
				Format.R32G32B32A32_Float, true);
			this.volumeTarget = new DX11RenderTexture3D(
				this.Container.RenderDevice,
				this.resx.Value, this.resy.Value, this.resz.Value,
				Format.R32_Float,
				false);

			this.positionTarget = new DX11RenderTexture3D(
				this.Container.RenderDevice,
				this.resx.Value, this.resy.Value, this.resz.Value,
				Format.R32G32B32A32_Float,
				false);
		}
		public void Update(IRenderObject parent, SceneGraphSettings settings)
		{
			if (!this.particlesHandler.HasInterface)
			{
				return;
			}
			Matrix transform = Matrix.Identity;

			if (this.transformHandler.HasInterface)
			{
				transform = this.transformHandler.Interface.Matrix;
			}

			this.particlesHandler.Interface.Update(parent, settings);
			ParticleReaderContext particles = this.particlesHandler.Interface.Particles;

			RenderContext context = settings.RenderContext;


			if (this.updated == false)
			{
				// Reciprocal of each volume dimension, e.g. 0.015625 for 64.
				Vector3 invgridsize = new Vector3(1f / volumeTarget.Width, 1f / volumeTarget.Height, 1f / volumeTarget.Depth);

				// Starts from cleared pipeline stages before binding the render target and pass.
				context.ClearPipelineStages();
				// Cleared to black each frame because additive blending adds to what is there;
				// without it the sums of earlier frames would build up.
				context.Context.ClearRenderTargetView(this.arrayTarget.RenderView, Color.Black);
				this.shader.SelectTechnique("WriteParticles");

				this.shader.SetBySemantic("SDFTRANSFORM", transform);
				this.shader.SetBySemantic("VOLUMESLICECOUNT", arrayTarget.ElementCount);
				this.shader.SetBySemantic("POSITIONBUFFER", particles.GetShaderView(ParticleAttribute.Position));

				// Pushed here and popped after the draw so the caller's targets and states are
				// restored.
				context.RenderTargetStack.Push(this.arrayTarget);
				context.RenderStateStack.Push(this.state);

				// The input assembler gets no layout, so particle positions reach the shader only
				// through POSITIONBUFFER.
				this.nulldrawer.PrepareInputAssembler(context, null);
				this.shader.ApplyPass(context, 0);
				particles.NullDrawer.Draw(context);

				context.RenderTargetStack.Pop();
				context.RenderStateStack.Pop();

				// The array is read as a shader view only after it was popped off the render
				// target stack, since Direct3D 11 cannot bind one resource as target and shader
				// input at once.
				this.shader.SelectTechnique("AverageToVolume");

				this.shader.SetBySemantic("PARTICLETEXTUREARRAY", arrayTarget.ShaderView);
				this.shader.SetBySemantic("RWAVERAGEPOSITIONTEXTURE", positionTarget.UnorderedView);

				this.shader.ApplyPass(context, 0);
				// Group counts come from volumeTarget, which is the same size as positionTarget;
				// each group covers 4x4x4 voxels, rounded up.
				context.Context.Dispatch((volumeTarget.Width + 3) / 4, (volumeTarget.Height + 3) / 4, (volumeTarget.Depth + 3) / 4);
				context.CleanUpCS();

				// Reads the position volume from the previous pass and writes the final potential
				// into volumeTarget.
				this.shader.SelectTechnique("EvaluatePotential");

				this.shader.SetBySemantic("INVGRIDSIZE", invgridsize);
				this.shader.SetBySemantic("AVERAGEPOSITIONTEXTURE", positionTarget.ShaderView);
				this.shader.SetBySemantic("RWPOTENTIALTEXTURE", volumeTarget.UnorderedView);

				this.shader.SetBySemantic("POTENTIAL", this.potential.Value);
				this.shader.ApplyPass(context, 0);

				context.Context.Dispatch((volumeTarget.Width + 3) / 4, (volumeTarget.Height + 3) / 4, (volumeTarget.Depth + 3) / 4);
				context.CleanUpCS();

			}
			this.updated = true;
		}
		#endregion
		#region Disposable
		/// <summary>
		/// Releases all three textures and nulls them, so DistanceVolume returns null afterwards.
		/// </summary>
		public void Dispose()
		{
			if (this.Container != null)
			{
				this.Container.Context.OnBeginFrame -= new EventHandler(Context_OnBeginFrame);
			}
			if (this.arrayTarget != null)
			{
				this.arrayTarget.Dispose();
				this.arrayTarget = null;
			}
			if (this.volumeTarget != null)
			{
				this.volumeTarget.Dispose();
				this.volumeTarget = null;
			}
			if (this.positionTarget != null)
			{
				this.positionTarget.Dispose();
				this.positionTarget = null;
			}
			
		}
		#endregion

		public IDxTexture3D DistanceVolume
		{
			get
			{
				return this.volumeTarget;
			}
		}
	}

}

/*
 * Draws animated skinned geometry from a connected IAnimatedSkinnedGeometry with a deferred
 * material, and in the textured variant also binds a texture from a connected IResourceObject.
 * Sub-object connect and disconnect events store or clear the sources. DoUpdate rebuilds the input
 * layout when the geometry object changes and refreshes the bone matrix buffer; DrawGeometry then
 * draws each subset with its skinning data. CanRender depends only on the skinned geometry source
 * being connected.
 */
namespace EvveTo.Nodes.Materials
{
	using System.ComponentModel.Composition;

	using FeralTic.DX11;
	using FeralTic.DX11.Geometry;
	using FeralTic.DX11.Resources;

	using SeldaVik.API;
	using SeldaVik.API.DX11;
	using SeldaVik.Nodes.DX11.SceneGraph;
	using SeldaVik.DX11.Interfaces;
	using SeldaVik.DX11.SceneGraph;

	using SeldaVik.Core.DX11.Interfaces;

	using SharpDX;
	using SharpDX.Direct3D;
	using SharpDX.Direct3D11;
	using SharpDX.DXGI;
	
	[SceneGraphNode(
			Name = "RenderSkinned",
			Category = "Materials",
			SubCategory = "Deffered",
			SystemName = "flt.dx11.sg.dmat.skinnedrender")]
	public class SkinnedMaterialNode : AbstractMaterialNode
	{
		private DefferedMaterialPreset material;

		/// <summary>
		/// Set and cleared by the connect events; currentGeom is the last geometry object read from
		/// it and is used to detect a change.
		/// </summary>
		private IAnimatedSkinnedGeometry skinnedGeometryFactory;
		private ISkinnedGeometry currentGeom;
		
		protected override string EffectName
		{
			get
			{
				return "deffered.materials.RenderSkinned";
			}
		}
		protected override bool NeedGeometry
		{
			get
			{
				// Geometry comes from skinnedGeometryFactory instead.
				return false;
			}
		}
		protected override bool AutoSelectTechnique
		{
			get
			{
				return true;
			}
		}
		protected override void OnInitialize()
		{
			this.Container.AddHandler<IAnimatedSkinnedGeometry>(false);
			this.Container.Sink.SubObjectConnected += this.Sink_SubObjectConnected;
			this.Container.Sink.SubObjectDisconnected += this.Sink_SubObjectDisconnected;
			this.material = new DefferedMaterialPreset(Container);
		}
		
		/// <summary>
		/// Only the geometry source is cleared here; currentGeom and layout keep their values.
		/// </summary>
		void Sink_SubObjectDisconnected(object instance)
		{
			if (instance is IAnimatedSkinnedGeometry)
			{
				this.skinnedGeometryFactory = null;
			}
		}

		void Sink_SubObjectConnected(object instance)
		{
			if (instance is IAnimatedSkinnedGeometry)
			{
				this.skinnedGeometryFactory = (IAnimatedSkinnedGeometry)instance;
			}
		}
		protected override bool CanRender
		{
			get
			{
				return this.skinnedGeometryFactory != null;
			}
		}

		/// <summary>
		/// Applies the deferred material values to the effect instance before drawing.
		/// </summary>
		protected override void PrepareRender()
		{
			this.material.Apply(this.instance);
		}
		protected override void DoUpdate(
			IRenderObject parent,
			SceneGraphSettings settings)
		{
			if (this.skinnedGeometryFactory != null)
			{
				var u = this.skinnedGeometryFactory.Geometry;
				// The layout depends on the pass 0 signature and the geometry's input elements, so
				// it is rebuilt only when the geometry object changes. The same object across
				// frames keeps the layout, and a null geometry leaves it null so DrawGeometry
				// returns early.
				if (u != this.currentGeom)
				{
					if (this.layout != null)
					{
						this.layout.Dispose();
						this.layout = null;
					}
					if (u != null)
					{
						this.layout = new InputLayout(
							this.RenderDevice,
							this.instance.GetPass(0).Description.Signature,
							u.InputElements);
					}
				}
				// Stored even when null, so the next non-null geometry counts as a change.
				this.currentGeom = u;
			}
			// Bone matrices are refreshed on every update while geometry exists.
			if (this.currentGeom != null)
			{
				this.skinnedGeometryFactory.UpdateBoneMatrixBuffer(settings.RenderContext);
			}
		}

		public override void DrawGeometry(
			Matrix world)
		{
			// A null layout means no geometry has been seen yet or the last one was null.
			if (this.layout == null)
			{
				return;
			}
			
			settings.RenderContext.ClearPipelineStages();
			settings.ApplyWorldMatrix(world, false);
			this.settings.UpdateWorldMatrices(this.instance, this.cache);

			// One draw per subset; DRAWINDEX and the skinning values are set before each ApplyPass
			// so the pass sees this subset's index.
			for (int i = 0; i < this.currentGeom.SubsetCount; i++)
			{
				this.instance.SetBySemantic("DRAWINDEX", i);
				this.instance.SetByName("SkinningMatrices", this.skinnedGeometryFactory.AnimationTransforms);
				this.instance.SetByName("SkinningIndices", this.currentGeom.BoneLookupTable);
				this.instance.SetByName("BindPose", this.currentGeom.BindPose);
				this.instance.ApplyPass(this.RenderContext, 0);
				this.currentGeom.AttachAndDraw(settings.RenderContext, this.layout, i);
			}
		}

	}

	[SceneGraphNode(
			Name = "RenderSkinned",
			Category = "Materials",
			SubCategory = "Deffered.Textured",
			SystemName = "flt.dx11.sg.dmat.skinnedrendertex")]
	public class SkinnedMaterialTexNode : AbstractMaterialNode
	{
		private DefferedMaterialPreset material;


		private IAnimatedSkinnedGeometry skinnedGeometryFactory;
		private ISkinnedGeometry currentGeom;

		/// <summary>
		/// Optional texture source; it is bound in DrawGeometry only while it is connected.
		/// </summary>
		private IResourceObject resource = null;

		protected override string EffectName
		{
			get
			{
				return "deffered.materials.RenderSkinnedTextured";
			}
		}
		
		protected override bool NeedGeometry
		{
			get
			{
				return false;
			}
		}
		protected override bool AutoSelectTechnique
		{
			get
			{
				return true;
			}
		}
		protected override void OnInitialize()
		{
			this.Container.AddHandler<IAnimatedSkinnedGeometry>(false);
			this.Container.AddHandler<IResourceObject>(false);
			this.Container.Sink.SubObjectConnected += this.Sink_SubObjectConnected;
			this.Container.Sink.SubObjectDisconnected += this.Sink_SubObjectDisconnected;
			this.material = new DefferedMaterialPreset(Container);
		}

		void Sink_SubObjectDisconnected(object instance)
		{
			if (instance is IAnimatedSkinnedGeometry)
			{
				this.skinnedGeometryFactory = null;
			}
			// Separate checks, so one object that is both a geometry and a resource source clears
			// both.
			if (instance is IResourceObject)
			{
				this.resource = null;
			}
		}

		void Sink_SubObjectConnected(object instance)
		{
			if (instance is IAnimatedSkinnedGeometry)
			{
				this.skinnedGeometryFactory = (IAnimatedSkinnedGeometry)instance;
			}
			if (instance is IResourceObject)
			{
				this.resource = (IResourceObject)instance;
			}
		}
		protected override bool CanRender
		{
			get
			{
				return this.skinnedGeometryFactory != null;
			}
		}

		protected override void PrepareRender()
		{
			this.material.Apply(this.instance);
		}
		protected override void DoUpdate(
			IRenderObject parent,
			SceneGraphSettings settings)
		{
			// The resource is updated before drawing so its shader view is current for this frame.
			if (this.resource != null)
			{
				this.resource.Update(parent, settings);
			}

			if (this.skinnedGeometryFactory != null)
			{
				var u = this.skinnedGeometryFactory.Geometry;
				// The layout is rebuilt only when the geometry object changes, as in
				// SkinnedMaterialNode.
				if (u != this.currentGeom)
				{
					if (this.layout != null)
					{
						this.layout.Dispose();
						this.layout = null;
					}
					if (u != null)
					{
						this.layout = new InputLayout(
							this.RenderDevice,
							this.instance.GetPass(0).Description.Signature,
							u.InputElements);
					}
				}
				this.currentGeom = u;
			}
			// Bone matrices are refreshed on every update while geometry exists.
			if (this.currentGeom != null)
			{
				this.skinnedGeometryFactory.UpdateBoneMatrixBuffer(settings.RenderContext);
			}
		}

		public override void DrawGeometry(
			Matrix world)
		{
			if (this.layout == null)
			{
				return;
			}

			settings.RenderContext.ClearPipelineStages();
			settings.ApplyWorldMatrix(world, false);
			this.settings.UpdateWorldMatrices(this.instance, this.cache);

			// Each subset is drawn with its own DRAWINDEX, and the pass is applied after all
			// values are set.
			for (int i = 0; i < this.currentGeom.SubsetCount; i++)
			{
				this.instance.SetBySemantic("DRAWINDEX", i);
				this.instance.SetByName("SkinningMatrices", this.skinnedGeometryFactory.AnimationTransforms);
				this.instance.SetByName("SkinningIndices", this.currentGeom.BoneLookupTable);
				this.instance.SetByName("BindPose", this.currentGeom.BindPose);
				// InputTexture is set only while a resource is connected.
				if (this.resource != null)
				{
					this.instance.SetByName("InputTexture", this.resource.Resource.ShaderView);
				}
				this.instance.ApplyPass(this.RenderContext, 0);
				this.currentGeom.AttachAndDraw(settings.RenderContext, this.layout, i);
			}
		}

	}
}

/*
 * Registers the program's node classes with an Autofac container so the container can build them
 * and supply their constructor dependencies. Load runs when this module is added to a
 * ContainerBuilder. Each call registers one concrete class as itself, so a caller resolves it by
 * that exact class rather than by an interface or base type. No lifetime is given, so Autofac's
 * default applies and every resolve returns a new instance.
 */
using Autofac;
using SeldaVik;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Library;
using SeldaVik.Core.SpreadFlow.RenderObject;
using SeldaVik.DX11.Nodes;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.SceneGraph.Nodes;
using SeldaVik.Nodes;
using SeldaVik.Nodes.Automaton;
using SeldaVik.Nodes.DX11;
using SeldaVik.Nodes.DX11.SceneGraph;
using SeldaVik.Nodes.DX11.SceneGraph.Csg;
using SeldaVik.Nodes.DX11.SceneGraph.Geometry.CPU;
using SeldaVik.Nodes.DX11.SceneGraph.Geometry.Generators;
using SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS;
using SeldaVik.Nodes.DX11.SceneGraph.Particles.Behaviours;
using SeldaVik.Nodes.DX11.SceneGraph.Resources;
using SeldaVik.Nodes.RootPatch;
using SeldaVik.Nodes.SceneGraph;
using SeldaVik.Patches.DX11;
using EvveTo.Nodes.Materials;
using EvveTo.Nodes.Deffered;
using EvveTo.Nodes.Misc;
using Autofac.Core;

namespace SeldaVik.App.Bootstrapper {
	/// <summary>
	/// Autofac calls Load when the module is registered with RegisterModule. Nothing else in this
	/// class keeps state.
	/// </summary>
	public class AppModule : Module
	{
		/// <summary>
		/// Every line registers a different closed type, so no registration overrides another. If
		/// the same type were registered twice, Autofac would treat the later registration as the
		/// default for it.
		/// </summary>
		protected override void Load( ContainerBuilder builder ) {
			builder.RegisterType<RenderWindowNode>();
			builder.RegisterType<SceneGraphNodeInstance>();
			builder.RegisterType<SceneGraphDefferedNode>();
			builder.RegisterType<GridGeneratorNode>();
			builder.RegisterType<InstancedBufferFunctionMaterialNode>();
			builder.RegisterType<GeometryStructuredBufferNode>();
			builder.RegisterType<FieldCSModifierNode>();
			// LibraryFunctionNode is generic, so each builder type argument makes a separate
			// closed type that needs its own line. A closed form with a builder not listed in this
			// method is not covered by these registrations.
			builder.RegisterType<LibraryFunctionNode<DisplaceFunctionBuilder>>();
			builder.RegisterType<LibraryFunctionNode<OperatorFunctionBuilder>>();
			builder.RegisterType<LibraryFunctionNode<TrianglePointBuilder>>();
			builder.RegisterType<SpecularizerNode>();
			builder.RegisterType<RandomLightArrayNode>();
			builder.RegisterType<SceneOnlyNode>();
			builder.RegisterType<LibraryFunctionNode<PixelMaterialBuilder>>();
			builder.RegisterType<TetraCSModifierNode>();
			builder.RegisterType<FXAANode>();
			builder.RegisterType<LibraryFunctionNode<TrianglePredicateBuilder>>();
			builder.RegisterType<DOFNode>();
			builder.RegisterType<BokehNode>();
			builder.RegisterType<FolderTexture>();
			builder.RegisterType<ToneMapNode>();
			builder.RegisterType<SolidOnlyNode>();
			builder.RegisterType<SpriteAddNode>();
			builder.RegisterType<ParticleSystemNode>();
			builder.RegisterType<RandomEmitterNode>();
			builder.RegisterType<FileTexture>();
			builder.RegisterType<RenderStateNode>();
			builder.RegisterType<AlphaLayerNode>();
			builder.RegisterType<CameraLookToSplitNode>();
			builder.RegisterType<GravityNode>();
			builder.RegisterType<LibraryFunctionNode<BenderFunctionBuilder>>();
			builder.RegisterType<ComputeLibraryBenderNode>();
			builder.RegisterType<PointLightNode>();
			builder.RegisterType<RaySphereNode>();
			builder.RegisterType<BrownianNode>();
			builder.RegisterType<AgeSizeCurveNode>();
			builder.RegisterType<ClipTextureNode>();
			// Two classes named GeometryEmitterNode exist in different namespaces that are both
			// imported above. Writing the full name here and again further down keeps the
			// reference from being ambiguous.
			builder.RegisterType<SeldaVik.Nodes.DX11.Particles.Behaviours.GeometryEmitterNode>();
			builder.RegisterType<IcoSpheredGeneratorNode>();
			builder.RegisterType<TransformerNode>();
			builder.RegisterType<TransformCollectorNode>();
			builder.RegisterType<ShrinkStarModifierNode>();
			builder.RegisterType<MorphOriginDelayNode>();
			builder.RegisterType<RenderStateBiasNode>();
			builder.RegisterType<RingCSModifierNode>();
			builder.RegisterType<TransformViewNode>();
			builder.RegisterType<SceneRenderObjectPatch>();
			builder.RegisterType<LayerOutputNode>();
			builder.RegisterType<MetaballNode>();
			builder.RegisterType<MarchingCubesGeneratorGeometry>();
			builder.RegisterType<PotentialFieldBuilderlNode>();
			// This is the second GeometryEmitterNode, from SeldaVik.DX11.Nodes. It is a separate
			// service from the particles-behaviour class of the same short name.
			builder.RegisterType<SeldaVik.DX11.Nodes.GeometryEmitterNode>();
			builder.RegisterType<SpriteMaterialNode>();
			builder.RegisterType<PlaneSplitNode>();
			builder.RegisterType<TextureEmitterNode>();
			builder.RegisterType<RandomSphereEmitterNode>();
			builder.RegisterType<TubeLineMaterialVelNode>();
			builder.RegisterType<TransformerSplitTranslationNode>();
			builder.RegisterType<PointLightFollowMeta>();
			builder.RegisterType<AttachPointLightNode>();
			builder.RegisterType<AttractorInitialNode>();
			builder.RegisterType<TextureTargetNode>();
			builder.RegisterType<NoiseForceNode>();
			builder.RegisterType<Text3dGenNode>();
			builder.RegisterType<SplitFaceCSModifierNode>();
			builder.RegisterType<SubdivideCenterNode>();
			builder.RegisterType<TriSizeCSModifierNode>();
			builder.RegisterType<DisplaceVetexLibModifierNode>();
			builder.RegisterType<SimpleMaterialNode>();
			builder.RegisterType<BoxNode>();
			builder.RegisterType<SplineSubMaterialNode>();
			builder.RegisterType<SubShaderScriptNode>();
			builder.RegisterType<TesselateSplineGeometryNode>();
			builder.RegisterType<ExtractSplineGeometry>();
			builder.RegisterType<LibraryFunctionNode<DisplaceInstanceBuilder>>();
			builder.RegisterType<SplineEmitterNode>();
			builder.RegisterType<LibraryFieldNode>();
			builder.RegisterType<LibraryFunctionNode<ForceFieldFunctionBuilder>>();
			builder.RegisterType<SPlineSubMaterialNode>();
			builder.RegisterType<SdfSubMaterialNode>();
			builder.RegisterType<PointLightTransformNode>();
			builder.RegisterType<TubeLineMaterialCSNode>();
			builder.RegisterType<ConnectionBuilderNode>();
			builder.RegisterType<RndSplineSegmentsNode>();
			// A node class added to TypeRegistry's name table also needs a line in this method
			// before it can be resolved by its class through this module.
			builder.RegisterType<FileAudioNodeMinim>();
		}
	}
}

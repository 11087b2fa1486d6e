/*
 * Maps string system names, which identify nodes, to the classes that implement them. The
 * constructor fills a private dictionary through Add, and the public methods only read it
 * afterwards. Contains tests for a name, while GetType and GetInfo look one up and throw
 * KeyNotFoundException when it is absent, so callers should check with Contains first. A name maps
 * to exactly one entry, but several names can share one class. The classes named here are the same
 * ones registered with the container in AppModule.
 */
using System;
using System.Collections.Generic;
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

namespace SeldaVik.App.Bootstrapper
{
	/// <summary>
	/// The table is complete once construction finishes. Add is private, so no outside code can add
	/// names later.
	/// </summary>
	public class TypeRegistry
	{
		/// <summary>
		/// One dictionary value: the class to create for a name, plus two extra fields carried
		/// along with it. Every entry in the constructor sets methodType to typeof(void) and
		/// methodInfo to the literal string "null". That is a four-character string, not a null
		/// reference, so a test such as methodInfo == null is false for all of them.
		/// </summary>
		public class NodeInfo
		{
			/// <summary>
			/// Public, writable field. The value stored here is what GetType returns for the name.
			/// </summary>
			public Type nodeType;
			public Type methodType;
			public string methodInfo;
		}

		/// <summary>
		/// Keyed by system name with the dictionary's default string comparer, which is ordinal and
		/// case-sensitive. So "flt.dx11.sg.generator.Grid" and "flt.dx11.sg.generator.grid" would
		/// be two different keys.
		/// </summary>
		Dictionary<string, NodeInfo> nodeList = new Dictionary<string, NodeInfo>();
		/// <summary>
		/// Stores through the indexer rather than Dictionary.Add, so a repeated systemname replaces
		/// the earlier entry instead of throwing, and the last call for a name wins. The methodInfo
		/// default of null only applies when a caller leaves that argument out, which the
		/// constructor never does.
		/// </summary>
		void Add(string systemname, Type nodeType, Type methodType, string methodInfo = null) {
			NodeInfo info = new NodeInfo() { nodeType = nodeType, methodType = methodType, methodInfo = methodInfo };
			nodeList[systemname] = info;
		}

		/// <summary>
		/// Names follow a dotted scheme. For LibraryFunctionNode&lt;T&gt; entries, the specific
		/// library function is part of the name itself. For example,
		/// "flt.sg.dispfunctioniqNoise.iqNoiseDisplace" and
		/// "flt.sg.dispfunctionnoisedelay.NoiseDelay" both yield
		/// LibraryFunctionNode&lt;DisplaceFunctionBuilder&gt;, so GetType returns the same class
		/// for both and only the name tells them apart.
		/// </summary>
		public TypeRegistry() {
			Add( "flt.root.dx11.window", typeof( RenderWindowNode ), typeof( void ), "null" );
			Add( "flt.root.dx11.scengraph", typeof( SceneGraphNodeInstance ), typeof( void ), "null" );
			Add( "flt.dx11.sg.deffered", typeof( SceneGraphDefferedNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.generator.Grid", typeof( GridGeneratorNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.dmat.ibufferfunc", typeof( InstancedBufferFunctionMaterialNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.geometry.structuredBuffer", typeof( GeometryStructuredBufferNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.csmod.field", typeof( FieldCSModifierNode ), typeof( void ), "null" );
			// This closed type is stored under this name and three more below: NoiseDelay,
			// NoiseDisplaceDelay and NoiseDelayX. A reverse lookup from class to name would
			// therefore be ambiguous.
			Add( "flt.sg.dispfunctioniqNoise.iqNoiseDisplace", typeof( LibraryFunctionNode<DisplaceFunctionBuilder> ), typeof( void ), "null" );
			Add( "flt.sg.operatorfunctionoperators.AbsGreater", typeof( LibraryFunctionNode<OperatorFunctionBuilder> ), typeof( void ), "null" );
			// The "::" is just part of the key. The dictionary never splits keys, so a lookup must
			// pass this whole string exactly.
			Add( "flt.sg.tripointCenter.TriPoint::TriDiagonal", typeof( LibraryFunctionNode<TrianglePointBuilder> ), typeof( void ), "null" );
			Add( "flt.dx11.sg.post.specul", typeof( SpecularizerNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.res.randomplarray", typeof( RandomLightArrayNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.sceneOnly", typeof( SceneOnlyNode ), typeof( void ), "null" );
			Add( "flt.sg.pixelmatfunctionDualNoise.NoiseDualAddAdd", typeof( LibraryFunctionNode<PixelMaterialBuilder> ), typeof( void ), "null" );
			Add( "flt.dx11.sg.csmod.tetra", typeof( TetraCSModifierNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.post.fxaa", typeof( FXAANode ), typeof( void ), "null" );
			// LibraryFunctionNode<TrianglePredicateBuilder> also backs CenterNoise and
			// GenerationEqual further down, giving three names for one class.
			Add( "flt.sg.tripredGenerationCenterPredicates.GenerationEqualOverY", typeof( LibraryFunctionNode<TrianglePredicateBuilder> ), typeof( void ), "null" );
			Add( "flt.dx11.sg.post.dof", typeof( DOFNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.post.bokeh", typeof( BokehNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.res.foldertexture", typeof( FolderTexture ), typeof( void ), "null" );
			Add( "flt.dx11.sg.post.tonemap", typeof( ToneMapNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.solidonly", typeof( SolidOnlyNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.fmat.sprites", typeof( SpriteAddNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.particles.system", typeof( ParticleSystemNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.particles.emit.random", typeof( RandomEmitterNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.res.filetexture", typeof( FileTexture ), typeof( void ), "null" );
			Add( "flt.dx11.sg.renderstate", typeof( RenderStateNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.post.alphalayer", typeof( AlphaLayerNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.looktosplitcamera", typeof( CameraLookToSplitNode ), typeof( void ), "null" );
			Add( "flt.sg.dispfunctionnoisedelay.NoiseDelay", typeof( LibraryFunctionNode<DisplaceFunctionBuilder> ), typeof( void ), "null" );
			Add( "flt.sg.operatorfunctionclamp.ClampAmount", typeof( LibraryFunctionNode<OperatorFunctionBuilder> ), typeof( void ), "null" );
			Add( "flt.dx11.sg.particles.fx.gravity", typeof( GravityNode ), typeof( void ), "null" );
			Add( "flt.sg.bendfunctionTwist.TwistY", typeof( LibraryFunctionNode<BenderFunctionBuilder> ), typeof( void ), "null" );
			Add( "flt.dx11.sg.csmod.bender", typeof( ComputeLibraryBenderNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.res.pointlight", typeof( PointLightNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.materials.raySphere", typeof( RaySphereNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.particles.fx.brownian", typeof( BrownianNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.particles.fx.agesizecurve", typeof( AgeSizeCurveNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.res.cliptexture", typeof( ClipTextureNode ), typeof( void ), "null" );
			// Two different GeometryEmitterNode classes get different names. This one is stored
			// under "flt.dx11.sg.particles.initial.geometry", and the SeldaVik.DX11.Nodes class is
			// stored under "flt.dx11.sg.particles.emit.geometry". The fully qualified type decides
			// which class each name yields.
			Add( "flt.dx11.sg.particles.initial.geometry", typeof( SeldaVik.Nodes.DX11.Particles.Behaviours.GeometryEmitterNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.generator.IcoSphere", typeof( IcoSpheredGeneratorNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.transform", typeof( TransformerNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.transformcollect", typeof( TransformCollectorNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.csmod.shrinkstar", typeof( ShrinkStarModifierNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.particles.fx.origindelay", typeof( MorphOriginDelayNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.renderstatebias", typeof( RenderStateBiasNode ), typeof( void ), "null" );
			Add( "flt.sg.pixelmatfunctioniqNoise.NoiseRough", typeof( LibraryFunctionNode<PixelMaterialBuilder> ), typeof( void ), "null" );
			Add( "flt.sg.tripredNoisePredicates.CenterNoise", typeof( LibraryFunctionNode<TrianglePredicateBuilder> ), typeof( void ), "null" );
			Add( "flt.sg.tripredGenerationPredicates.GenerationEqual", typeof( LibraryFunctionNode<TrianglePredicateBuilder> ), typeof( void ), "null" );
			Add( "flt.sg.dispfunctionNoiseDisplacedDelay.NoiseDisplaceDelay", typeof( LibraryFunctionNode<DisplaceFunctionBuilder> ), typeof( void ), "null" );
			Add( "flt.dx11.sg.csmod.ring", typeof( RingCSModifierNode ), typeof( void ), "null" );
			Add( "flt.sg.dispfunctionnoiseAxisDelay.NoiseDelayX", typeof( LibraryFunctionNode<DisplaceFunctionBuilder> ), typeof( void ), "null" );
			Add( "flt.dx11.sg.transformLayer", typeof( TransformViewNode ), typeof( void ), "null" );
			// Not every key starts with "flt.dx11" or "flt.sg". Lookups compare the whole string,
			// so prefixes such as "flt.root" here carry no grouping inside this class.
			Add( "flt.root.dx11.scenelayerPatch", typeof( SceneRenderObjectPatch ), typeof( void ), "null" );
			Add( "flt.dx11.sg.layeroutputsub", typeof( LayerOutputNode ), typeof( void ), "null" );
			Add( "flt.dx11.metaball", typeof( MetaballNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.csg.marchingcubes", typeof( MarchingCubesGeneratorGeometry ), typeof( void ), "null" );
			Add( "flt.dx11.potentialfield", typeof( PotentialFieldBuilderlNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.particles.emit.geometry", typeof( SeldaVik.DX11.Nodes.GeometryEmitterNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.dmat.sprite", typeof( SpriteMaterialNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.csmod.planesplit", typeof( PlaneSplitNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.particles.emit.texture", typeof( TextureEmitterNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.particles.emit.sphere", typeof( RandomSphereEmitterNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.dmat.tubevelocity", typeof( TubeLineMaterialVelNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.transformsplittranslate", typeof( TransformerSplitTranslationNode ), typeof( void ), "null" );
			Add( "flt.dx11.plmetaball", typeof( PointLightFollowMeta ), typeof( void ), "null" );
			Add( "flt.dx11.sg.pointlightattach", typeof( AttachPointLightNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.particles.fx.attractorinitial", typeof( AttractorInitialNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.particles.fx.texturetarget", typeof( TextureTargetNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.particles.fx.noiseforce", typeof( NoiseForceNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.generator.text3d", typeof( Text3dGenNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.csmod.splitface", typeof( SplitFaceCSModifierNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.csmod.sdc", typeof( SubdivideCenterNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.csmod.trisize", typeof( TriSizeCSModifierNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.csmod.displacelib", typeof( DisplaceVetexLibModifierNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.dmat.simple", typeof( SimpleMaterialNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.stdgeom.Box", typeof( BoxNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.spl.cs", typeof( SplineSubMaterialNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.scripts.subshader", typeof( SubShaderScriptNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.csg.splinegeometry", typeof( TesselateSplineGeometryNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.spline.extract", typeof( ExtractSplineGeometry ), typeof( void ), "null" );
			Add( "flt.sg.dispinstancefunctionScaleNoiseUp.ScaleNoiseInstanceUp", typeof( LibraryFunctionNode<DisplaceInstanceBuilder> ), typeof( void ), "null" );
			Add( "flt.dx11.sg.particles.emit.spline", typeof( SplineEmitterNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.particles.fx.funcfield", typeof( LibraryFieldNode ), typeof( void ), "null" );
			Add( "flt.sg.forcefunctionCurlNoises.CurlIqNoise", typeof( LibraryFunctionNode<ForceFieldFunctionBuilder> ), typeof( void ), "null" );
			Add( "flt.dx11.sg.dmat.splinesub", typeof( SPlineSubMaterialNode ), typeof( void ), "null" );
			Add( "flt.dx11.proceduralsdf", typeof( SdfSubMaterialNode ), typeof( void ), "null" );
			Add( "flt.dx11.pltransform", typeof( PointLightTransformNode ), typeof( void ), "null" );
			// This is the third name for LibraryFunctionNode<OperatorFunctionBuilder>, after
			// AbsGreater and ClampAmount.
			Add( "flt.sg.operatorfunctionoperators.Absolute", typeof( LibraryFunctionNode<OperatorFunctionBuilder> ), typeof( void ), "null" );
			Add( "flt.dx11.sg.dmat.tubelinecs", typeof( TubeLineMaterialCSNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.geom.connectionbuilder", typeof( ConnectionBuilderNode ), typeof( void ), "null" );
			Add( "flt.dx11.sg.geom.splinesegments", typeof( RndSplineSegmentsNode ), typeof( void ), "null" );
			// This last entry uses the "flt.automaton" prefix. Nothing here enforces a prefix, so
			// any string is accepted as a key.
			Add( "flt.automaton.bassminim.audiofile", typeof( FileAudioNodeMinim ), typeof( void ), "null" );

		}

		/// <summary>
		/// The only lookup that does not throw for an unknown name. A null systemname still throws
		/// ArgumentNullException from the dictionary, as it does in GetType and GetInfo.
		/// </summary>
		public bool Contains(string systemname)
		{
			return nodeList.ContainsKey(systemname);
		}
		/// <summary>
		/// Returns only nodeType. For example, "flt.dx11.sg.stdgeom.Box" gives typeof(BoxNode), and
		/// an unknown name throws KeyNotFoundException. This is an overload beside
		/// object.GetType(), so calling GetType() with no argument still returns
		/// typeof(TypeRegistry).
		/// </summary>
		public Type GetType(string systemname)
		{
			return nodeList[systemname].nodeType;
		}

		/// <summary>
		/// Returns the stored NodeInfo object itself, not a copy. Its fields are public and
		/// writable, so a caller that changes them also changes what later GetType and GetInfo
		/// calls return for that name.
		/// </summary>
		public NodeInfo GetInfo(string systemname)
		{
			return nodeList[systemname];
		}
	}
}

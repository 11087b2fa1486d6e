/*
 * Builds a fixed lookup table from string system names to the types that implement graph nodes,
 * and for some names also a library type and a member name on it. The constructor fills a private
 * dictionary through Add, and afterwards the table is only read through Contains, GetType and
 * GetInfo. Nothing is added after construction, so every name a caller can resolve is one of the
 * literal keys listed in the constructor. GetType and GetInfo index the dictionary directly, so
 * callers are expected to check Contains first.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core.Nodes.Automaton;
using SeldaVik.Library.Animation;
using SeldaVik.Nodes.Automaton;
using SeldaVik.Nodes.Automaton.Generic;
using SeldaVik.Runtime.Graph;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Core.SpreadFlow.RenderObject;
using SeldaVik.DX11.Nodes;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.SceneGraph.Nodes;
using SeldaVik.Nodes.Root.Generic;
using SeldaVik.Library.Graphics.Direct3D11;
using SeldaVik.Nodes.DX11;
using SeldaVik.Nodes.DX11.SceneGraph;
using SeldaVik.Nodes.DX11.SceneGraph.Geometry.CPU;
using SeldaVik.Nodes.DX11.SceneGraph.Geometry.Generators;
using SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS;
using SeldaVik.Nodes.DX11.SceneGraph.Particles.Behaviours;
using SeldaVik.Nodes.DX11.SceneGraph.Resources;
using SeldaVik.Nodes.DX11.SceneGraph.Resources.Upcasts;
using SeldaVik.Nodes.SceneGraph;
using SeldaVik.Patches.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Library;
using SeldaVik.Library.Collections;
using SeldaVik.Library.Graphics.Direct2D;
using SeldaVik.Library.Graphics.Direct2D.RenderItems;
using SeldaVik.Library.Maths;
using SeldaVik.Library.Strings;
using SeldaVik.Nodes.RootPatch;
using EvveTo.Nodes.Materials;
using EvveTo.Nodes.Deffered;
using EvveTo.Nodes.Misc;

namespace SeldaVik.App.Bootstrapper
{
    /// <summary>
    /// Registry consulted by name: a node's system name selects the CLR type to build and, for
    /// operator-style nodes, which library type and member that node wraps.
    /// </summary>
    public class TypeRegistry
    {
        /// <summary>
        /// Record stored per system name. It is a class, so each lookup hands out the same shared
        /// instance rather than a copy.
        /// </summary>
        public class NodeInfo
        {
            /// <summary>
            /// Type of the node itself. In the shown entries this is sometimes an open generic
            /// definition such as RootOutputGenericNode&lt;&gt;, which cannot be instantiated until
            /// its type argument is supplied.
            /// </summary>
            public Type nodeType;
            /// <summary>
            /// Library type whose member the node exposes. Entries that wrap no library member
            /// store typeof(void) here.
            /// </summary>
            public Type methodType;
            /// <summary>
            /// Member name looked up on methodType, for example "ApplyEffects" on EffectProcessor.
            /// Entries without a member store the four-character text "null", not a null reference,
            /// so a test for a null reference does not match them.
            /// </summary>
            public string methodInfo;
        }

        /// <summary>
        /// Keyed by system name with the default string comparer, which is ordinal and
        /// case-sensitive. For example, "flt.dx11.sg.generator.Grid" and
        /// "flt.dx11.sg.generator.grid" are different keys.
        /// </summary>
        private Dictionary<String, NodeInfo> nodeList = new Dictionary<string, NodeInfo>();

        /// <summary>
        /// Registers one name. methodInfo defaults to a null reference, but every call in the
        /// constructor passes a value explicitly.
        /// </summary>
        private void Add(String systemname, Type nodeType, Type methodType, String methodInfo = null)
        {
            // A fresh NodeInfo is built for each name, so two names that share a node type still
            // get separate records.
            var nodeinfo = new NodeInfo() { nodeType = nodeType, methodType = methodType, methodInfo  =methodInfo };
            // Assigning through the indexer, rather than calling Dictionary.Add, means a repeated
            // name silently replaces the earlier record instead of throwing. The last registration
            // of a name wins, and a null name throws ArgumentNullException.
            nodeList[systemname] = nodeinfo;
        }

        /// <summary>
        /// Populates the whole table. Entries fall into three kinds: plain nodes that carry
        /// typeof(void) and "null"; RootFunctionOperatorNode or RootStatefulOperatorNode&lt;&gt;
        /// entries that pair a library type with a member name; and LibraryFunctionNode&lt;T&gt;
        /// entries whose builder type is fixed but whose specific function is identified only by
        /// the key text.
        /// </summary>
        public TypeRegistry()
        {
            // Plain node entry. FileAudioNodeMinim is the only type stored, and the method fields
            // hold the typeof(void) and "null" placeholders.
            Add("flt.automaton.bassminim.audiofile", typeof(FileAudioNodeMinim),typeof(void),"null");
            // Operator entry. The generic RootFunctionOperatorNode is configured by the pair
            // (EffectProcessor, "ApplyEffects"), so the same node type serves many keys and only
            // these two fields tell them apart.
            Add("flt.library.graphics.direct3d11.renderers.effectProcessor.operator.root", typeof(RootFunctionOperatorNode),typeof(EffectProcessor),"ApplyEffects");
            Add("flt.library.graphics.direct3d11.compositing.vignetteunit.operator.root",typeof(RootFunctionOperatorNode),typeof(VignetteUnit),"Apply");
            Add("flt.root.dx11.switch",typeof(SwitchTextureNode),typeof(void),"null");
            Add("flt.root.dx11.window",typeof(RenderWindowNode),typeof(void),"null");
            Add("flt.library.graphics.direct3d11.compositing.simplemixer.operator.root",typeof(RootFunctionOperatorNode),typeof(SimpleMixer),"Apply");
            Add("flt.library.graphics.direct3d11.compositing.generators.iqnoise.operator.root",typeof(RootFunctionOperatorNode),typeof(iqNoise),"Apply");
            Add("flt.root.dx11.filetextureasync",typeof(FileTextureAsyncNode),typeof(void),"null");
            Add("flt.root.dx11.scengraph",typeof(SceneGraphNodeInstance),typeof(void),"null");
            Add("flt.dx11.sg.deffered",typeof(SceneGraphDefferedNode),typeof(void),"null");
            Add("flt.dx11.sg.dmat.ibufferfunc",typeof(InstancedBufferFunctionMaterialNode),typeof(void),"null");
            Add("flt.dx11.sg.geometry.structuredBuffer",typeof(GeometryStructuredBufferNode),typeof(void),"null");
            Add("flt.dx11.sg.solidonly",typeof(SolidOnlyNode),typeof(void),"null");
            // The namespace is written out so that this exact ParticleSystemNode is registered
            // whatever other namespaces the file imports.
            Add("flt.dx11.sg.particles.system",typeof(SeldaVik.DX11.Nodes.ParticleSystemNode),typeof(void),"null");
            Add("flt.dx11.sg.particles.emit.random",typeof(RandomEmitterNode),typeof(void),"null");
            Add("flt.dx11.sg.post.alphapass",typeof(AlphaPassNode),typeof(void),"null");
            Add("flt.dx11.sg.alphaonly",typeof(AlphaOnlyNode),typeof(void),"null");
            Add("flt.dx11.sg.renderstatebias",typeof(RenderStateBiasNode),typeof(void),"null");
            Add("flt.dx11.sg.transformcollect",typeof(TransformCollectorNode),typeof(void),"null");
            // Qualified in the same way so that the TransformerNode from the DX11 scene-graph
            // namespace is the one registered.
            Add("flt.dx11.sg.transform",typeof(SeldaVik.Nodes.DX11.SceneGraph.TransformerNode),typeof(void),"null");
            Add("flt.dx11.sg.csmod.displacelib",typeof(DisplaceVetexLibModifierNode),typeof(void),"null");
            Add("flt.sg.dispfunctioniqNoise.iqNoiseDisplace",typeof(LibraryFunctionNode<DisplaceFunctionBuilder>),typeof(void),"null");
            Add("flt.dx11.sg.generator.Grid",typeof(GridGeneratorNode),typeof(void),"null");
            Add("flt.dx11.sg.post.tonemap",typeof(ToneMapNode),typeof(void),"null");
            Add("flt.dx11.sg.post.fog",typeof(FogNode),typeof(void),"null");
            Add("flt.dx11.sg.dmat.spritearray",typeof(SpriteMaterialArrayNode),typeof(void),"null");
            Add("flt.dx11.sg.res.filetexture",typeof(FileTexture),typeof(void),"null");
            Add("flt.dx11.sg.dmat.tubevelocity",typeof(TubeLineMaterialVelNode),typeof(void),"null");
            Add("flt.dx11.sg.post.fxaa",typeof(FXAANode),typeof(void),"null");
            Add("flt.dx11.sg.particles.fx.gravity",typeof(GravityNode),typeof(void),"null");
            Add("flt.dx11.sg.particles.coll.plane",typeof(PlaneColliderNode),typeof(void),"null");
            Add("flt.dx11.sg.generator.IcoSphere",typeof(IcoSpheredGeneratorNode),typeof(void),"null");
            Add("flt.sg.pixelmatfunctioniqNoise.NoiseLuma",typeof(LibraryFunctionNode<PixelMaterialBuilder>),typeof(void),"null");
            Add("flt.dx11.sg.csmod.tetra",typeof(TetraCSModifierNode),typeof(void),"null");
            Add("flt.sg.operatorfunctionoperators.AbsGreater",typeof(LibraryFunctionNode<OperatorFunctionBuilder>),typeof(void),"null");
            Add("flt.dx11.sg.dmat.sprite",typeof(SpriteMaterialNode),typeof(void),"null");
            Add("flt.dx11.sg.particles.emit.geometry",typeof(GeometryEmitterNode),typeof(void),"null");
            Add("flt.dx11.sg.particles.fx.sizejitter",typeof(SizeJitterNode),typeof(void),"null");
            Add("flt.sg.forcefunctionCurlNoises.CurlIqNoise",typeof(LibraryFunctionNode<ForceFieldFunctionBuilder>),typeof(void),"null");
            Add("flt.dx11.sg.particles.fx.funcfield",typeof(LibraryFieldNode),typeof(void),"null");
            Add("flt.dx11.sg.particles.emit.texture",typeof(TextureEmitterNode),typeof(void),"null");
            Add("flt.dx11.sg.lookatcamera",typeof(CameraLookAtNode),typeof(void),"null");
            Add("flt.dx11.sg.particles.emit.tessgeometry",typeof(TesselatedGeometryEmitterNode),typeof(void),"null");
            Add("flt.dx11.sg.fmat.sprites",typeof(SpriteAddNode),typeof(void),"null");
            Add("flt.dx11.sg.statebinder",typeof(StateBinderNode),typeof(void),"null");
            Add("flt.dx11.sg.lookuptable.zsort",typeof(ZSort),typeof(void),"null");
            Add("flt.dx11.sg.fmat.spritesarray",typeof(SpriteArrayNode),typeof(void),"null");
            Add("flt.dx11.sg.particles.emit.sphere",typeof(RandomSphereEmitterNode),typeof(void),"null");
            Add("flt.dx11.sg.fmat.segmentsDrawer",typeof(TesselatedSegmentsNode),typeof(void),"null");
            Add("flt.dx11.sg.csmod.vweightlib",typeof(BuildVertexWeightModifierNode),typeof(void),"null");
            Add("flt.sg.dispfunctionConstant.Constant",typeof(LibraryFunctionNode<DisplaceFunctionBuilder>),typeof(void),"null");
            Add("flt.dx11.sg.dmat.tubelinecs",typeof(TubeLineMaterialCSNode),typeof(void),"null");
            Add("flt.dx11.sg.csmod.faceweight",typeof(FaceWeightModifierNode),typeof(void),"null");
            Add("flt.dx11.sg.transformLayer",typeof(TransformViewNode),typeof(void),"null");
            Add("flt.dx11.sg.res.randomplarray",typeof(RandomLightArrayNode),typeof(void),"null");
            Add("flt.dx11.sg.post.specul",typeof(SpecularizerNode),typeof(void),"null");
            Add("flt.dx11.sg.res.palette4",typeof(ColorPaletteNode4),typeof(void),"null");
            Add("flt.sg.operatorfunctionclamp.AbsClamp",typeof(LibraryFunctionNode<OperatorFunctionBuilder>),typeof(void),"null");
            Add("flt.dx11.sg.looktocamera",typeof(CameraLookToNode),typeof(void),"null");
            Add("flt.sg.operatorfunctionclampthr.ClampToZero",typeof(LibraryFunctionNode<OperatorFunctionBuilder>),typeof(void),"null");
            Add("flt.dx11.sg.particles.coll.sphere",typeof(SphereColliderNode),typeof(void),"null");
            Add("flt.dx11.sg.post.dof",typeof(DOFNode),typeof(void),"null");
            Add("flt.dx11.sg.post.bokeh",typeof(BokehNode),typeof(void),"null");
            Add("flt.dx11.sg.res.foldertexture",typeof(FolderTexture),typeof(void),"null");
            Add("flt.dx11.sg.fmat.wirechannel",typeof(WireChannelNode),typeof(void),"null");
            Add("flt.dx11.sg.csmod.field",typeof(FieldCSModifierNode),typeof(void),"null");
            Add("flt.sg.operatorfunctionoperators.Absolute",typeof(LibraryFunctionNode<OperatorFunctionBuilder>),typeof(void),"null");
            Add("flt.dx11.sg.particles.fx.colorizepalette",typeof(ColorizePaletteNode),typeof(void),"null");
            Add("flt.dx11.sg.particles.fx.agesizecurve",typeof(AgeSizeCurveNode),typeof(void),"null");
            Add("flt.dx11.sg.res.cliptexture",typeof(ClipTextureNode),typeof(void),"null");
            Add("flt.root.dx11.scenelayerPatch",typeof(SceneRenderObjectPatch),typeof(void),"null");
            Add("flt.dx11.sg.layeroutputsub",typeof(LayerOutputNode),typeof(void),"null");
            Add("flt.dx11.sg.csmod.ring",typeof(RingCSModifierNode),typeof(void),"null");
            // The key contains "::" as part of its text. Lookups must match it character for
            // character, because no parsing of the name happens here.
            Add("flt.sg.tripointCenter.TriPoint::TriDiagonal",typeof(LibraryFunctionNode<TrianglePointBuilder>),typeof(void),"null");
            Add("flt.dx11.sg.forward",typeof(SceneGraphForwardNode),typeof(void),"null");
            Add("flt.dx11.sg.res.inlet",typeof(InletResourceNode),typeof(void),"null");
            Add("flt.dx11.sg.cameraspace",typeof(CameraSpaceNode),typeof(void),"null");
            Add("flt.dx11.sg.fmat.constant",typeof(ConstantDrawerNode),typeof(void),"null");
            Add("flt.dx11.sg.stdgeom.Quad",typeof(QuadNode),typeof(void),"null");
            Add("flt.sg.forcefunctionCurlNoises.CurlSimplexNoise",typeof(LibraryFunctionNode<ForceFieldFunctionBuilder>),typeof(void),"null");
            Add("flt.dx11.sg.res.discdescriptor",typeof(DiscDescriptorNode),typeof(void),"null");
            Add("flt.dx11.sg.2dcamera",typeof(Camera2dNode),typeof(void),"null");
            Add("flt.dx11.sg.fmat.discrenderer",typeof(DiscRendererNode),typeof(void),"null");
            Add("flt.automaton.rootpatch",typeof(RootSubPatchNodeInstance),typeof(void),"null");
            // Registers the member name "Enabled" on Direct2DRenderer. The table stores only the
            // name, so whatever kind of member this is, it must be resolved by the code that reads
            // methodInfo.
            Add("flt.library.graphics.direct2d.layers.d2dcontext.operator.root",typeof(RootFunctionOperatorNode),typeof(Direct2DRenderer),"Enabled");
            Add("flt.library.graphics.direct3d11.renderers.textureRenderer.operator.root",typeof(RootFunctionOperatorNode),typeof(TextureRenderer),"RenderToTexture");
            // ShapeDrawer backs three keys, DrawTextLayout here and FillRectangle and
            // DrawRectangle further down, each one differing only in methodInfo.
            Add("flt.library.graphics.direct2d.draw.textlayout.operator.root",typeof(RootFunctionOperatorNode),typeof(ShapeDrawer),"DrawTextLayout");
            // Constructors is also shared: TextLayout here and TextFormat on the next line, both
            // wrapped by the same operator node type.
            Add("flt.library.directwrite.createtextlayout.operator.root",typeof(RootFunctionOperatorNode),typeof(Constructors),"TextLayout");
            Add("flt.library.directwrite.createtexformat.operator.root",typeof(RootFunctionOperatorNode),typeof(Constructors),"TextFormat");
            // Stores the open generic definition RootOutputGenericNode<>. A consumer must close
            // it, for example with Type.MakeGenericType, before creating an instance.
            Add("flt.root.generic.output",typeof(RootOutputGenericNode<>),typeof(void),"null");
            Add("flt.library.maths.vectors.xy.join.operator.root",typeof(RootFunctionOperatorNode),typeof(VectorsJoin),"Vector2dJoin");
            Add("flt.library.graphics.direct2d.renderitem.transform.operator.root",typeof(RootFunctionOperatorNode),typeof(TransformItems),"Apply");
            Add("flt.library.graphics.direct2d.matrix3x2.translate.operator.root",typeof(RootFunctionOperatorNode),typeof(Matrix3x2Functions),"Translate");
            Add("flt.library.graphics.direct2d.renderitem.group.operator.root",typeof(RootFunctionOperatorNode),typeof(CombineLayer),"Group");
            Add("flt.library.base.string.substring.operator.root",typeof(RootFunctionOperatorNode),typeof(StringFunctions),"Substring");
            Add("flt.library.graphics.direct2d.fill.rectangle.operator.root",typeof(RootFunctionOperatorNode),typeof(ShapeDrawer),"FillRectangle");
            Add("flt.library.graphics.direct2d.draw.rectangle.operator.root",typeof(RootFunctionOperatorNode),typeof(ShapeDrawer),"DrawRectangle");
            Add("flt.library.maths.rectangle.join.operator.root",typeof(RootFunctionOperatorNode),typeof(Rectangles),"JoinRectangle");
            // This is the only operator entry whose node type is generic.
            // RootStatefulOperatorNode<> is open, and it is paired with FloatTimeAnimations and
            // "LFO".
            Add("flt.library.base.animation.lfo.operator.root",typeof(RootStatefulOperatorNode<>),typeof(FloatTimeAnimations),"LFO");
            Add("flt.library.graphics.direct2d.solidcolorbrush.operator.root",typeof(RootFunctionOperatorNode),typeof(SolidBrush),"MakeSolid");
            // Another open generic definition, SwitchGenericNode<>, with no library member
            // attached.
            Add("flt.root.generic.switch",typeof(SwitchGenericNode<>),typeof(void),"null");
            Add("flt.dx11.sg.post.hbao",typeof(HBAONode),typeof(void),"null");
            Add("flt.dx11.sg.post.lightproc",typeof(LightEngineNode),typeof(void),"null");
            Add("flt.dx11.sg.res.pointlight",typeof(PointLightNode),typeof(void),"null");
            Add("flt.dx11.sg.post.fognoise",typeof(FogNoiseNode),typeof(void),"null");
            Add("flt.dx11.sg.post.scatter",typeof(ScatterNode),typeof(void),"null");
            Add("flt.dx11.sg.csmod.tetraunfold",typeof(TetraUnfoldModifierNode),typeof(void),"null");
            Add("flt.sg.tripredGenerationPredicates.GenerationEqual",typeof(LibraryFunctionNode<TrianglePredicateBuilder>),typeof(void),"null");
            Add("flt.dx11.sg.renderstate",typeof(RenderStateNode),typeof(void),"null");
            Add("flt.dx11.sg.csmod.shrinkstar",typeof(ShrinkStarModifierNode),typeof(void),"null");
            Add("flt.sg.pixelmatfunctionNoiseGreater.NoiseThreashold",typeof(LibraryFunctionNode<PixelMaterialBuilder>),typeof(void),"null");
            Add("flt.dx11.sg.particles.fx.damping",typeof(VelocityDampNode),typeof(void),"null");
            Add("flt.dx11.sg.csmod.splitface",typeof(SplitFaceCSModifierNode),typeof(void),"null");
            Add("flt.sg.dispfunctionnoiseAxisDelay.NoiseDelayX",typeof(LibraryFunctionNode<DisplaceFunctionBuilder>),typeof(void),"null");
            Add("flt.dx11.sg.spl.cs",typeof(SplineSubMaterialNode),typeof(void),"null");
            Add("flt.dx11.sg.dmat.spline",typeof(SPlineMaterialNode),typeof(void),"null");
            Add("flt.dx11.sg.scripts.subshader",typeof(SubShaderScriptNode),typeof(void),"null");
            Add("flt.dx11.sg.particles.fx.noiseforce",typeof(NoiseForceNode),typeof(void),"null");
            Add("flt.dx11.sg.dmat.splinesub",typeof(SPlineSubMaterialNode),typeof(void),"null");
            Add("flt.dx11.sg.dmat.spritenormalmap",typeof(SpriteNormalMapNode),typeof(void),"null");
            Add("flt.dx11.sg.res.upcastnormal",typeof(NormalMap),typeof(void),"null");
            Add("flt.dx11.sg.particles.fx.brownian",typeof(BrownianNode),typeof(void),"null");
            Add("flt.dx11.sg.res.palette",typeof(ColorPaletteNode),typeof(void),"null");
            Add("flt.dx11.sg.fluid3dnoiseemit",typeof(NoiseEmitterFluid3d),typeof(void),"null");
            Add("flt.dx11.sg.csg.marchingcubes",typeof(MarchingCubesGeneratorGeometry),typeof(void),"null");
            Add("flt.dx11.sg.res.texturefluid3dsdf",typeof(FluidSolver3dSdfTexture),typeof(void),"null");
            Add("flt.sg.pixelmatfunctioniqNoise.NoiseRough",typeof(LibraryFunctionNode<PixelMaterialBuilder>),typeof(void),"null");
            Add("flt.dx11.sg.res.fluid3d",typeof(FluidSolver3dNode),typeof(void),"null");
            Add("flt.dx11.sg.generator.Cylinder",typeof(CylinderGeneratorNode),typeof(void),"null");
            // Last registration. Any new node must be added inside this constructor, because the
            // class exposes no public way to register names later.
            Add("flt.dx11.sg.csmod.smoothnorm",typeof(SmoothNormalsNode),typeof(void),"null");
        }

        /// <summary>
        /// Non-throwing existence check. It is the way to avoid the KeyNotFoundException that
        /// GetType and GetInfo raise for unknown names, and passing null throws
        /// ArgumentNullException.
        /// </summary>
        public Boolean Contains(String systemname)
        {
            return nodeList.ContainsKey(systemname);
        }

        /// <summary>
        /// Overloads, rather than hides, object.GetType(), because it takes a string. A call with
        /// no arguments still returns the runtime type of the registry itself. With a known name it
        /// returns only nodeType, so for "flt.root.generic.output" it returns the open
        /// RootOutputGenericNode&lt;&gt;.
        /// </summary>
        public Type GetType(String systemname)
        {
            // Indexing an absent key throws KeyNotFoundException instead of returning null.
            return nodeList[systemname].nodeType;
        }

        /// <summary>
        /// Returns the stored record itself, so assigning to its public fields changes what every
        /// later lookup of that name sees.
        /// </summary>
        public NodeInfo GetInfo(String systemname)
        {
            // Throws KeyNotFoundException for a name that was never registered, in the same way as
            // GetType.
            return nodeList[systemname];
        }
    }
}

/*
 * Builds a fixed lookup that turns text node identifiers into the .NET types behind them, plus an
 * optional host type and member name for each. The constructor fills a private dictionary through
 * the private Add helper. After that, only the three read methods touch the dictionary, so an
 * instance's set of entries does not change once it is built. Each entry is a NodeInfo holding a
 * node class, a host type and a member name as text. Contains lets a caller test a name first,
 * because GetType and GetInfo index the dictionary directly and throw when the name is not
 * registered.
 */
using SeldaVik.Core.Nodes;
using SeldaVik.Core.Nodes.Automaton;
using SeldaVik.Library.Animation;
using SeldaVik.Library.AssimpImporter;
using SeldaVik.Library.Collections.Generators;
using SeldaVik.Library.Collections.Spreads;
using SeldaVik.Library.Graphics.Direct3D11;
using SeldaVik.Library.Graphics.Direct3D11.Particles;
using SeldaVik.Library.Graphics.Direct3D11.States;
using SeldaVik.Library.Graphics.Lights;
using SeldaVik.Library.Graphics.Scene;
using SeldaVik.Library.Maths;
using SeldaVik.Library.Timeline;
using SeldaVik.Nodes.Automaton;
using SeldaVik.Nodes.Automaton.Generic;
using SeldaVik.Nodes.Direct3D11;
using SeldaVik.Nodes.RootPatch;
using SeldaVik.Nodes.Root.Generic;
using SeldaVik.Runtime.Graph;
using System;
using System.Collections.Generic;

namespace SeldaVik.App.Bootstrapper
{
    /// <summary>
    /// The only state is one private instance dictionary, and there is no static table. Each new
    /// TypeRegistry therefore runs the whole constructor again and builds its own copy of the same
    /// entries.
    /// </summary>
    public class TypeRegistry
    {
        /// <summary>
        /// systemname is the lookup key and nodeType is the class registered under it. methodType
        /// and methodInfo give a host type and the name of a member on it. Entries with no host use
        /// typeof(void) and the text "null". Every call in the constructor passes methodInfo
        /// explicitly, so what gets stored is always the given text.
        /// </summary>
        private void Add(string systemname, Type nodeType, Type methodType, string methodInfo = null)
        {
            // A new NodeInfo is made on every call, so no two keys share an instance. Editing one
            // entry's fields through GetInfo cannot change what another key returns.
            var info = new NodeInfo()
            {
                nodeType = nodeType,
                methodType = methodType,
                methodInfo = methodInfo
            };
            // This uses indexer assignment rather than Dictionary.Add. A name passed a second time
            // replaces the earlier entry instead of throwing, so the later call in the constructor
            // wins. A new line that reuses an existing name therefore overrides the older mapping
            // without any error.
            nodeList[systemname] = info;
        }

        /// <summary>
        /// The default string comparer is ordinal and case-sensitive. Keys containing capitals,
        /// such as "sceneDeferredRenderer" or "dispatcherX", only match when looked up with exactly
        /// that casing. Field initializers run before the constructor body even though this field
        /// is declared after Add, so the dictionary already exists when the first Add call runs.
        /// </summary>
        Dictionary<string, NodeInfo> nodeList = new Dictionary<string, NodeInfo>();

        /// <summary>
        /// Registers every identifier in one pass, and the entries take three shapes. Some pair a
        /// node class with typeof(void) and "null", meaning no host. Names ending in operator.root
        /// pair RootFunctionOperatorNode or RootStatefulOperatorNode&lt;&gt; with a host type and
        /// member name. Names ending in slicewise.root use RootStatelessFunctionSlicewiseNode with
        /// a host and member. The order of calls only matters when a name repeats.
        /// </summary>
        public TypeRegistry()
        {
            // methodInfo here is the four-character text "null", not a null reference, so a null
            // check on methodInfo will not find these entries. In this table, methodType equal to
            // typeof(void) is what marks every entry that has no host member.
            Add("flt.automaton.bassminim.audiofile", typeof(FileAudioNodeMinim), typeof(void), "null");
            // typeof with empty angle brackets stores an open generic type definition. It cannot
            // be instantiated as it stands; type arguments must first be supplied, for example
            // with Type.MakeGenericType. The same holds for the input, output and
            // RootStatefulOperatorNode<> entries below.
            Add("flt.root.generic.switch", typeof(SwitchGenericNode<>), typeof(void), "null");
            // This is the usual operator shape. The node class RootFunctionOperatorNode is shared
            // by most keys, so this entry is told apart by the host type SimpleMixer and the
            // member name Apply. The member name is plain text, so renaming that member in the
            // host type does not update this line and the compiler will not report the mismatch.
            Add("flt.library.graphics.direct3d11.compositing.simplemixer.operator.root", typeof(RootFunctionOperatorNode), typeof(SimpleMixer), "Apply");
            Add("flt.library.graphics.direct3d11.textures.color2d.operator.root", typeof(RootFunctionOperatorNode), typeof(ColorTexture2d), "Create");
            // Unlike the function-operator entries, the node class here is an open generic. The
            // table stores it unclosed next to the host BoolAnimations and the member FirstFrame,
            // and it does not record which type argument should close it.
            Add("flt.library.base.animation.firstframe.operator.root", typeof(RootStatefulOperatorNode<>), typeof(BoolAnimations), "FirstFrame");
            Add("flt.root.dx11.window", typeof(RenderWindowNode), typeof(void), "null");
            // The namespace SeldaVik.Library.Generic is not among the using directives above, so
            // the host type is written with its full name.
            Add("flt.library.base.generics.static.operator.root", typeof(RootFunctionOperatorNode), typeof(SeldaVik.Library.Generic.Static), "StaticValue");
            // The node class is named in full because SeldaVik.Graph.Model.Root is not imported.
            // This is also one of the entries with no host member.
            Add("flt.automaton.rootpatch", typeof(SeldaVik.Graph.Model.Root.RootSubPatchNodeInstance), typeof(void), "null");
            Add("flt.root.generic.output", typeof(RootOutputGenericNode<>), typeof(void), "null");
            // This key contains upper-case letters. With the ordinal comparer, Contains returns
            // false for the spelling "...scenedeferredrenderer.operator.root", and GetType throws
            // for it.
            Add("flt.library.graphics.direct3d11.renderers.sceneDeferredRenderer.operator.root", typeof(RootFunctionOperatorNode), typeof(SceneDefferedRenderer), "RenderSceneToTexture");
            Add("flt.library.graphics.lights.point.join.operator.root", typeof(RootFunctionOperatorNode), typeof(LightsBasic), "JoinPointLight");
            Add("flt.library.graphics.direct3d11.layers.group.operator.root", typeof(RootFunctionOperatorNode), typeof(RenderGroupLayer), "Group");
            Add("flt.library.graphics.direct3d11.scene.postprocessing.bloom.operator.root", typeof(RootFunctionOperatorNode), typeof(Bloom), "Apply");
            Add("flt.library.direct3d11.renderlayershader", typeof(LayerShaderScriptNode), typeof(void), "null");
            Add("flt.library.graphics.direct3d11.scene.postprocessing.fog.operator.root", typeof(RootFunctionOperatorNode), typeof(Fog), "Apply");
            Add("flt.library.graphics.direct3d11.scene.postprocessing.depthoffield.operator.root", typeof(RootFunctionOperatorNode), typeof(DepthOfField), "Apply");
            Add("flt.library.graphics.direct3d11.primitives.grid.operator.root", typeof(RootFunctionOperatorNode), typeof(GeometricPrimitives2d), "Grid");
            // Transforms backs many keys, including Transform3d, UniformScale, Transform2dVector,
            // RotateVector, Translate, Rotate, Multiply, Invert, Scale and Transform2d. Each key
            // selects a different member, so a host type alone does not identify an entry.
            Add("flt.library.maths.transforms.transform3dvector.operator.root", typeof(RootFunctionOperatorNode), typeof(Transforms), "Transform3d");
            Add("flt.library.graphics.direct3d11.states.blend.operator.root", typeof(RootFunctionOperatorNode), typeof(RenderStateFunctions), "Blend");
            Add("flt.library.graphics.scene.camera.reflectionPlane.operator.root", typeof(RootFunctionOperatorNode), typeof(CameraLibrary), "ReflectionPlane");
            Add("flt.library.base.plane.joinpointnormal.operator.root", typeof(RootFunctionOperatorNode), typeof(PlanesFunctions), "PlaneJoin");
            // CameraLibrary appears under several keys as well: ReflectionPlane above, and
            // CameraFromPose, Perspective, Properties, CocFactors and CameraPositionTarget below.
            // Each of these keys names a different member.
            Add("flt.library.graphics.scene.camera.viewprojection.operator.root", typeof(RootFunctionOperatorNode), typeof(CameraLibrary), "ViewProjection");
            Add("flt.library.graphics.direct3d11.renderers.effectProcessor.operator.root", typeof(RootFunctionOperatorNode), typeof(EffectProcessor), "ApplyEffects");
            Add("flt.library.graphics.direct3d11.scene.postprocessing.hbao.operator.root", typeof(RootFunctionOperatorNode), typeof(Hbao), "Apply");
            // The same host and node class return further down under the fastpixelizeunit key with
            // member Pixelize. The two entries differ only in methodInfo.
            Add("flt.library.graphics.direct3d11.compositing.fastblurunit.operator.root", typeof(RootFunctionOperatorNode), typeof(FastPixelizerOrBlurUnit), "Blur");
            Add("flt.library.graphics.direct3d11.scene.postprocessing.fxaa.operator.root", typeof(RootFunctionOperatorNode), typeof(Fxaa), "Apply");
            Add("flt.library.graphics.direct3d11.compositing.generators.iqnoise.operator.root", typeof(RootFunctionOperatorNode), typeof(iqNoise), "Apply");
            Add("flt.library.graphics.direct3d11.renderers.sceneForwardRenderer.operator.root", typeof(RootFunctionOperatorNode), typeof(SceneForwardRenderer), "RenderSceneToTexture");
            Add("flt.library.graphics.scene.camera.positionrotation.operator.root", typeof(RootFunctionOperatorNode), typeof(CameraLibrary), "CameraFromPose");
            Add("flt.library.graphics.scene.camera.withperspective.operator.root", typeof(RootFunctionOperatorNode), typeof(CameraLibrary), "Perspective");
            // This is an open generic like the switch and output entries. Its key has no
            // operator.root suffix, and it stores no host member.
            Add("flt.root.generic.input", typeof(RootInputGenericNode<>), typeof(void), "null");
            // This and many later entries give the member name "This". Like every methodInfo
            // value, it is stored verbatim, and nothing in this class interprets it.
            Add("flt.library.graphics.direct3d11.particles.system.operator.root", typeof(RootFunctionOperatorNode), typeof(ParticleSystemNode), "This");
            Add("flt.library.graphics.direct3d11.particles.emitters.texture.operator.root", typeof(RootFunctionOperatorNode), typeof(TextureEmitterNode), "This");
            Add("flt.library.graphics.direct3d11.layers.sprites.operator.root", typeof(RootFunctionOperatorNode), typeof(SpriteRendererNode), "SolidColor");
            Add("flt.library.graphics.direct3d11.particles.systemproperties.operator.root", typeof(RootFunctionOperatorNode), typeof(ParticleSystemProp), "This");
            Add("flt.library.graphics.direct3d11.primitives.rectangle.operator.root", typeof(RootFunctionOperatorNode), typeof(GeometricPrimitives2d), "Rectangle");
            Add("flt.library.graphics.direct3d11.states.rasterizer.operator.root", typeof(RootFunctionOperatorNode), typeof(RenderStateFunctions), "Rasterizer");
            Add("flt.library.graphics.direct3d11.layers.stencilbits.operator.root", typeof(RootFunctionOperatorNode), typeof(StencilBits), "Do");
            Add("flt.library.graphics.direct3d11.particles.getbufferview.operator.root", typeof(RootFunctionOperatorNode), typeof(ParticleSystemFunctions), "GetBuffer");
            Add("flt.library.graphics.direct3d11.layers.bufferspritesource.operator.root", typeof(RootFunctionOperatorNode), typeof(BufferSpriteSource), "This");
            Add("flt.library.graphics.direct3d11.particles.emitinfo.operator.root", typeof(RootFunctionOperatorNode), typeof(ReadEmitInfo), "This");
            Add("flt.library.assimp.statictexture2d", typeof(StaticTexture2d), typeof(void), "null");
            Add("flt.library.graphics.direct3d11.particles.behaviours.curlnoiseforce.operator.root", typeof(RootFunctionOperatorNode), typeof(CurlNoiseForceBehaviour), "This");
            Add("flt.library.graphics.direct3d11.compositing.invert.operator.root", typeof(RootFunctionOperatorNode), typeof(InvertTFX), "Apply");
            Add("flt.library.graphics.direct3d11.particles.behaviours.gravityfieldforce.operator.root", typeof(RootFunctionOperatorNode), typeof(GravityFieldForceBehaviour), "This");
            Add("flt.library.graphics.direct3d11.compositing.generators.wave.operator.root", typeof(RootFunctionOperatorNode), typeof(Wave), "Apply");
            Add("flt.library.graphics.direct3d11.primitives.extrudeddisc.operator.root", typeof(RootFunctionOperatorNode), typeof(GeometricPrimitives3d), "ExtrudedDisc");
            Add("flt.library.graphics.direct3d11.layers.solidcolor.operator.root", typeof(RootFunctionOperatorNode), typeof(SolidColorLayer), "SolidColor");
            Add("flt.library.graphics.direct3d11.particles.emitters.worldtexture.operator.root", typeof(RootFunctionOperatorNode), typeof(WorldTextureEmitterNode), "This");
            Add("flt.library.graphics.direct3d11.layers.particlespritesource.operator.root", typeof(RootFunctionOperatorNode), typeof(ParticleSpriteSource), "This");
            Add("flt.library.graphics.direct3d11.particles.behaviours.constantforce.operator.root", typeof(RootFunctionOperatorNode), typeof(ConstantForceBehaviour), "This");
            Add("flt.library.graphics.direct3d11.particles.colliders.plane.operator.root", typeof(RootFunctionOperatorNode), typeof(PlaneColliderNode), "This");
            Add("flt.library.graphics.direct3d11.particles.emitters.geometry.operator.root", typeof(RootFunctionOperatorNode), typeof(GeometryEmitterNode), "This");
            Add("flt.library.graphics.direct3d11.primitives.icosphere.operator.root", typeof(RootFunctionOperatorNode), typeof(GeometricPrimitives3d), "IcoSphere");
            Add("flt.library.graphics.direct3d11.particles.behaviours.brownianforce.operator.root", typeof(RootFunctionOperatorNode), typeof(BrownianForceBehaviour), "This");
            // This is a stateful entry, so the stored node class is the open
            // RootStatefulOperatorNode<>, paired with RandomGenerators3d and Generate.
            Add("flt.library.collections.generators.randomvector3.operator.root", typeof(RootStatefulOperatorNode<>), typeof(RandomGenerators3d), "Generate");
            Add("flt.library.graphics.direct3d11.particles.emitters.spread.operator.root", typeof(RootFunctionOperatorNode), typeof(SpreadEmitterNode), "This");
            Add("flt.library.base.animation.random.operator.root", typeof(RootStatefulOperatorNode<>), typeof(Randomize), "Random");
            // Arithmetic is the host for both this Multiply key and the addfloat key further down,
            // which names member Add.
            Add("flt.library.base.arithmetic.mulfloat.operator.root", typeof(RootFunctionOperatorNode), typeof(Arithmetic), "Multiply");
            Add("flt.library.graphics.direct3d11.gpugeometry.displacevertex.operator.root", typeof(RootFunctionOperatorNode), typeof(VertexDisplaceHostNode), "This");
            Add("flt.library.graphics.direct3d11.gpugeometry.functions.displacers.fbm.operator.root", typeof(RootFunctionOperatorNode), typeof(DisplaceNoise), "This");
            Add("flt.library.graphics.direct3d11.gpugeometry.applymodifiers.operator.root", typeof(RootFunctionOperatorNode), typeof(AppyModifiers), "This");
            Add("flt.library.graphics.direct3d11.forward.pbrmetallicsimple.operator.root", typeof(RootFunctionOperatorNode), typeof(PbrMetallicSimple), "SolidColor");
            Add("flt.library.graphics.direct3d11.gpugeometry.tube.operator.root", typeof(RootFunctionOperatorNode), typeof(TubeModifier), "This");
            Add("flt.library.graphics.direct3d11.gpugeometry.generatenormals.operator.root", typeof(RootFunctionOperatorNode), typeof(GenerateVertexNormalsModifier), "This");
            Add("flt.library.graphics.direct3d11.gpugeometry.functions.operators.quantize.operator.root", typeof(RootFunctionOperatorNode), typeof(QuantizeOperator), "This");
            Add("flt.library.graphics.direct3d11.primitives.octahedron.operator.root", typeof(RootFunctionOperatorNode), typeof(GeometricPrimitives3d), "Octahedron");
            Add("flt.library.graphics.direct3d11.gpugeometry.pyramid.operator.root", typeof(RootFunctionOperatorNode), typeof(PyramidModifier), "This");
            Add("flt.library.graphics.direct3d11.gpugeometry.functions.predicates.generationequals.operator.root", typeof(RootFunctionOperatorNode), typeof(GenerationEqualsPredicate), "This");
            Add("flt.library.graphics.direct3d11.gpugeometry.ring.operator.root", typeof(RootFunctionOperatorNode), typeof(RingModifier), "This");
            Add("flt.library.graphics.direct3d11.gpugeometry.functions.operators.absolutevalue.operator.root", typeof(RootFunctionOperatorNode), typeof(AbsoluteFunctionNode), "This");
            Add("flt.library.maths.transforms.uniformscale.operator.root", typeof(RootFunctionOperatorNode), typeof(Transforms), "UniformScale");
            Add("flt.library.graphics.direct3d11.compositing.maskproperties.operator.root", typeof(RootFunctionOperatorNode), typeof(EffectMaskProperties), "BlendUnitProperties");
            Add("flt.library.graphics.direct3d11.renderers.textureRenderer.operator.root", typeof(RootFunctionOperatorNode), typeof(TextureRenderer), "RenderToTexture");
            Add("flt.library.maths.transforms.transform2dvector.operator.root", typeof(RootFunctionOperatorNode), typeof(Transforms), "Transform2dVector");
            Add("flt.library.graphics.direct3d11.primitives.disc.operator.root", typeof(RootFunctionOperatorNode), typeof(GeometricPrimitives2d), "Disc");
            Add("flt.library.graphics.direct3d11.layers.renderstate.operator.root", typeof(RootFunctionOperatorNode), typeof(RenderStateLayer), "SolidColor");
            Add("flt.library.graphics.direct3d11.compositing.displacetextureunit.operator.root", typeof(RootFunctionOperatorNode), typeof(DisplaceTextureUnit), "Apply");
            // The host RenderStateFunctions and member Sampler also appear under the
            // states.sampler.operator.root key near the end, but that entry has a different node
            // class. The key suffix, slicewise.root here versus operator.root there, is what
            // decides which node class a name yields.
            Add("flt.library.graphics.direct3d11.states.sampler.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(RenderStateFunctions), "Sampler");
            Add("flt.library.graphics.direct3d11.compositing.fastpixelizeunit.operator.root", typeof(RootFunctionOperatorNode), typeof(FastPixelizerOrBlurUnit), "Pixelize");
            Add("flt.library.graphics.direct3d11.buffer.oceansimulator.operator.root", typeof(RootFunctionOperatorNode), typeof(OceanFFTSimulator), "This");
            Add("flt.library.graphics.direct3d11.textures.fresnelramp.operator.root", typeof(RootFunctionOperatorNode), typeof(FresnelRampTexture1d), "Create");
            Add("flt.library.maths.transforms.rotatevector.operator.root", typeof(RootFunctionOperatorNode), typeof(Transforms), "RotateVector");
            Add("flt.library.graphics.scene.camera.getproperties.operator.root", typeof(RootFunctionOperatorNode), typeof(CameraLibrary), "Properties");
            Add("flt.library.base.animation.stopwatch.operator.root", typeof(RootStatefulOperatorNode<>), typeof(FloatTimeAnimations), "Stopwatch");
            Add("flt.library.graphics.direct3d11.primitives.sphere.operator.root", typeof(RootFunctionOperatorNode), typeof(GeometricPrimitives3d), "Sphere");
            Add("flt.library.maths.transforms.translate.operator.root", typeof(RootFunctionOperatorNode), typeof(Transforms), "Translate");
            Add("flt.library.operators.params.multiply.operator.root", typeof(RootFunctionOperatorNode), typeof(GroupArithmetic), "MultiplyValue");
            Add("flt.library.collections.generic.concat.operator.root", typeof(RootFunctionOperatorNode), typeof(SpreadOperations), "Concat");
            Add("flt.library.graphics.direct3d11.assimp.applyrigging.operator.root", typeof(RootFunctionOperatorNode), typeof(AssimpApplyRigging), "GetGeometry");
            Add("flt.library.base.timeliner.currentTime.operator.root", typeof(RootFunctionOperatorNode), typeof(TimelineNodes), "CurrentTime");
            Add("flt.library.maths.vectors.xyz.join.operator.root", typeof(RootFunctionOperatorNode), typeof(VectorsJoin), "Vector3dJoin");
            Add("flt.library.collections.generic.repeat.operator.root", typeof(RootFunctionOperatorNode), typeof(SpreadOperations), "Select");
            Add("flt.library.maths.color.hsljoin.operator.root", typeof(RootFunctionOperatorNode), typeof(ColorFunctors), "HSLJoin");
            Add("flt.library.graphics.direct3d11.compositing.hscbunit.operator.root", typeof(RootFunctionOperatorNode), typeof(HSCBUnit), "Apply");
            // The entries with no host member are scattered through the list rather than grouped.
            // Their position has no effect on lookup, because the dictionary is keyed by name
            // alone.
            Add("flt.library.graphics.direct3d11.staticflmload", typeof(FlmStaticMeshesNode), typeof(void), "null");
            Add("flt.library.assimp.staticriggedgeometry", typeof(AssimpStaticRiggedGeometry), typeof(void), "null");
            Add("flt.library.graphics.direct3d11.layers.solidcolorslice.operator.root", typeof(RootFunctionOperatorNode), typeof(SloidColorClipLayerArray), "SolidColor");
            Add("flt.library.graphics.direct3d11.compositing.fxaa.operator.root", typeof(RootFunctionOperatorNode), typeof(FxaaTFX), "Apply");
            Add("flt.library.graphics.direct3d11.states.depthstencil.operator.root", typeof(RootFunctionOperatorNode), typeof(RenderStateFunctions), "DepthStencil");
            Add("flt.library.collections.generic.concatscalar.operator.root", typeof(RootFunctionOperatorNode), typeof(SpreadOperations), "ConcatScalar");
            Add("flt.library.graphics.direct3d11.particles.emitters.geometryfacespread.operator.root", typeof(RootFunctionOperatorNode), typeof(GeometryFaceEmitterNodeSpread), "This");
            Add("flt.library.graphics.direct3d11.layers.segments.operator.root", typeof(RootFunctionOperatorNode), typeof(SegmentRenderer), "SolidColor");
            Add("flt.library.maths.transforms.rotate.operator.root", typeof(RootFunctionOperatorNode), typeof(Transforms), "Rotate");
            Add("flt.library.graphics.direct3d11.gpugeometry.split.operator.root", typeof(RootFunctionOperatorNode), typeof(SplitModifier), "This");
            Add("flt.library.graphics.direct3d11.gpugeometry.functions.pointselection.diagonal.operator.root", typeof(RootFunctionOperatorNode), typeof(DiagonalNode), "This");
            Add("flt.library.graphics.direct3d11.primitives.nullpoint.operator.root", typeof(RootFunctionOperatorNode), typeof(GeometricPrimitivesNull), "NullPoint");
            Add("flt.library.graphics.direct3d11.generators.liquiddepthblur.operator.root", typeof(RootFunctionOperatorNode), typeof(LiquidDepthBlurNode), "Apply");
            Add("flt.library.graphics.direct3d11.compositing.discblurunit.operator.root", typeof(RootFunctionOperatorNode), typeof(DiscBlur), "Pixelize");
            Add("flt.library.graphics.direct3d11.compositing.vignetteunit.operator.root", typeof(RootFunctionOperatorNode), typeof(VignetteUnit), "Apply");
            Add("flt.library.graphics.direct3d11.gpugeometry.functions.operators.clamp.operator.root", typeof(RootFunctionOperatorNode), typeof(ClampOperator), "This");
            Add("flt.library.graphics.direct3d11.gpugeometry.spiceplane.operator.root", typeof(RootFunctionOperatorNode), typeof(SlicePlaneModifier), "This");
            Add("flt.library.graphics.direct3d11.gpugeometry.functions.predicates.withinsphere.operator.root", typeof(RootFunctionOperatorNode), typeof(WithinSphere), "This");
            Add("flt.library.graphics.direct3d11.particles.emitters.geometryface.operator.root", typeof(RootFunctionOperatorNode), typeof(GeometryFaceEmitterNode), "This");
            Add("flt.library.graphics.direct3d11.generators.distanclefieldgenerator.operator.root", typeof(RootFunctionOperatorNode), typeof(GenerateDistanceField), "Apply");
            Add("flt.library.graphics.direct3d11.geometry.boundingbox.get.operator.root", typeof(RootFunctionOperatorNode), typeof(GeometryInfo), "GetBoundingBox");
            Add("flt.library.maths.boundingbox.transform.operator.root", typeof(RootFunctionOperatorNode), typeof(BoundingBoxFunctionss), "GetTransform");
            Add("flt.library.maths.transforms.multiply.operator.root", typeof(RootFunctionOperatorNode), typeof(Transforms), "Multiply");
            Add("flt.library.maths.transforms.invert.operator.root", typeof(RootFunctionOperatorNode), typeof(Transforms), "Invert");
            Add("flt.library.maths.boundingbox.inflate.operator.root", typeof(RootFunctionOperatorNode), typeof(BoundingBoxFunctionss), "Inflate");
            Add("flt.library.graphics.direct3d11.particles.emitters.volume.operator.root", typeof(RootFunctionOperatorNode), typeof(VolumeEmitterNode), "This");
            Add("flt.library.graphics.direct3d11.particles.behaviours.positionjitter.operator.root", typeof(RootFunctionOperatorNode), typeof(PositionJitterBehaviour), "This");
            Add("flt.library.maths.transforms.scale.operator.root", typeof(RootFunctionOperatorNode), typeof(Transforms), "Scale");
            Add("flt.library.graphics.scene.camera.coc.operator.root", typeof(RootFunctionOperatorNode), typeof(CameraLibrary), "CocFactors");
            Add("flt.library.graphics.direct3d11.buffers.structuredbuffer.operator.root", typeof(RootFunctionOperatorNode), typeof(StructuredBufferGeneric), "Create");
            // This is a stateful entry like the randomvector3 one above. Both use the open
            // RootStatefulOperatorNode<> with a RandomGenerators host.
            Add("flt.library.collections.generators.randomfloat.operator.root", typeof(RootStatefulOperatorNode<>), typeof(RandomGenerators1d), "FloatRandomGenerator");
            Add("flt.library.graphics.direct3d11.renderers.volumerenderer.operator.root", typeof(RootFunctionOperatorNode), typeof(VolumeRenderer), "Render");
            Add("flt.library.direct3d11.renderlayercomputeshader", typeof(LayerShaderComputeScriptNode), typeof(void), "null");
            Add("flt.library.graphics.direct3d11.generators.marchingcubes.operator.root", typeof(RootFunctionOperatorNode), typeof(MarchingCubesNode), "Apply");
            Add("flt.library.graphics.direct3d11.primitives.dispatcherxyz.operator.root", typeof(RootFunctionOperatorNode), typeof(DispatcherNodes), "CreateDispatcherXYZ");
            Add("flt.library.graphics.direct3d11.gpugeometry.buildtube.operator.root", typeof(RootFunctionOperatorNode), typeof(BuildTubeModifier), "This");
            Add("flt.library.graphics.direct3d11.layers.enabled.operator.root", typeof(RootFunctionOperatorNode), typeof(RenderEnabledLayer), "Enabled");
            Add("flt.library.graphics.direct3d11.renderers.structuredbufferrenderer.operator.root", typeof(RootFunctionOperatorNode), typeof(StructuredBufferRenderer), "Apply");
            // The casing is mixed again: "dispatcherX" has a capital X, while the dispatcherxyz
            // key above is all lower case. A caller must match each one exactly.
            Add("flt.library.graphics.direct3d11.primitives.dispatcherX.operator.root", typeof(RootFunctionOperatorNode), typeof(DispatcherNodes), "CreateDispatcherX");
            Add("flt.library.maths.color.rgbjoin.operator.root", typeof(RootFunctionOperatorNode), typeof(ColorFunctors), "RGBJoin");
            Add("flt.library.graphics.direct3d11.gpugeometry.size.operator.root", typeof(RootFunctionOperatorNode), typeof(SizeModifier), "This");
            Add("flt.library.graphics.direct3d11.gpugeometry.functions.operators.absclamp.operator.root", typeof(RootFunctionOperatorNode), typeof(AbsClampOperator), "This");
            Add("flt.library.graphics.direct3d11.gpugeometry.decimate.operator.root", typeof(RootFunctionOperatorNode), typeof(DecimateModifier), "This");
            Add("flt.library.graphics.lights.directional.join.operator.root", typeof(RootFunctionOperatorNode), typeof(LightsBasic), "JoinDirectionalLight");
            Add("flt.library.maths.quaternion.eulerquaternionset.operator.root", typeof(RootFunctionOperatorNode), typeof(Quaternions), "EulerSet");
            // LightsBasic backs three keys, JoinPointLight, JoinDirectionalLight and
            // ShadowMapSettings, each under a different name.
            Add("flt.library.graphics.lights.shadowmapsettings.operator.root", typeof(RootFunctionOperatorNode), typeof(LightsBasic), "ShadowMapSettings");
            Add("flt.library.maths.boundingbox.join.operator.root", typeof(RootFunctionOperatorNode), typeof(BoundingBoxFunctionss), "Join");
            Add("flt.library.graphics.direct3d11.layers.castshadows.operator.root", typeof(RootFunctionOperatorNode), typeof(RenderFilterLayers), "CastShadows");
            Add("flt.library.graphics.direct3d11.scene.postprocessing.projecttexture.operator.root", typeof(RootFunctionOperatorNode), typeof(ProjectTexture), "Apply");
            Add("flt.library.graphics.scene.camera.positiontarget.operator.root", typeof(RootFunctionOperatorNode), typeof(CameraLibrary), "CameraPositionTarget");
            Add("flt.library.graphics.direct3d11.layers.postprocgroup.operator.root", typeof(RootFunctionOperatorNode), typeof(ScenePostProcGroupLayer), "Group");
            Add("flt.library.base.valuemap.mapclamp.operator.root", typeof(RootFunctionOperatorNode), typeof(ValueMaps), "MapClamp");
            // This is a slicewise entry. It uses RootStatelessFunctionSlicewiseNode with
            // TagOpacity.FromTag in the same host-plus-member form as the operator entries.
            Add("flt.library.base.tagopacity.fromtag.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(TagOpacity), "FromTag");
            Add("flt.library.graphics.direct3d11.layers.solidcolorarray.operator.root", typeof(RootFunctionOperatorNode), typeof(SolidColorArrayLayer), "SolidColor");
            Add("flt.library.base.arithmetic.addfloat.operator.root", typeof(RootFunctionOperatorNode), typeof(Arithmetic), "Add");
            Add("flt.library.maths.color.lerp.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(ColorFunctors), "Lerp");
            Add("flt.library.graphics.direct3d11.particles.behaviours.noiseforcemultiplier.operator.root", typeof(RootFunctionOperatorNode), typeof(NoiseForceMultiplierBehaviour), "This");
            Add("flt.library.graphics.direct3d11.compositing.hscb.operator.root", typeof(RootFunctionOperatorNode), typeof(HSCB), "Apply");
            Add("flt.library.graphics.direct3d11.staticflmsequence", typeof(FlmStaticMeshesSequenceNode), typeof(void), "null");
            Add("flt.library.graphics.direct3d11.compositing.blendunitnode.operator.root", typeof(RootFunctionOperatorNode), typeof(BlendUnitFunctions), "BlendUnit");
            Add("flt.library.graphics.direct3d11.compositing.blendunitproperties.operator.root", typeof(RootFunctionOperatorNode), typeof(BlendUnitFunctions), "BlendUnitProperties");
            Add("flt.library.maths.transforms.transform2d.operator.root", typeof(RootFunctionOperatorNode), typeof(Transforms), "Transform2d");
            Add("flt.library.graphics.direct3d11.compositing.colorizealpha.operator.root", typeof(RootFunctionOperatorNode), typeof(ColorizeAlpha), "Apply");
            Add("flt.library.graphics.direct3d11.compositing.multimixer.operator.root", typeof(RootFunctionOperatorNode), typeof(MultiMixer), "Apply");
            Add("flt.library.graphics.direct3d11.layers.drawtextured.operator.root", typeof(RootFunctionOperatorNode), typeof(TexturedLayer), "SolidColor");
            Add("flt.library.graphics.direct3d11.generators.fluidssolver2d.operator.root", typeof(RootFunctionOperatorNode), typeof(FluidSolver2), "Apply");
            // This is the operator counterpart of the sampler slicewise entry. Its host and member
            // are the same, but its node class is RootFunctionOperatorNode.
            Add("flt.library.graphics.direct3d11.states.sampler.operator.root", typeof(RootFunctionOperatorNode), typeof(RenderStateFunctions), "Sampler");
            Add("flt.library.graphics.direct3d11.layers.geometryspritesource.operator.root", typeof(RootFunctionOperatorNode), typeof(GeometrySpriteSourceNode), "This");
            // This is the last registration. Because Add overwrites, a line appended after it
            // replaces any earlier entry with the same name. A duplicate placed before an existing
            // line would itself be replaced.
            Add("flt.library.graphics.direct3d11.textures.fromfile.operator.root", typeof(RootFunctionOperatorNode), typeof(FileTexture2d), "Get");
        }
        /// <summary>
        /// Returns false for an unregistered name without throwing. Dictionary.ContainsKey throws
        /// ArgumentNullException for a null name instead of returning false.
        /// </summary>
        public bool Contains(string systemname)
        {
            return nodeList.ContainsKey(systemname);
        }

        /// <summary>
        /// This overloads, and does not replace, the parameterless object.GetType(), which still
        /// returns typeof(TypeRegistry). It indexes the dictionary directly, so an unregistered
        /// name throws KeyNotFoundException. The returned type may be an open generic definition.
        /// </summary>
        public Type GetType(string systemname)
        {
            return nodeList[systemname].nodeType;
        }

        /// <summary>
        /// Returns the stored NodeInfo instance itself, not a copy. Its fields are public and
        /// writable, so assigning to them changes what later GetType and GetInfo calls return for
        /// that name. Unknown names throw KeyNotFoundException, as in GetType.
        /// </summary>
        public NodeInfo GetInfo(string systemname)
        {
            return nodeList[systemname];
        }

        /// <summary>
        /// A plain holder with three public writable fields and no constructor. Add sets all three
        /// through an object initializer.
        /// </summary>
        public class NodeInfo
        {
            /// <summary>
            /// The class registered for the name. It can be a closed type or an open generic
            /// definition such as SwitchGenericNode&lt;&gt;.
            /// </summary>
            public Type nodeType;
            /// <summary>
            /// The type that declares the member named in methodInfo. It is typeof(void) for
            /// entries that have no host member.
            /// </summary>
            public Type methodType;
            /// <summary>
            /// The member name as text, stored verbatim. Entries without a host member hold the
            /// text "null" here, not a null reference.
            /// </summary>
            public string methodInfo;
        }
    }

}

/*
 * Maps string keys, each beginning with "flt.", to the .NET types and member names needed to build
 * graph nodes. The constructor fills one private dictionary with a fixed table by calling the
 * private Add helper once per key. After that, nothing shown changes the table; callers only read
 * it through Contains, GetType and GetInfo. Because GetType and GetInfo index the dictionary
 * directly, a caller holding an unknown key should check Contains first. Each entry pairs a node
 * class with an optional second type and a member-name string, so many keys can share one node
 * class and differ only in the second type and the name.
 */
using SeldaVik.Core.Services;
using SeldaVik.Runtime.Graph;
using System;
using System.Collections.Generic;

namespace SeldaVik.App.Bootstrapper
{
    /// <summary>
    /// The attribute passes the label "Type Registry". All lookups are by exact string key, and the
    /// table is fully built by the time the constructor returns.
    /// </summary>
    [ApplicationService("Type Registry")]
    public class TypeRegistry
    {
        /// <summary>
        /// Uses the default string comparer, so keys are matched ordinally and case-sensitively. A
        /// lookup for "flt.library.direct3d11.textureshader.gradient2x" would miss the entry
        /// registered as "...Gradient2X". Each key holds one NodeInfo.
        /// </summary>
        Dictionary<string, NodeInfo> nodeList = new Dictionary<string, NodeInfo>();
        /// <summary>
        /// Holds one table row as public mutable fields with no validation. Instances handed out by
        /// GetInfo are the same objects stored in nodeList, not copies.
        /// </summary>
        public class NodeInfo
        {
            /// <summary>
            /// The class a caller would create for this key. Several entries store open generic
            /// definitions such as SwitchGenericNode&lt;&gt;, ShaderFunctionNode&lt;&gt;,
            /// RootStructJoinNode&lt;&gt; or RootStatefulOperatorNode&lt;&gt;. These must be closed
            /// with type arguments before an instance can be made. GetType returns this field
            /// unchanged.
            /// </summary>
            public System.Type nodeType;
            /// <summary>
            /// The second type paired with the node class. For RootFunctionOperatorNode and
            /// slicewise entries it is the library class named next to the member string. For
            /// ShaderFunctionNode&lt;&gt; and RootStructJoinNode&lt;&gt; entries it is a function
            /// or settings type. Entries whose node class stands on its own pass typeof(void).
            /// </summary>
            public System.Type methodType;
            /// <summary>
            /// A member name kept as plain text, for example "Apply", "Grid", "This" or "Self".
            /// Many entries pass the four-character text "null" rather than a null reference, so a
            /// check against null will not match them. The parameter's null default only applies
            /// when the argument is left out, and every call in the constructor supplies it.
            /// </summary>
            public string methodInfo;
        }
        /// <summary>
        /// Called only from the constructor. Storing through the indexer means a repeated
        /// systemname replaces the earlier row instead of throwing, as Dictionary.Add would. A null
        /// systemname makes the indexer throw ArgumentNullException.
        /// </summary>
        private void Add(string systemname, System.Type nodeType, System.Type methodType, string methodInfo = null)
        {
            // Copies the three arguments into a new row, with no check on any of them. A null type
            // or an empty name is stored as given.
            NodeInfo node = new NodeInfo()  { nodeType=nodeType, methodType = methodType, methodInfo = methodInfo };
            // Last write wins: if two calls ever share a key, only the later row survives. Because
            // of this, the order of the calls below matters only for duplicate keys.
            nodeList[systemname] = node;
        }

        /// <summary>
        /// Builds the whole table eagerly. Every typeof below is resolved when this assembly is
        /// compiled against the referenced libraries, so no lookup loads types by name at run time.
        /// The calls fall into a few shapes: a node class with typeof(void) and "null",
        /// RootFunctionOperatorNode or RootStatelessFunctionSlicewiseNode with a library class and
        /// a member name, and generic node definitions paired with a function, settings or library
        /// type.
        /// </summary>
        public TypeRegistry()
        {
            // The standalone shape: the node class carries everything, so the second slot is
            // typeof(void) and the name is the text "null".
            Add("flt.root.dx11.window", typeof(SeldaVik.Nodes.RootPatch.RenderWindowNode), typeof(void), "null" );
            // SwitchGenericNode<> is stored as an open generic. A caller using GetType on this key
            // gets a type that cannot be instantiated until its type argument is supplied.
            Add("flt.root.generic.switch", typeof(SeldaVik.Nodes.Automaton.Generic.SwitchGenericNode<>), typeof(void), "null" );
            // The operator shape: the same RootFunctionOperatorNode class backs many keys, and
            // only methodType and methodInfo tell them apart. Here it is SimpleMixer with "Apply".
            // The entries for VignetteUnit, Wave, Bloom and others reuse "Apply" on different
            // classes.
            Add("flt.library.graphics.direct3d11.compositing.simplemixer.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.SimpleMixer), "Apply" );
            // Same node class as the line above, this time paired with Static and "StaticValue". A
            // caller reading only GetType could not tell these two keys apart.
            Add("flt.library.base.generics.static.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Generic.Static), "StaticValue" );
            // TextureShaderNode is registered here under the bare key. The keys ending
            // ".Gradient2X" and ".Glow" register the same class again, so the key suffix is the
            // only difference between those rows.
            Add("flt.library.direct3d11.textureshader", typeof(SeldaVik.Nodes.Direct3D11.TextureShaderNode), typeof(void), "null" );
            Add("flt.library.assets.texture2d", typeof(SeldaVik.Library.Graphics.Direct3D11.AssetTexture2d), typeof(void), "null" );
            // AudioAsset is in a Nodes.Automaton namespace, unlike the texture and geometry asset
            // classes around it. It still uses the standalone shape.
            Add("flt.library.assets.audio", typeof(SeldaVik.Nodes.Automaton.AudioAsset), typeof(void), "null" );
            // Hold on SpreadOperations. SplitFirst, ConcatScalar, Square, Select and SetElements
            // on the same class are registered under separate keys further down.
            Add("flt.library.collections.generic.hold.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Collections.Spreads.SpreadOperations), "Hold" );
            Add("flt.library.maths.vectors.size2.join.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.VectorsJoin), "Size2dJoin" );
            Add("flt.library.maths.size2.split.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.VectorsSplit), "Size2Split" );
            Add("flt.library.maths.vectors.xy.join.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.VectorsJoin), "Vector2dJoin" );
            Add("flt.library.graphics.direct3d11.compositing.vignetteunit.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.VignetteUnit), "Apply" );
            Add("flt.library.graphics.direct3d11.renderers.effectProcessor.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.EffectProcessor), "ApplyEffects" );
            // The "flt.automaton.rootpatch" key maps to RootSubPatchNodeInstance from a
            // Graph.Model namespace. It is one of the few keys outside the "flt.root" and
            // "flt.library" prefixes.
            Add("flt.automaton.rootpatch", typeof(SeldaVik.Graph.Model.Root.RootSubPatchNodeInstance), typeof(void), "null" );
            // An open generic output node. RootInputGenericNode<> under "flt.root.generic.input"
            // follows the same shape further down.
            Add("flt.root.generic.output", typeof(SeldaVik.Nodes.Root.Generic.RootOutputGenericNode<>), typeof(void), "null" );
            Add("flt.library.graphics.direct3d11.primitives.grid.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.GeometricPrimitives2d), "Grid" );
            Add("flt.library.direct3d11.vertexmodifier.shader", typeof(SeldaVik.Nodes.Direct3D11.VertexModifierShaderNode), typeof(void), "null" );
            // The member text "This" is stored as written. Many particle, modifier and
            // sprite-source entries use the same text with different classes.
            Add("flt.library.graphics.direct3d11.gpugeometry.applymodifiers.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.AppyModifiers), "This" );
            Add("flt.library.graphics.direct3d11.layers.geometryspritesource.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.GeometrySpriteSourceNode), "This" );
            Add("flt.library.graphics.direct3d11.layers.sprites.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.SpriteRendererNode), "SolidColor" );
            Add("flt.library.graphics.direct3d11.states.blend.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.States.RenderStateFunctions), "Blend" );
            Add("flt.library.graphics.direct3d11.compositing.generators.wave.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Wave), "Apply" );
            Add("flt.library.graphics.direct3d11.states.depthstencil.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.States.RenderStateFunctions), "DepthStencil" );
            Add("flt.library.direct3d11.textureshader.Gradient2X", typeof(SeldaVik.Nodes.Direct3D11.TextureShaderNode), typeof(void), "null" );
            Add("flt.library.graphics.direct3d11.scene.postprocessing.bloom.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Bloom), "Apply" );
            Add("flt.library.maths.transforms.scalevector.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.Transforms), "ScaleVector" );
            Add("flt.library.graphics.direct3d11.buffer.oceansimulator.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Particles.OceanFFTSimulator), "This" );
            // The slicewise shape uses RootStatelessFunctionSlicewiseNode with the same kind of
            // class and member pair as the operator shape. Sampler here and Sampler under
            // "states.sampler.operator.root" name the same class and member but different node
            // classes.
            Add("flt.library.graphics.direct3d11.states.sampler.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Graphics.Direct3D11.States.RenderStateFunctions), "Sampler" );
            Add("flt.library.graphics.direct3d11.buffers.random3d.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.RandomBuffer), "Random3d" );
            Add("flt.library.graphics.direct3d11.layers.bufferspritesource.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.BufferSpriteSource), "This" );
            Add("flt.library.graphics.direct3d11.layers.group.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.RenderGroupLayer), "Group" );
            // Rasterizer is registered twice: here with the slicewise node and again under
            // "states.rasterizer.operator.root" with the operator node. Which one a caller gets
            // depends only on the key.
            Add("flt.library.graphics.direct3d11.states.rasterizer.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Graphics.Direct3D11.States.RenderStateFunctions), "Rasterizer" );
            Add("flt.library.direct3d11.renderlayershader", typeof(SeldaVik.Nodes.Direct3D11.LayerShaderNode), typeof(void), "null" );
            Add("flt.library.graphics.scene.camera.positionrotationpersp.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Scene.CameraLibrary), "CameraFromPosePersp" );
            // The key segment "currentTime" contains uppercase letters. It must be looked up with
            // exactly that casing.
            Add("flt.library.base.timeliner.currentTime.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Timeline.TimelineNodes), "CurrentTime" );
            // Multiply on Arithmetic. The key "mulfloat.slicewise.root" pairs the same class and
            // member with the slicewise node class instead.
            Add("flt.library.base.arithmetic.mulfloat.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.Arithmetic), "Multiply" );
            Add("flt.library.direct3d11.renderlayerslicewiseshader", typeof(SeldaVik.Nodes.Direct3D11.ShaderSlicewiseNode), typeof(void), "null" );
            Add("flt.library.graphics.direct3d11.particles.system.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Particles.ParticleSystemNode), "This" );
            Add("flt.library.graphics.direct3d11.layers.particlespritesource.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.ParticleSpriteSource), "This" );
            Add("flt.library.graphics.direct3d11.particles.systemproperties.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Particles.ParticleSystemProp), "This" );
            Add("flt.library.graphics.direct3d11.particles.emitters.shapeemitter.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Particles.ShapeEmitter), "This" );
            Add("flt.library.graphics.direct3d11.particles.behaviours.constantforce.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Particles.ConstantForceBehaviour), "This" );
            Add("flt.library.graphics.direct3d11.particles.behaviours.curlnoiseforce.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Particles.CurlNoiseForceBehaviour), "This" );
            Add("flt.library.maths.transforms.transform3dvector.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.Transforms), "Transform3d" );
            Add("flt.library.graphics.direct3d11.particles.behaviours.sizebyage.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Particles.SizeByAgeBehaviour), "This" );
            Add("flt.library.graphics.direct3d11.scene.postprocessing.fxaa.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Fxaa), "Apply" );
            Add("flt.library.graphics.direct3d11.renderers.sceneRenderer.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.SceneRendererNode), "RenderSceneToTexture" );
            Add("flt.root.generic.input", typeof(SeldaVik.Nodes.Root.Generic.RootInputGenericNode<>), typeof(void), "null" );
            Add("flt.library.collections.generators.peakfloat.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Collections.Generators.PeakBarGeneratorsFloat), "Peak" );
            // The slicewise counterpart of the mulfloat operator entry. It has the same methodType
            // and methodInfo, so the node class is the only field that differs.
            Add("flt.library.base.arithmetic.mulfloat.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Maths.Arithmetic), "Multiply" );
            Add("flt.library.graphics.direct3d11.buffers.structuredbuffer.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.StructuredBufferGeneric), "Create" );
            Add("flt.library.graphics.direct3d11.compositing.hscb.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.HSCB), "Apply" );
            Add("flt.library.maths.transforms.uniformscale.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.Transforms), "UniformScale" );
            Add("flt.library.maths.transforms.translate.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.Transforms), "Translate" );
            Add("flt.library.assets.geometry", typeof(SeldaVik.Library.Graphics.Direct3D11.AssetGeometry), typeof(void), "null" );
            Add("flt.library.graphics.direct3d11.primitives.rectangle.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.GeometricPrimitives2d), "Rectangle" );
            Add("flt.library.graphics.direct3d11.layers.solidcolorarray.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.SolidColorArrayLayer), "SolidColor" );
            Add("flt.library.maths.transforms.transform2dvector.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.Transforms), "Transform2dVector" );
            Add("flt.library.graphics.direct3d11.layers.solidcolor.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.SolidColorLayer), "SolidColor" );
            Add("flt.library.graphics.direct3d11.gpugeometry.size.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Text.Modifiers.Triangles.SizeModifier), "This" );
            // The key contains an empty segment (".."), which is part of the exact key and must be
            // reproduced by callers. ShaderFunctionNode<> is open, methodType is DisplaceFunction
            // and methodInfo is the text "null".
            Add("flt.library.direct3d11.functions.displacersDisplaceNoiseDelay..DisplaceNoiseDelay", typeof(SeldaVik.Nodes.Direct3D11.ShaderFunctionNode<>), typeof(SeldaVik.Graphics.Direct3D11.GpuGeometry.DisplaceFunction), "null" );
            // Same generic node class as the line above, but with OperatorFunction as the second
            // type. The Absolute entry below follows this pattern.
            Add("flt.library.direct3d11.functions.operatorsAbsClamp..AbsClamp", typeof(SeldaVik.Nodes.Direct3D11.ShaderFunctionNode<>), typeof(SeldaVik.Graphics.Direct3D11.GpuGeometry.OperatorFunction), "null" );
            Add("flt.library.graphics.direct3d11.layers.screenCamera.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.AttachScreenCameraLayer), "Do" );
            Add("flt.library.maths.transforms.transform2d.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.Transforms), "Transform2d" );
            Add("flt.library.graphics.direct3d11.primitives.disc.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.GeometricPrimitives2d), "Disc" );
            Add("flt.library.maths.transforms.uniformscale.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Maths.Transforms), "UniformScale" );
            Add("flt.library.maths.transforms.translatevector.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Maths.Transforms), "TranslateVector" );
            Add("flt.library.collections.generators.barfloat.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Collections.Generators.PeakBarGeneratorsFloat), "Bar" );
            Add("flt.library.maths.color.setalpha.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Maths.ColorFunctors), "SetAlpha" );
            Add("flt.library.collections.generic.splitfirst.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Collections.Spreads.SpreadOperations), "SplitFirst" );
            Add("flt.library.collections.generic.concatscalar.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Collections.Spreads.SpreadOperations), "ConcatScalar" );
            Add("flt.library.graphics.direct3d11.primitives.icosphere.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.GeometricPrimitives3d), "IcoSphere" );
            Add("flt.library.maths.vectors.xyz.join.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.VectorsJoin), "Vector3dJoin" );
            Add("flt.library.maths.transforms.identity.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.Transforms), "Identity" );
            Add("flt.library.graphics.direct3d11.layers.drawtextured.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.TexturedLayer), "SolidColor" );
            Add("flt.library.graphics.direct3d11.compositing.fastpixelizeunit.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.FastPixelizerOrBlurUnit), "Pixelize" );
            Add("flt.library.graphics.direct3d11.states.rasterizer.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.States.RenderStateFunctions), "Rasterizer" );
            Add("flt.library.maths.transforms.scale.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.Transforms), "Scale" );
            Add("flt.library.maths.transforms.rotate.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Maths.Transforms), "Rotate" );
            Add("flt.library.maths.transforms.scalevector.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Maths.Transforms), "ScaleVector" );
            Add("flt.library.maths.transforms.rotate.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.Transforms), "Rotate" );
            Add("flt.library.graphics.direct3d11.renderers.textureRenderer.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.TextureRenderer), "RenderToTexture" );
            Add("flt.library.graphics.direct3d11.primitives.nullpoint.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.GeometricPrimitivesNull), "NullPoint" );
            Add("flt.library.direct3d11.renderlayercomputeshader", typeof(SeldaVik.Nodes.Direct3D11.LayerShaderComputeScriptNode), typeof(void), "null" );
            // The member text "Sefl" is stored exactly as written. A caller resolving it against
            // FlexLibraryNode uses this text, not the key.
            Add("flt.library.graphics.direct3d11.particles.flex.library.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Flex.FlexLibraryNode), "Sefl" );
            Add("flt.library.graphics.direct3d11.particles.flex.solver.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Flex.FlexSolver), "This" );
            // The struct-join shape: RootStructJoinNode<> paired with ClothSimulationSettings and
            // "null". The next two rows repeat it for FlexSettings and SimulationSettings.
            Add("flt.library.graphics.direct3d11.flex.clothsettings.join.root", typeof(SeldaVik.Runtime.Graph.RootStructJoinNode<>), typeof(SeldaVik.Graphics.Direct3D11.Flex.ClothSimulationSettings), "null" );
            Add("flt.library.graphics.direct3d11.flex.flexsettings.join.root", typeof(SeldaVik.Runtime.Graph.RootStructJoinNode<>), typeof(SeldaVik.Graphics.Direct3D11.Flex.FlexSettings), "null" );
            Add("flt.library.graphics.direct3d11.flex.settings.join.root", typeof(SeldaVik.Runtime.Graph.RootStructJoinNode<>), typeof(SeldaVik.Graphics.Direct3D11.Flex.SimulationSettings), "null" );
            Add("flt.library.base.plane.joinpointnormal.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.PlanesFunctions), "PlaneJoin" );
            Add("flt.library.graphics.direct3d11.particles.flex.smallCloth.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Flex.FlexSmallClothAction), "This" );
            Add("flt.library.direct3d11.renderlayershader.RenderFlexCloth", typeof(SeldaVik.Nodes.Direct3D11.LayerShaderNode), typeof(void), "null" );
            // The stateful shape: RootStatefulOperatorNode<> is an open generic like the shader
            // and struct-join rows. Unlike them, it also carries a real member name, here
            // FrameDifference on FloatAnimations.
            Add("flt.library.base.animation.framedifference.operator.root", typeof(SeldaVik.Core.Nodes.Automaton.RootStatefulOperatorNode<>), typeof(SeldaVik.Library.Animation.FloatAnimations), "FrameDifference" );
            // Stopwatch on StopWatch; the class and member names differ only in letter case, and
            // both are kept as written.
            Add("flt.library.base.diagnostics.stopwatch.operator.root", typeof(SeldaVik.Core.Nodes.Automaton.RootStatefulOperatorNode<>), typeof(SeldaVik.Library.Animation.StopWatch), "Stopwatch" );
            Add("flt.library.graphics.direct3d11.scene.postprocessing.hbao.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Hbao), "Apply" );
            Add("flt.library.graphics.renderoptions.join.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Lights.RenderOptions), "Options" );
            Add("flt.library.graphics.direct3d11.verterxsources.spline.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.SplineVertexSource), "Self" );
            Add("flt.library.graphics.direct3d11.renderpipeline.drawobject.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.DrawObject), "SolidColor" );
            Add("flt.library.graphics.lights.point.join.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Lights.LightsBasic), "JoinPointLight" );
            Add("flt.library.graphics.lights.directional.join.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Lights.LightsBasic), "JoinDirectionalLight" );
            Add("flt.library.maths.quaternion.eulerquaternionset.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.Quaternions), "EulerSet" );
            Add("flt.library.graphics.lights.shadowmapsettings.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Lights.LightsBasic), "ShadowMapSettings" );
            Add("flt.library.maths.boundingbox.join.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.BoundingBoxFunctionss), "Join" );
            Add("flt.library.graphics.lights.volumetricsettings.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Lights.LightsBasic), "Volumetric" );
            Add("flt.library.graphics.direct3d11.scene.postprocessing.depthoffield.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.DepthOfField), "Apply" );
            Add("flt.library.graphics.direct3d11.forward.pbrmetallicsimple.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.PbrMetallicSimple), "SolidColor" );
            Add("flt.library.graphics.direct3d11.gpugeometry.displacevertex.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.VertexDisplaceHostNode), "This" );
            // Another DisplaceFunction row. Its key segment "iqNoiseDisplace" comes after the
            // "..", so the full text is needed for a match.
            Add("flt.library.direct3d11.functions.displacersDisplaceNoise..iqNoiseDisplace", typeof(SeldaVik.Nodes.Direct3D11.ShaderFunctionNode<>), typeof(SeldaVik.Graphics.Direct3D11.GpuGeometry.DisplaceFunction), "null" );
            Add("flt.library.graphics.cliptotexture1d.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Timeline.ClipToTextureNodes), "GetClipTextureValue" );
            // The standalone shape again. PixelMaterialShaderNode is also registered under the key
            // ending ".Triplanar_Flat_Normals_Test".
            Add("flt.library.direct3d11.pixelmaterial2", typeof(SeldaVik.Nodes.Direct3D11.PixelMaterialShaderNode), typeof(void), "null" );
            Add("flt.library.graphics.direct3d11.gpugeometry.generatenormals.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.GenerateVertexNormalsModifier), "This" );
            Add("flt.library.graphics.direct3d11.gpugeometry.generatetangents.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.GenerateVertexTangentsModifier), "This" );
            Add("flt.library.graphics.direct3d11.forward.tesselator.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.DisplacementTextureTesselators), "Flat" );
            // StructuredBufferNodeVector3 is registered under an "assets" key. It uses the
            // standalone shape, with no second type.
            Add("flt.library.assets.structuredbuffervector3", typeof(SeldaVik.Library.Graphics.Direct3D11.StructuredBufferNodeVector3), typeof(void), "null" );
            Add("flt.library.graphics.direct3d11.gpugeometry.applyquadmodifiers.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.AppyQuadModifiers), "This" );
            Add("flt.library.direct3d11.functions.operatorsAbsolute..Absolute", typeof(SeldaVik.Nodes.Direct3D11.ShaderFunctionNode<>), typeof(SeldaVik.Graphics.Direct3D11.GpuGeometry.OperatorFunction), "null" );
            Add("flt.library.graphics.direct3d11.gpugeometry.quads.subdividecenterrandom.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.SubdivideCenterQuadRandomModifier), "This" );
            Add("flt.library.graphics.direct3d11.gpugeometry.quads.extrudebevel.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.ExtrudeBevelQuadModifier), "This" );
            Add("flt.library.graphics.direct3d11.gpugeometry.quads.window.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.WindowQuadModifier), "This" );
            // QuadPredicateFunction entries: the generation-equal, generation-greater, noise and
            // within-sphere keys all map to ShaderFunctionNode<> with this same second type, so
            // only the key tells them apart.
            Add("flt.library.direct3d11.functions.predicates.QuadsGenerationPredicates..GenerationEqualQuad", typeof(SeldaVik.Nodes.Direct3D11.ShaderFunctionNode<>), typeof(SeldaVik.Graphics.Direct3D11.GpuGeometry.QuadPredicateFunction), "null" );
            Add("flt.library.direct3d11.functions.predicates.QuadsNoisePredicates..iqNoisePredicateGreaterQuad", typeof(SeldaVik.Nodes.Direct3D11.ShaderFunctionNode<>), typeof(SeldaVik.Graphics.Direct3D11.GpuGeometry.QuadPredicateFunction), "null" );
            Add("flt.library.direct3d11.functions.predicates.QuadsGenerationPredicates..GenerationGreaterQuad", typeof(SeldaVik.Nodes.Direct3D11.ShaderFunctionNode<>), typeof(SeldaVik.Graphics.Direct3D11.GpuGeometry.QuadPredicateFunction), "null" );
            Add("flt.library.graphics.direct3d11.quadprimitives.grid.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.QuadGeometricPrimitives), "Grid" );
            Add("flt.library.graphics.direct3d11.renderers.sceneDeferredRenderer.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.SceneDefferedRendererNode), "RenderSceneToTexture" );
            Add("flt.library.graphics.direct3d11.verterxsources.singlegeometry.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.GeometryVertexSource), "Self" );
            Add("flt.library.graphics.direct3d11.states.sampler.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.States.RenderStateFunctions), "Sampler" );
            Add("flt.library.collections.generic.squareinterleave.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Collections.Spreads.SpreadOperations), "Square" );
            Add("flt.library.maths.transforms.transform3dvector.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Maths.Transforms), "Transform3d" );
            // The hyphen in "xz-y" is part of the key. The member text is "Vector3dxYzJoin", with
            // its mixed casing kept as written.
            Add("flt.library.maths.vectors.xz-y.join.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Maths.VectorsJoin), "Vector3dxYzJoin" );
            // A stateful generic row: IntRangeGenerator with "Generate". RandomGenerators2d uses
            // the same member text under the "randomvector2" key.
            Add("flt.library.collections.generators.range.operator.root", typeof(SeldaVik.Core.Nodes.Automaton.RootStatefulOperatorNode<>), typeof(SeldaVik.Library.Collections.Generators.IntRangeGenerator), "Generate" );
            Add("flt.library.maths.vectors.3d.multiplyscalar.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Maths.Vectors3Ops), "Multiply3Scalar" );
            Add("flt.library.maths.vectors.xyz.join.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Maths.VectorsJoin), "Vector3dJoin" );
            Add("flt.library.graphics.direct3d11.scene.postprocessing.bokeh.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Bokeh), "Apply" );
            Add("flt.library.graphics.lights.intensitymapsettings.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Lights.LightsBasic), "IntensityMap" );
            Add("flt.library.direct3d11.functions.predicates.QuadsWithinPredicates..WithinSphere", typeof(SeldaVik.Nodes.Direct3D11.ShaderFunctionNode<>), typeof(SeldaVik.Graphics.Direct3D11.GpuGeometry.QuadPredicateFunction), "null" );
            // The key suffix "Triplanar_Flat_Normals_Test" is the only difference from the
            // "pixelmaterial2" row, since both store PixelMaterialShaderNode with typeof(void).
            Add("flt.library.direct3d11.pixelmaterial.Triplanar_Flat_Normals_Test", typeof(SeldaVik.Nodes.Direct3D11.PixelMaterialShaderNode), typeof(void), "null" );
            Add("flt.library.graphics.direct3d11.quadprimitives.sphere.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.QuadGeometricPrimitives), "Sphere" );
            Add("flt.library.graphics.direct3d11.gpugeometry.tube.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Text.Modifiers.Triangles.TubeModifier), "This" );
            Add("flt.library.graphics.direct3d11.primitives.triangle.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.GeometricPrimitives3d), "MakeTriangle" );
            // TrianglePredicateFunction is the second type here, unlike the quad predicate rows.
            // The node class is still ShaderFunctionNode<>.
            Add("flt.library.direct3d11.functions.predicates.TrianglesGenerationPredicates..GenerationEqual", typeof(SeldaVik.Nodes.Direct3D11.ShaderFunctionNode<>), typeof(SeldaVik.Graphics.Direct3D11.GpuGeometry.TrianglePredicateFunction), "null" );
            Add("flt.library.direct3d11.functions.displacersDisplaceConstant..DisplaceConstant", typeof(SeldaVik.Nodes.Direct3D11.ShaderFunctionNode<>), typeof(SeldaVik.Graphics.Direct3D11.GpuGeometry.DisplaceFunction), "null" );
            Add("flt.library.graphics.direct3d11.gpugeometry.pyramid.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Text.Modifiers.Triangles.PyramidModifier), "This" );
            Add("flt.library.maths.transforms.translate.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Maths.Transforms), "Translate" );
            // The key ends in "repeat" but the stored member text is "Select". A caller must use
            // methodInfo, not the key, to find the member.
            Add("flt.library.collections.generic.repeat.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Collections.Spreads.SpreadOperations), "Select" );
            Add("flt.library.collections.generic.setelements.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Collections.Spreads.SpreadOperations), "SetElements" );
            Add("flt.library.graphics.direct3d11.buffers.random1d.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.RandomBuffer), "Random1d" );
            Add("flt.library.direct3d11.functions.displacersDisplaceTextureAxis..DisplaceAxisY", typeof(SeldaVik.Nodes.Direct3D11.ShaderFunctionNode<>), typeof(SeldaVik.Graphics.Direct3D11.GpuGeometry.DisplaceFunction), "null" );
            Add("flt.library.graphics.direct3d11.primitives.cylinder.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.GeometricPrimitives3d), "Cylinder" );
            Add("flt.library.maths.transforms.multiply.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Maths.Transforms), "Multiply" );
            // The vertex-count and index-count keys share GeometryInfoDevice and differ only in
            // member text: GetVertexCount versus GetIndexCount.
            Add("flt.library.graphics.direct3d11.geometry.vertexcount.get.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.GeometryInfoDevice), "GetVertexCount" );
            Add("flt.library.graphics.direct3d11.geometry.indexcount.get.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.GeometryInfoDevice), "GetIndexCount" );
            Add("flt.library.operators.params.multiply.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Collections.Spreads.GroupArithmetic), "MultiplyValue" );
            Add("flt.library.graphics.direct3d11.textures.vector2d.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Vector2Texture2d), "Create" );
            Add("flt.library.collections.generators.randomvector2.operator.root", typeof(SeldaVik.Core.Nodes.Automaton.RootStatefulOperatorNode<>), typeof(SeldaVik.Library.Collections.Generators.RandomGenerators2d), "Generate" );
            Add("flt.library.graphics.direct3d11.compositing.generators.iqnoise.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.iqNoise), "Apply" );
            Add("flt.library.maths.vectors.2d.multiplyscalar.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.Vectors2Ops), "Multiply3Scalar" );
            // typeof names the fully qualified type SeldaVik.Library.Generic.Add, which is
            // unrelated to this class's private Add method. The member text is "Count".
            Add("flt.library.base.generics.count.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Generic.Add), "Count" );
            Add("flt.library.graphics.direct3d11.compositing.fxaa.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.FxaaTFX), "Apply" );
            Add("flt.library.direct3d11.textureshader.Glow", typeof(SeldaVik.Nodes.Direct3D11.TextureShaderNode), typeof(void), "null" );
            // The stateful generic shape once more, paired with BoolAnimations and "FirstFrame".
            Add("flt.library.base.animation.firstframe.operator.root", typeof(SeldaVik.Core.Nodes.Automaton.RootStatefulOperatorNode<>), typeof(SeldaVik.Library.Animation.BoolAnimations), "FirstFrame" );
            Add("flt.library.maths.color.setalpha.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.ColorFunctors), "SetAlpha" );
            // DiscBlur is paired with the member text "Pixelize", the same text used for
            // FastPixelizerOrBlurUnit. The class in methodType is what separates the two.
            Add("flt.library.graphics.direct3d11.compositing.discblurunit.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.DiscBlur), "Pixelize" );
            // LayerShaderNode is registered here for a third time, after the bare
            // "renderlayershader" key and the ".RenderFlexCloth" key.
            Add("flt.library.direct3d11.renderlayershader.DrawPoints_Color", typeof(SeldaVik.Nodes.Direct3D11.LayerShaderNode), typeof(void), "null" );
            Add("flt.library.graphics.direct3d11.particles.getbufferview.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Particles.ParticleSystemFunctions), "GetBuffer" );
            Add("flt.library.graphics.direct3d11.layers.drawtexturedload.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.TexturedPixelLayer), "SolidColor" );
            Add("flt.library.graphics.direct3d11.particles.emitters.pixeltexture.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Particles.TexturePixelEmitterNode), "This" );
            Add("flt.library.graphics.direct3d11.texture.info.pixelcount.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.InfoTextures), "PixelCount" );
            // The final row uses the standalone shape. The table is complete once this call
            // returns, and no shown member adds to it later.
            Add("flt.library.direct3d11.forcefieldscale", typeof(SeldaVik.Nodes.Direct3D11.ForceFieldScaleShaderNode), typeof(void), "null" );
    }


        /// <summary>
        /// The only lookup that cannot throw for a missing key. Use it before GetType or GetInfo
        /// whenever the key comes from outside this table. A null argument still throws
        /// ArgumentNullException from ContainsKey.
        /// </summary>
        public bool Contains(string systemname)
        {
            return nodeList.ContainsKey(systemname);
        }

        /// <summary>
        /// This is an overload taking a string, so it sits beside the inherited parameterless
        /// object.GetType() rather than replacing it. A call with no arguments still returns the
        /// registry's own runtime type. For generic rows the result is an open definition.
        /// </summary>
        public Type GetType(string systemname)
        {
            // The indexer throws KeyNotFoundException for an unknown key, and this method does no
            // check of its own.
            return nodeList[systemname].nodeType;
        }

        /// <summary>
        /// Returns the stored row object itself. Assigning to its public fields changes what later
        /// GetType and GetInfo calls return for the same key.
        /// </summary>
        public NodeInfo GetInfo(string systemname)
        {
            // Throws KeyNotFoundException on a missing key, the same as GetType, so callers should
            // test with Contains first.
            return nodeList[systemname];
        }
    }
}

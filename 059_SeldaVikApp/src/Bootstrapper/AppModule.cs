/*
 * Registers the application's graph node, material, emitter, modifier and post-process types with
 * an Autofac container so they can be created by resolving them. Autofac calls Load when the
 * module is added to a ContainerBuilder with RegisterModule, and the registrations take effect
 * once that builder is built. Every registration here is a bare RegisterType<T>(), which exposes
 * each type only as its own concrete type and does not tie it to any interface or base class.
 * Distinct types do not depend on one another's registration order, so lines can be regrouped
 * freely.
 */
using Autofac;
using SeldaVik.Core;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.App.Bootstrapper
{
    /// <summary>
    /// Extends Autofac's Module so that a bootstrapper can add the whole node catalogue with one
    /// RegisterModule call instead of repeating these registrations.
    /// </summary>
    public class AppModule : Module
    {

        /// <summary>
        /// Only records registrations; no constructor runs here. A node's constructor dependencies
        /// are checked when the node is resolved, so a missing dependency fails at Resolve time,
        /// not while the container is built.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // With no lifetime modifier, Autofac's default applies: every Resolve of a type
            // creates a new instance. If graph code depends on two nodes of one kind being
            // separate objects, adding SingleInstance here would break that.
            builder.RegisterType<Nodes.Automaton.FileAudioNodeMinim>();

            // This unqualified name is found through the using directives or the enclosing
            // namespaces. The entries below that start with "Nodes." are looked up from the
            // enclosing namespaces outward, so moving this class into another namespace can make
            // them bind to different types or stop compiling.
            builder.RegisterType<RootFunctionOperatorNode>();
            builder.RegisterType<Nodes.RootPatch.SwitchTextureNode>();
            builder.RegisterType<Nodes.RootPatch.RenderWindowNode>();

            builder.RegisterType<Nodes.SceneGraph.FileTextureAsyncNode>();

            builder.RegisterType<Nodes.DX11.SceneGraphNodeInstance>();
            builder.RegisterType<SeldaVik.DX11.SceneGraph.Nodes.SceneGraphDefferedNode>();

            builder.RegisterType<EvveTo.Nodes.Materials.InstancedBufferFunctionMaterialNode>();
            builder.RegisterType<Nodes.DX11.SceneGraph.GeometryStructuredBufferNode>();

            builder.RegisterType<Nodes.DX11.SolidOnlyNode>();

            builder.RegisterType<SeldaVik.DX11.Nodes.ParticleSystemNode>();
            builder.RegisterType<SeldaVik.DX11.Nodes.RandomEmitterNode>();

            builder.RegisterType<SeldaVik.DX11.SceneGraph.AlphaPassNode>();

            builder.RegisterType<Nodes.DX11.AlphaOnlyNode>();

            builder.RegisterType<SeldaVik.DX11.SceneGraph.Nodes.RenderStateBiasNode>();

            builder.RegisterType<SeldaVik.Patches.DX11.TransformCollectorNode>();
            builder.RegisterType<Nodes.DX11.SceneGraph.TransformerNode>();

            builder.RegisterType<Nodes.DX11.SceneGraph.Modifiers.CS.DisplaceVetexLibModifierNode>();
            // Each closed generic LibraryFunctionNode<...> is its own Autofac service. Only the
            // builder arguments listed in this method can be resolved, and a new builder type
            // needs its own line unless an open-generic RegisterGeneric registration is used.
            builder.RegisterType<SeldaVik.Core.DX11.Library.LibraryFunctionNode<SeldaVik.Core.DX11.DisplaceFunctionBuilder>>();
            builder.RegisterType<SeldaVik.Nodes.DX11.SceneGraph.Geometry.Generators.GridGeneratorNode>();

            builder.RegisterType<Nodes.DX11.ToneMapNode>();
            builder.RegisterType<Nodes.DX11.FogNode>();

            builder.RegisterType<EvveTo.Nodes.Materials.SpriteMaterialArrayNode>();
            builder.RegisterType<Nodes.DX11.FileTexture>();
            builder.RegisterType<EvveTo.Nodes.Materials.TubeLineMaterialVelNode>();

            builder.RegisterType<Nodes.DX11.FXAANode>();
            builder.RegisterType<SeldaVik.DX11.Nodes.GravityNode>();
            builder.RegisterType<SeldaVik.DX11.Nodes.PlaneColliderNode>();
            builder.RegisterType<Nodes.DX11.SceneGraph.Geometry.Generators.IcoSpheredGeneratorNode>();
            builder.RegisterType<SeldaVik.Core.DX11.Library.LibraryFunctionNode<SeldaVik.Core.DX11.PixelMaterialBuilder>>();
            builder.RegisterType<Nodes.DX11.SceneGraph.Modifiers.CS.TetraCSModifierNode>();
            builder.RegisterType<SeldaVik.Core.DX11.Library.LibraryFunctionNode<SeldaVik.Core.DX11.OperatorFunctionBuilder>>();
            builder.RegisterType<EvveTo.Nodes.Materials.SpriteMaterialNode>();

            builder.RegisterType<SeldaVik.DX11.Nodes.GeometryEmitterNode>();
            builder.RegisterType<SeldaVik.DX11.Nodes.SizeJitterNode>();
            builder.RegisterType<SeldaVik.Core.DX11.Library.LibraryFunctionNode<SeldaVik.Core.DX11.ForceFieldFunctionBuilder>>();
            builder.RegisterType<SeldaVik.DX11.Nodes.LibraryFieldNode>();
            builder.RegisterType<SeldaVik.DX11.Nodes.TextureEmitterNode>();
            builder.RegisterType<SeldaVik.DX11.SceneGraph.Nodes.CameraLookAtNode>();
            builder.RegisterType<SeldaVik.DX11.Nodes.TesselatedGeometryEmitterNode>();

            builder.RegisterType<SeldaVik.DX11.SceneGraph.Nodes.SpriteAddNode>();
            builder.RegisterType<Nodes.DX11.StateBinderNode>();
            // ZSort is registered the same way as the classes with a Node suffix, so resolving it
            // also yields a fresh instance each time.
            builder.RegisterType<SeldaVik.DX11.Nodes.ZSort>();
            builder.RegisterType<SeldaVik.DX11.SceneGraph.Nodes.SpriteArrayNode>();

            builder.RegisterType<SeldaVik.DX11.Nodes.RandomSphereEmitterNode>();
            builder.RegisterType<SeldaVik.DX11.SceneGraph.Nodes.TesselatedSegmentsNode>();
            builder.RegisterType<Nodes.DX11.SceneGraph.Modifiers.CS.BuildVertexWeightModifierNode>();
            builder.RegisterType<EvveTo.Nodes.Materials.TubeLineMaterialCSNode>();
            builder.RegisterType<Nodes.DX11.SceneGraph.Modifiers.CS.FaceWeightModifierNode>();
            builder.RegisterType<Nodes.DX11.TransformViewNode>();
            builder.RegisterType<EvveTo.Nodes.Misc.RandomLightArrayNode>();
            builder.RegisterType<EvveTo.Nodes.Deffered.SpecularizerNode>();
            builder.RegisterType<Nodes.DX11.SceneGraph.Resources.ColorPaletteNode4>();
            builder.RegisterType<SeldaVik.DX11.SceneGraph.Nodes.CameraLookToNode>();

            builder.RegisterType<SeldaVik.DX11.Nodes.SphereColliderNode>();
            builder.RegisterType<SeldaVik.DX11.SceneGraph.DOFNode>();
            builder.RegisterType<SeldaVik.DX11.SceneGraph.BokehNode>();
            builder.RegisterType<SeldaVik.Nodes.SceneGraph.FolderTexture>();

            builder.RegisterType<SeldaVik.DX11.SceneGraph.Nodes.WireChannelNode>();
            builder.RegisterType<Nodes.DX11.SceneGraph.Modifiers.CS.FieldCSModifierNode>();

            builder.RegisterType<Nodes.DX11.SceneGraph.Particles.Behaviours.ColorizePaletteNode>();
            builder.RegisterType<Nodes.DX11.SceneGraph.Particles.Behaviours.AgeSizeCurveNode>();
            builder.RegisterType<Nodes.DX11.SceneGraph.Resources.ClipTextureNode>();
            // A patch type goes in the same container as the nodes, so code that resolves it gets
            // a transient instance built the same way.
            builder.RegisterType<SeldaVik.Core.SpreadFlow.RenderObject.SceneRenderObjectPatch>();
            builder.RegisterType<SeldaVik.DX11.SceneGraph.Nodes.LayerOutputNode>();
            builder.RegisterType<Nodes.DX11.SceneGraph.Modifiers.CS.RingCSModifierNode>();
            builder.RegisterType<SeldaVik.Core.DX11.Library.LibraryFunctionNode<SeldaVik.Core.DX11.TrianglePointBuilder>>();
            builder.RegisterType<SeldaVik.DX11.SceneGraph.Nodes.SceneGraphForwardNode>();
            builder.RegisterType<Nodes.SceneGraph.InletResourceNode>();
            builder.RegisterType<Nodes.DX11.CameraSpaceNode>();
            builder.RegisterType<SeldaVik.DX11.SceneGraph.Nodes.ConstantDrawerNode>();

            builder.RegisterType<Nodes.DX11.SceneGraph.Geometry.CPU.QuadNode>();
            builder.RegisterType<Nodes.DX11.SceneGraph.Resources.DiscDescriptorNode>();
            builder.RegisterType<SeldaVik.DX11.SceneGraph.Nodes.Camera2dNode>();
            builder.RegisterType<SeldaVik.DX11.SceneGraph.Nodes.DiscRendererNode>();

            // The root subpatch instance is registered alongside the nodes and can be resolved by
            // its concrete type like any of them.
            builder.RegisterType<SeldaVik.Graph.Model.Root.RootSubPatchNodeInstance>();


            builder.RegisterType<Nodes.DX11.HBAONode>();

            builder.RegisterType<EvveTo.Nodes.Deffered.LightEngineNode>();
            builder.RegisterType<SeldaVik.DX11.SceneGraph.Nodes.PointLightNode>();
            builder.RegisterType<Nodes.DX11.FogNoiseNode>();
            builder.RegisterType<Nodes.DX11.ScatterNode>();
            builder.RegisterType<Nodes.DX11.SceneGraph.Modifiers.CS.TetraUnfoldModifierNode>();
            builder.RegisterType<SeldaVik.Core.DX11.Library.LibraryFunctionNode<SeldaVik.Core.DX11.TrianglePredicateBuilder>>();
            builder.RegisterType<SeldaVik.DX11.SceneGraph.Nodes.RenderStateNode>();
            builder.RegisterType<Nodes.DX11.SceneGraph.Modifiers.CS.ShrinkStarModifierNode>();
            builder.RegisterType<SeldaVik.DX11.Nodes.VelocityDampNode>();
            builder.RegisterType<Nodes.DX11.SceneGraph.Modifiers.CS.SplitFaceCSModifierNode>();
            builder.RegisterType<EvveTo.Nodes.Materials.SplineSubMaterialNode>();
            // SPlineMaterialNode, SPlineSubMaterialNode and SplineSubMaterialNode differ only in
            // letter case. C# identifiers are case-sensitive, so these are separate types, and
            // each must be resolved under its exact name.
            builder.RegisterType<EvveTo.Nodes.Materials.SPlineMaterialNode>();
            builder.RegisterType<Nodes.SceneGraph.SubShaderScriptNode>();
            builder.RegisterType<SeldaVik.DX11.Nodes.NoiseForceNode>();
            builder.RegisterType<EvveTo.Nodes.Materials.SPlineSubMaterialNode>();
            builder.RegisterType<EvveTo.Nodes.Materials.SpriteNormalMapNode>();

            // Only the concrete type is registered, so a consumer asking for a base type or
            // interface of this upcast gets nothing from this line.
            builder.RegisterType<Nodes.DX11.SceneGraph.Resources.Upcasts.NormalMap>();


            builder.RegisterType<SeldaVik.DX11.Nodes.BrownianNode>();

            // ColorPaletteNode and ColorPaletteNode4 are different types, so registering both does
            // not make either one override the other.
            builder.RegisterType<Nodes.DX11.SceneGraph.Resources.ColorPaletteNode>();


            builder.RegisterType<Nodes.DX11.SceneGraph.NoiseEmitterFluid3d>();
            builder.RegisterType<SeldaVik.DX11.Nodes.MarchingCubesGeneratorGeometry>();

            builder.RegisterType<Nodes.DX11.FluidSolver3dSdfTexture>();
            builder.RegisterType<Nodes.SceneGraph.FluidSolver3dNode>();
            builder.RegisterType<Nodes.DX11.SceneGraph.Geometry.Generators.CylinderGeneratorNode>();
            // If a type is registered twice as the same service, Autofac resolves the later
            // registration by default. Adding a type that already appears above would therefore
            // change which registration wins, not add a second node kind.
            builder.RegisterType<Nodes.DX11.SceneGraph.Modifiers.CS.SmoothNormalsNode>();
        }
    }
}

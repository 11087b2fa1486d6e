/*
 * Wraps GPU geometry modifiers as graph operator nodes, each following the same lifecycle. The
 * constructor builds a worker: a face or vertex host loaded from a shader path, or a generator
 * built from shader collections created by the device's factory. The operator method `This` copies
 * the current pin values onto that worker and returns a delegate bound to an `Apply` method.
 * Callers invoke that delegate with a `GeometryModifierContext`, so `This` must run before the
 * delegate is used. `Dispose` disposes the worker or releases the collections back to the factory.
 */
using System;
using SharpDX;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Core;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.IO;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Runs the SubdivideTopBottom quad shader through one `FaceModifierHostWithParents`. Every
    /// delegate returned by `This` is bound to that same host. A later `This` call therefore
    /// changes the settings seen by delegates handed out earlier.
    /// </summary>
    [ServiceImporter]
    public class SubdivideTopBottomQuadModifier : IDisposable
    {
        /// <summary>
        /// Created once in the constructor and released only in `Dispose`. `This` mutates it on
        /// every evaluation instead of replacing it.
        /// </summary>
        FaceModifierHostWithParents modifierInstance;

        [DataSink]
        public QuadPredicateFunction PredicateFunction
        {
            // The property has only a setter. The incoming function is converted with
            // `GetPredicate()` at assignment time, so the host stores the converted predicate, not
            // the function object.
            set
            {
                modifierInstance.Predicate = value.GetPredicate();
            }
        }

        public SubdivideTopBottomQuadModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            // Only the device is checked for null here. The parts assembler and id provider are
            // passed to the host unchecked.
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
            modifierInstance = new FaceModifierHostWithParents(
                graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/quad/SubdivideTopBottom.fx", false);
        }

        [Metadata(
            "flt.library.graphics.direct3d11.gpugeometry.quads.subdividetopbottom",
            "SubdivideTopBottom", "Direct3D11", SubCategory = "Modifiers.Quad",
            Author = "devuser", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Title] string title,
            [Default(true)] bool enabled,
            [Default(1)] int iterationCount,
            GeometryModifierContext.ModifierSettings generationSettings,
            Spread<GeometryModifierDelegate> parentModifiers)
        {
            // These are plain assignments onto the shared host, so the values take effect the next
            // time the returned delegate runs.
            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            // `IterationCount` is a pin only on this node. The Window node below never assigns it.
            modifierInstance.IterationCount = iterationCount;
            modifierInstance.Settings = generationSettings;
            // A new delegate is created on each call, but it targets the same host `Apply`, so all
            // such delegates behave identically.
            return new GeometryModifierDelegate(modifierInstance.Apply);
        }

        public void Dispose()
        {
            // Receives the field by reference so the helper can act on the stored instance itself.
            Core.Utilities.SafeDispose(ref modifierInstance);
        }
    }

    /// <summary>
    /// Runs the Window quad shader through a `FaceModifierHostWithParents`. Besides the quad
    /// predicate, it accepts displace and operator functions, which are forwarded to the host as
    /// they arrive.
    /// </summary>
    [ServiceImporter]
    public class WindowQuadModifier : IDisposable
    {
        /// <summary>
        /// Shared by every delegate returned from `This`, just as in the subdivide node.
        /// </summary>
        FaceModifierHostWithParents modifierInstance;

        [DataSink]
        public QuadPredicateFunction PredicateFunction
        {
            set
            {
                modifierInstance.Predicate = value.GetPredicate();
            }
        }

        [DataSink]
        public DisplaceFunction DisplaceFunction
        {
            set
            {
                // Stored directly on the host without conversion. Compare the predicate sink,
                // which calls `GetPredicate()`.
                modifierInstance.DisplaceFunction = value;
            }
        }

        [DataSink]
        public OperatorFunction OperatorFunction
        {
            set
            {
                modifierInstance.OperatorFunction = value;
            }
        }

        public WindowQuadModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
            modifierInstance = new FaceModifierHostWithParents(
                graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/quad/Window.fx", false);
        }

        [Metadata(
            "flt.library.graphics.direct3d11.gpugeometry.quads.window",
            "Window", "Direct3D11", SubCategory = "Modifiers.Quad",
            Author = "devuser", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Title] string title,
            [Default(true)] bool enabled,
            [Default(1f)] Vector3 strength,
            GeometryModifierContext.ModifierSettings generationSettings,
            Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;

            // The strength pin is written into the settings before they reach the host, so it
            // replaces any `FixedDisplacementStrength` the incoming settings carried. For example,
            // a default strength of (1,1,1) reaches the host even if the upstream settings held
            // another value.
            generationSettings.FixedDisplacementStrength = strength;
            modifierInstance.Settings = generationSettings;
            return new GeometryModifierDelegate(modifierInstance.Apply);
        }

        public void Dispose()
        {
            Core.Utilities.SafeDispose(ref modifierInstance);
        }
    }

    /// <summary>
    /// Builds a per-face weight with the BuildFaceWeight shader. Unlike the quad nodes, the
    /// returned delegate targets this class's own `Apply`, which calls the host's `BuildFaceWeight`
    /// directly instead of the host's `Apply`.
    /// </summary>
    [ServiceImporter]
    public class WriteFaceWeightModifier : IDisposable
    {
        FaceModifierHostWithParents modifierInstance;

        /// <summary>
        /// Copied from the operator pin in `This` and read on every `Apply`. It selects which face
        /// weight `BuildFaceWeight` writes.
        /// </summary>
        int index;

        [DataSink]
        public DisplaceFunction DisplaceFunction { set { modifierInstance.DisplaceFunction = value; } }
        [DataSink]
        public OperatorFunction OperatorFunction { set { modifierInstance.OperatorFunction = value; } }
        [DataSink]
        public PointSelectorFunction PointSelectorFunction { set { modifierInstance.PointSelector = value; } }

        public WriteFaceWeightModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
            modifierInstance = new FaceModifierHostWithParents(
                graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/BuildFaceWeight.fx", false);
        }

        [Metadata(
            "flt.library.graphics.direct3d11.gpugeometry.buildfaceweight",
            "BuildFaceWeight", "Direct3D11", SubCategory = "Modifiers",
            Author = "devuser", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Title] string title,
            [Default(true)] bool enabled,
            int index,
            Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            this.index = index;
            // The delegate is bound to this object's `Apply`, so the weight index stored just
            // above is what that method uses.
            return new GeometryModifierDelegate(Apply);
        }

        /// <summary>
        /// Writes the face weight at the stored index, then runs the parents. When disabled, only
        /// the parents run.
        /// </summary>
        public void Apply(GeometryModifierContext modifierContext)
        {
            // The enabled flag lives on the host, not on this class. That is why both the check
            // and the parent list go through `modifierInstance`.
            if (!modifierInstance.Enabled)
            {
                modifierInstance.parentModifiers.ApplyAll(modifierContext);
                return;
            }

            // Runs before the parent chain, so the parents execute after the weight has been
            // written for this context.
            modifierInstance.Host.BuildFaceWeight(modifierContext, index);

            modifierInstance.parentModifiers.ApplyAll(modifierContext);
        }

        public void Dispose()
        {
            Core.Utilities.SafeDispose(ref modifierInstance);
        }
    }

    /// <summary>
    /// Morphs vertex positions toward a target geometry with the MorphVertex compute shader. It
    /// supplies a small constant buffer of strength and offset and binds the target's position
    /// buffer to the `VertexDisplaceHost` for the length of one dispatch.
    /// </summary>
    [ServiceImporter]
    public class MorphDisplaceHostNode : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        IShaderPartsAssembler partsAssembler;

        VertexDisplaceHost vertexHost;

        /// <summary>
        /// Sized for one `Vector2`, matching the layout of `parameters`. It is written from that
        /// field on every `Apply`.
        /// </summary>
        DynamicConstantBuffer cbSettings;

        Geometry targetGeometry;
        /// <summary>
        /// `X` holds the strength and `Y` holds the offset. With the defaults, strength 1 and
        /// offset 0, the buffer receives (1, 0).
        /// </summary>
        Vector2 parameters;

        /// <summary>
        /// Unlike the face-modifier nodes, this node keeps its enabled flag and parent list in its
        /// own fields, because the vertex host does not hold them.
        /// </summary>
        bool enabled;
        Spread<GeometryModifierDelegate> parentModifiers;

        [DataSink]
        public DisplaceFunction DisplaceFunction { set { vertexHost.DisplaceFunction = value; } }
        [DataSink]
        public OperatorFunction OperatorFunction { set { vertexHost.OperatorFunction = value; } }

        public MorphDisplaceHostNode(Direct3D11GraphicsDevice graphicsDevice,
                                     IShaderPartsAssembler partsAssembler,
                                     IUniqueIdProvider uniqueIdProvider,
                                     FileSystemProvider fsp)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            this.partsAssembler = partsAssembler;

            // Created before the vertex host and disposed after it in `Dispose`.
            cbSettings = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();

            vertexHost = new VertexDisplaceHost(this.graphicsDevice, partsAssembler, uniqueIdProvider,
                                               new ShaderDescriptor("/hosts/modifiers/vertex/MorphVertex.fx",
                                                                    ShaderByteCodeType.ComputeShader, "CS"));
        }

        [Metadata(
            "flt.library.graphics.direct3d11.gpugeometry.morphvertex",
            "VertexMorph", "Direct3D11", SubCategory = "Modifiers",
            Author = "devuser", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)] bool enabled,
            Geometry targetGeometry,
            [Default(1f)] float strength,
            float offset,
            Spread<GeometryModifierDelegate> parentModifiers)
        {
            this.enabled = enabled;
            this.targetGeometry = targetGeometry;
            this.parentModifiers = parentModifiers;

            // Only the CPU-side copy changes here. The GPU buffer is updated later, inside
            // `Apply`.
            parameters.X = strength;
            parameters.Y = offset;

            return new GeometryModifierDelegate(Apply);
        }

        void Apply(GeometryModifierContext modifierContext)
        {
            // When disabled, this returns before the parent chain. The parents therefore do not
            // run through this node at all in that state.
            if (!enabled)
                return;

            // The morph needs a target with a POSITION read view. A null target, or one without
            // such a view, skips the dispatch, but the parents below still run.
            if (targetGeometry != null && targetGeometry.TryGetReadView("POSITION", out RawBufferReadView targetPositionView))
            {
                var gctx = modifierContext.GraphicsContext;

                // The constant buffer is bound to compute slot 0 and then filled with the current
                // strength and offset. Rewriting it on each call is what lets a `This` call with
                // new values take effect on the next dispatch.
                gctx.ResourceBindings.AttachConstantBuffer(cbSettings, 0, ResourceBindingStageFlags.Compute);
                gctx.WriteConstantBuffer(cbSettings, ref parameters);

                // The target positions are bound to compute slot 1 only around the host's
                // dispatch. They are detached right afterwards, so later compute passes do not
                // find this view on that slot.
                gctx.ResourceBindings.AttachBufferReadView(targetPositionView, 1, ResourceBindingStageFlags.Compute);
                vertexHost.Apply(modifierContext);
                gctx.ResourceBindings.DetachResourceReadView(1, ResourceBindingStageFlags.Compute);
            }

            // This runs whenever the node is enabled, whether or not a morph dispatch happened.
            parentModifiers.ApplyAll(modifierContext);
        }

        public void Dispose()
        {
            // Disposes only the objects this node created. The device and parts assembler came
            // from the caller.
            Core.Utilities.SafeDispose(ref vertexHost);

            Core.Utilities.SafeDispose(ref cbSettings);
        }
    }

    /// <summary>
    /// Generates vertex normals with a `VertexNormalsGenerator`. The generator is built from two
    /// shader collections that the device factory creates here and that are released back to it in
    /// `Dispose`.
    /// </summary>
    [ServiceImporter]
    public class GenerateVertexNormalsModifier : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        VertexNormalsGenerator modifierInstance;
        BuildVertexConnectionShaders buildConnectionShaders;
        GenerateVertexNormalsShaders generateNormalsShaders;

        public GenerateVertexNormalsModifier(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;

            // The connection-building collection and the normal-generation collection are both
            // handed to the generator below. They must outlive it.
            buildConnectionShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BuildVertexConnectionShaders>();
            generateNormalsShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<GenerateVertexNormalsShaders>();

            modifierInstance = new VertexNormalsGenerator(
                graphicsDevice, buildConnectionShaders, generateNormalsShaders);
        }

        [Metadata(
            "flt.library.graphics.direct3d11.gpugeometry.generatenormals",
            "GenerateNormals", "Direct3D11", SubCategory = "Modifiers",
            Author = "devuser", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)] bool enabled,
            Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Enabled = enabled;
            // The parent list is stored on the generator, not on this class. The disabled branch
            // in `Apply` reads it back from there.
            modifierInstance.parentModifiers = parentModifiers;
            return new GeometryModifierDelegate(Apply);
        }

        /// <summary>
        /// The Enabled flag is checked here as well as being stored on the generator. When it is
        /// off, the generator is skipped but its parent chain still runs.
        /// </summary>
        public void Apply(GeometryModifierContext modifierContext)
        {
            if (!modifierInstance.Enabled)
            {
                modifierInstance.parentModifiers.ApplyAll(modifierContext);
                return;
            }

            // On the enabled path, this method does not call the parent chain itself. Only the
            // generator's `Apply` is invoked, with the parents it was given in `This`.
            modifierInstance.Apply(modifierContext);
        }

        public void Dispose()
        {
            // Each collection created in the constructor is returned to the same factory that
            // produced it.
            graphicsDevice.ShaderCollectionFactory.Release(buildConnectionShaders);
            graphicsDevice.ShaderCollectionFactory.Release(generateNormalsShaders);
        }
    }

    /// <summary>
    /// Generates vertex tangents with a `VertexTangentsGenerator`, built from a connection-building
    /// collection and a tangent collection. The tangent collection is held in the field named
    /// `generateNormalsShaders`.
    /// </summary>
    [ServiceImporter]
    public class GenerateVertexTangentsModifier : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        VertexTangentsGenerator modifierInstance;
        BuildVertexConnectionShaders buildConnectionShaders;
        GenerateVertexTangentsShaders generateNormalsShaders;

        public GenerateVertexTangentsModifier(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;

            buildConnectionShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BuildVertexConnectionShaders>();
            generateNormalsShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<GenerateVertexTangentsShaders>();

            modifierInstance = new VertexTangentsGenerator(
                graphicsDevice, buildConnectionShaders, generateNormalsShaders);
        }

        [Metadata(
            "flt.library.graphics.direct3d11.gpugeometry.generatetangents",
            "GenerateTangents", "Direct3D11", SubCategory = "Modifiers",
            Author = "devuser", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)] bool enabled,
            Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            return new GeometryModifierDelegate(Apply);
        }

        public void Apply(GeometryModifierContext modifierContext)
        {
            // Unlike the normals node, a disabled tangents node returns without running the parent
            // chain from here.
            if (!modifierInstance.Enabled)
                return;

            modifierInstance.Apply(modifierContext);
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(buildConnectionShaders);
            graphicsDevice.ShaderCollectionFactory.Release(generateNormalsShaders);
        }
    }

    /// <summary>
    /// Maps vertices from latitude and longitude onto a sphere through a `LatLongToSphere` worker.
    /// The worker uses a vertex-transform shader collection owned by this node.
    /// </summary>
    [ServiceImporter]
    public class LatLongToShereModifier : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        LatLongToSphere modifierInstance;
        TransformVertexShaders shaders;

        public LatLongToShereModifier(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;

            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TransformVertexShaders>();

            modifierInstance = new LatLongToSphere(graphicsDevice, shaders);
        }

        [Metadata(
            "flt.library.graphics.direct3d11.gpugeometry.latlongtosphere",
            "LatLongToSphere", "Direct3D11", SubCategory = "Modifiers",
            Author = "devuser", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)] bool enabled,
            [Default(1f)] float radius,
            Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            // The radius is copied onto the worker on every evaluation. With the default of 1, the
            // worker is given radius 1 each time `This` runs.
            modifierInstance.radius = radius;
            return new GeometryModifierDelegate(Apply);
        }

        public void Apply(GeometryModifierContext modifierContext)
        {
            // A disabled node returns immediately, so nothing runs through this delegate,
            // including the parents.
            if (!modifierInstance.Enabled)
                return;

            modifierInstance.Apply(modifierContext);
        }

        public void Dispose()
        {
            // The worker is disposed before the shader collection it was built with is released.
            modifierInstance.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }

    /// <summary>
    /// Converts per-object ids into weights through an `ObjectIdToWeight` worker. The worker uses
    /// an object-id weight shader collection owned by this node.
    /// </summary>
    [ServiceImporter]
    public class ObjectIdToWeightModifier : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        ObjectIdToWeight modifierInstance;
        ObjectIdWeightShaders shaders;

        public ObjectIdToWeightModifier(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;

            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ObjectIdWeightShaders>();

            modifierInstance = new ObjectIdToWeight(graphicsDevice, shaders);
        }

        [Metadata(
            "flt.library.graphics.direct3d11.gpugeometry.objectidtoweight",
            "ObjectIdToWeight", "Direct3D11", SubCategory = "Modifiers",
            Author = "devuser", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)] bool enabled,
            StructuredBufferReadView objectWeightView,
            int slot,
            bool perFace,
            [Default(1f)] float amount,
            Spread<GeometryModifierDelegate> parentModifiers)
        {
            // The worker receives the weight buffer view, target slot, per-face flag and amount in
            // one pass. It reads them when the delegate's `Apply` runs.
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            modifierInstance.amount = amount;
            modifierInstance.objectWeightBuffer = objectWeightView;
            modifierInstance.WeightSlot = slot;
            modifierInstance.PerFace = perFace;
            return new GeometryModifierDelegate(Apply);
        }

        public void Apply(GeometryModifierContext modifierContext)
        {
            // Disabled returns without touching the worker or the parent chain.
            if (!modifierInstance.Enabled)
                return;

            modifierInstance.Apply(modifierContext);
        }

        public void Dispose()
        {
            modifierInstance.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }

    /// <summary>
    /// Offsets vertices by values read from a structured buffer view through an `OffsetVertices`
    /// worker. The worker uses an offset shader collection owned by this node.
    /// </summary>
    [ServiceImporter]
    public class OffsetVerticesModifier : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        OffsetVertices modifierInstance;
        OffsetVertexShaders shaders;

        public OffsetVerticesModifier(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;

            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<OffsetVertexShaders>();

            modifierInstance = new OffsetVertices(graphicsDevice, shaders);
        }

        [Metadata(
            "flt.library.graphics.direct3d11.gpugeometry.offsetvertices",
            "OffsetVertices", "Direct3D11", SubCategory = "Modifiers",
            Author = "devuser", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)] bool enabled,
            StructuredBufferReadView readView,
            Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;

            // Only the view reference is stored here. The buffer contents are read when the
            // worker's `Apply` runs.
            modifierInstance.OffsetBuffer = readView;
            return new GeometryModifierDelegate(Apply);
        }

        public void Apply(GeometryModifierContext modifierContext)
        {
            if (!modifierInstance.Enabled)
                return;

            modifierInstance.Apply(modifierContext);
        }

        public void Dispose()
        {
            // The worker is disposed through the ref helper, and the shader collection is released
            // afterwards.
            Core.Utilities.SafeDispose(ref modifierInstance);
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }

    /// <summary>
    /// Projects planar UV coordinates through a `ProjectUVPlanar` worker. The worker uses a
    /// planar-projection shader collection owned by this node.
    /// </summary>
    [ServiceImporter]
    public class ProjectUVPlanarModifier : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        ProjectUVPlanar modifierInstance;
        PlanarProjectUVShaders shaders;

        public ProjectUVPlanarModifier(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;

            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<PlanarProjectUVShaders>();

            modifierInstance = new ProjectUVPlanar(graphicsDevice, shaders);
        }

        [Metadata(
            "flt.library.graphics.direct3d11.gpugeometry.projectuvplanar",
            "ProjectUVPlanar", "Direct3D11", SubCategory = "Modifiers",
            Author = "devuser", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)] bool enabled,
            Vector2 minBounds,
            Vector2 maxBounds,
            PlaneAxis axis,
            Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;

            // The minimum and maximum bounds, together with the axis, are copied onto the worker
            // here. The worker reads them when the delegate runs.
            modifierInstance.minBounds = minBounds;
            modifierInstance.maxBounds = maxBounds;
            modifierInstance.Axis = axis;
            return new GeometryModifierDelegate(Apply);
        }

        public void Apply(GeometryModifierContext modifierContext)
        {
            // Disabled returns before the worker runs, and the parents are not run from this
            // method either.
            if (!modifierInstance.Enabled)
                return;

            modifierInstance.Apply(modifierContext);
        }

        public void Dispose()
        {
            // The worker is disposed first, then the collection is returned to the factory that
            // created it.
            modifierInstance.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}

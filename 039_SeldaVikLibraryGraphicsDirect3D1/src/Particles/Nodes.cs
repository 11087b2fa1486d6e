/*
 * Wraps Direct3D11 particle behaviours, colliders and emitters as graph nodes. Apart from the
 * static EmitterFunctions, each class builds one object from the graphics device in its
 * constructor. On each call of This it copies the pin values onto that object and returns the same
 * instance, so settings persist between calls and Dispose releases it. EmitterFunctions instead
 * edits an emitter passed in. A few nodes add logic of their own: the spread face emitter runs one
 * shared emitter over many geometries and sums the counts, the pixel emitter remembers the last
 * transform, and the multi-shape emitter builds and caches a random position buffer.
 */
using System;
using SharpDX;
using SeldaVik;
using SeldaVik.Core;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
	/// <summary>
	/// Holds a single ForceByMass behaviour for the node's lifetime. This only toggles it and
	/// returns that same instance every time.
	/// </summary>
	[ServiceImporter]
    public class ForceByMassBehaviour : IDisposable
    {
        ForceByMass behaviour;

        public ForceByMassBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.behaviour = new ForceByMass(graphicsDevice);
        }

        public void Dispose()
        {
            behaviour.Dispose();
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.forcebymass", "ForceByMass", "Particles.Behaviours",
            SubCategory = "Direct3D11",
            Author = "Sample Author",
            Help = "",
            HeaderKey = "particles"
        )]
        [Operator(false)]
        public IParticleBehaviour This([DefaultAttribute(true)]bool enabled)
        {
            // Enabled is written on every evaluation, so the flag always mirrors the latest pin
            // value instead of being latched.
            behaviour.Enabled = enabled;
            return this.behaviour;
        }
    }
    
    /// <summary>
    /// Copies the noise pins onto one NoiseForceMultiplier instance. Nothing is validated here, so
    /// zero or negative frequency and force vectors reach the behaviour exactly as given.
    /// </summary>
    [ServiceImporter]
    public class NoiseForceMultiplierBehaviour : IDisposable
    {
        NoiseForceMultiplier behaviour;

        public NoiseForceMultiplierBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.behaviour = new NoiseForceMultiplier(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.noiseforcemultiplier", "NoiseForceMultiplier", "Particles.Behaviours",
            SubCategory = "Direct3D11",
            Author = "Sample Author",
            Help = "",
            HeaderKey = "particles"
        )]
        [Operator(false)]
        public IParticleBehaviour This([DefaultAttribute(true)]bool enabled,
            [DefaultAttribute(new float[] { 1f, 1f, 1f })]Vector3 frequency, Vector3 offset, [DefaultAttribute(new float[] { 0.1f, 0.1f, 0.1f })]Vector3 force)
        {
            behaviour.Enabled = enabled;
            behaviour.Frequency = frequency;
            behaviour.Offset = offset;
            // The force pin lands in Strength. Its declared default is 0.1 on each axis, while
            // frequency defaults to 1 on each axis and offset has no declared default.
            behaviour.Strength = force;

            return this.behaviour;
        }

        public void Dispose()
        {
            behaviour.Dispose();
        }
  }
    
    /// <summary>
    /// Same pattern as the other behaviour nodes: one ResetForce instance, created once, toggled by
    /// the enabled pin and returned unchanged otherwise.
    /// </summary>
    [ServiceImporter]
    public class ResetForceBehaviour : IDisposable
    {
        ResetForce behaviour;

        public ResetForceBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.behaviour = new ResetForce(graphicsDevice);
        }

        public void Dispose()
        {
            behaviour.Dispose();
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.resetforce", "ResetForce", "Particles.Behaviours",
            SubCategory = "Direct3D11",
            Author = "Sample Author",
            Help = "",
            HeaderKey = "particles"
        )]
        [Operator(false)]
        public IParticleBehaviour This([DefaultAttribute(true)]bool enabled)
        {
            behaviour.Enabled = enabled;
            return this.behaviour;
        }
    }

    /// <summary>
    /// The collider is created once and changed in place. A particle system that already holds it
    /// sees new box, transform and restitution values after the next evaluation, because it holds
    /// the same reference.
    /// </summary>
    [ServiceImporter]
    public class BoxColliderNode : IDisposable
    {
        BoxCollider collider;

        public BoxColliderNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.collider = new BoxCollider(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.colliders.box", "BoxCollider", "Particles.Colliders",
            SubCategory = "Direct3D11",
            Author = "Sample Author",
            Help = "",
            HeaderKey = "particlecollider"
        )]
        [Operator(false)]
        public IParticleCollider This(
            [DefaultAttribute(true)]bool enabled,
            BoundingBox boundingBox,
            Matrix transform,
            float restitution = 1f
            )
        {
            collider.Enabled = enabled;
            collider.Box = boundingBox;
            collider.Transform = transform;
            // Restitution defaults to 1 and is not clamped, so values above 1 or below 0 are
            // passed through unchanged.
            collider.Restitution = restitution;
            return this.collider;
        }

        public void Dispose()
        {
            collider.Dispose();
        }
    }
    
    /// <summary>
    /// Plane collider node; only the plane and restitution are set, and there is no transform pin,
    /// unlike the box collider.
    /// </summary>
    [ServiceImporter]
    public class PlaneColliderNode : IDisposable
    {
        PlaneCollider collider;

        public PlaneColliderNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.collider = new PlaneCollider(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.colliders.plane", "PlaneCollider", "Particles.Colliders",
            SubCategory = "Direct3D11",
            Author = "Sample Author",
            Help = "",
            HeaderKey = "particlecollider"
        )]
        [Operator(false)]
        public IParticleCollider This(
            [DefaultAttribute(true)]bool enabled,
            Plane plane,
            float restitution = 1f
            )
        {
            collider.Enabled = enabled;
            collider.Plane = plane;
            collider.Restitution = restitution;
            return this.collider;
        }

        public void Dispose()
        {
            collider.Dispose();
        }
    }
    
    /// <summary>
    /// Sphere collider node; the bounding sphere is taken as given, with no separate transform
    /// applied here.
    /// </summary>
    [ServiceImporter]
    public class SphereColliderNode : IDisposable
    {
        SphereCollider collider;

        public SphereColliderNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.collider = new SphereCollider(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.colliders.sphere", "SphereCollider", "Particles.Colliders",
            SubCategory = "Direct3D11",
            Author = "Sample Author",
            Help = "",
            HeaderKey = "particlecollider"
        )]
        [Operator(false)]
        public IParticleCollider This(
            [DefaultAttribute(true)]bool enabled,
            BoundingSphere boundingSphere,
            float restitution = 1f
            )
        {
            collider.Enabled = enabled;
            collider.Sphere = boundingSphere;
            collider.Restitution = restitution;
            return this.collider;
        }

        public void Dispose()
        {
            collider.Dispose();
        }
    }
    
    /// <summary>
    /// Holds helper functions that modify an existing WorldTextureEmitter instead of owning one.
    /// </summary>
    [FunctionLibrary("Emitter functions")]
    public static class EmitterFunctions
    {
        [Metadata("flt.library.particles.worldemitter.setemitcount", "SetEmitCount", "PArticles.WorldEmitter",
            Author = "Seldavik", Help = "")]
        [Operator(false)]
        public static WorldTextureEmitter Do(WorldTextureEmitter emitter, int newCount = 32, bool enabled = true)
        {
            // Both conditions must hold. When disabled or given null, the emitter is returned
            // untouched, so a null input flows through as null. newCount is not range-checked, so
            // zero or negative values are written as given.
            if (enabled && emitter != null)
            {
                emitter.MaxEmitCount = newCount;
            }

            return emitter;
        }
    }
    
    [ServiceImporter]
    public class GeometryEmitterNode : IDisposable
    {
        GeometryEmitter emitter;

        public GeometryEmitterNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.emitter = new GeometryEmitter(graphicsDevice);
        }

        public void Dispose()
        {
            // The emitter field is passed by ref to the dispose helper, so the helper works on the
            // field itself rather than on a copy of the reference.
            SeldaVik.Core.Utilities.SafeDispose(ref this.emitter);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.emitters.geometry", "GeometryEmitter", "Particles",
            SubCategory = "Direct3D11",
            Author = "Sample Author",
            Help = "",
            HeaderKey = "particleemitter"
        )]
        [Operator(false)]
        public IParticleEmitter This(
            [DefaultAttribute(true)]bool enabled,
            SeldaVik.Graphics.Direct3D11.Geometry geometry,
            Matrix transform,

            [DefaultAttribute(new float[] { 1f, 1f, 1f, 1f })]Color4 baseColor,
            [DefaultAttribute(new float[] { 1f, 1f, 1f })]Vector3 normalToVelocityScale,
            
            GeometryEmitter.EmitMode emitMode,
            [DefaultAttribute(32)]int fixedEmitCount,
            bool Randomize,
            int RandomSeed,
            Texture2dReadView texture,
            int emitterID
            )
        {
            // Every pin is reassigned on each call with no change detection, so the emitter's
            // state always equals the most recent inputs.
            emitter.Enabled = enabled;
            emitter.Geometry = geometry;
            emitter.Transform = transform;
            emitter.BaseColor = baseColor;
            emitter.InputTexture = texture;
            emitter.VelocityScale = normalToVelocityScale;
            emitter.EmitterID = emitterID;
            emitter.Randomize = Randomize;

            emitter.Mode = emitMode;
            emitter.Seed = RandomSeed;
            emitter.FixedEmitCount = fixedEmitCount;
            return this.emitter;
        }
    }
    
    /// <summary>
    /// Face-based variant of the geometry emitter. It has a barycentric offset pin in place of the
    /// mode, count and random seed pins.
    /// </summary>
    [ServiceImporter]
    public class GeometryFaceEmitterNode : IDisposable
    {
        GeometryFaceEmitter emitter;

        public GeometryFaceEmitterNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.emitter = new GeometryFaceEmitter(graphicsDevice);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.emitter);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.emitters.geometryface", "GeometryFaceEmitter", "Particles",
            SubCategory = "Direct3D11",
            Author = "Sample Author",
            Help = "",
            HeaderKey = "particleemitter"
        )]
        [Operator(false)]
        public IParticleEmitter This(
            [DefaultAttribute(true)]bool enabled,
            Geometry geometry,
            Matrix transform,

            [DefaultAttribute(new float[] { 1f, 1f, 1f, 1f })]Color4 baseColor,
            [DefaultAttribute(new float[] { 1f, 1f, 1f })]Vector3 normalToVelocityScale,
            
            Texture2dReadView texture,
            int emitterID,
            int baryCentricOffset
            )
        {
            emitter.Enabled = enabled;
            emitter.Geometry = geometry;
            emitter.Transform = transform;
            emitter.BaseColor = baseColor;
            emitter.InputTexture = texture;
            emitter.VelocityScale = normalToVelocityScale;
            emitter.EmitterID = emitterID;
            // The pin spelled baryCentricOffset maps to BarycentricOffset and is an integer passed
            // through without checks.
            emitter.BarycentricOffset = baryCentricOffset;

            return this.emitter;
        }
    }
    
    /// <summary>
    /// Emits from many geometries with one shared GeometryFaceEmitter. Per-slice geometry and
    /// transforms are kept on the wrapper and applied one by one inside Emit.
    /// </summary>
    [ServiceImporter]
    public class GeometryFaceEmitterNodeSpread : IDisposable
    {
        /// <summary>
        /// IParticleEmitter wrapper that the outer node returns. It owns the shared face emitter
        /// and replays it once per geometry slice.
        /// </summary>
        public class InternalEmitter : IParticleEmitter
        {
            public GeometryFaceEmitter emitter;
            /// <summary>
            /// Set by the outer node's This before Emit runs. Emit reads geometry and mats with the
            /// same index.
            /// </summary>
            public Spread<Geometry> geometry;
            public Spread<Matrix> mats;

            public InternalEmitter(GeometryFaceEmitter emitter)
            {
                this.emitter = emitter;
            }
            /// <summary>
            /// Runs the shared emitter once per slice and returns a single static result whose
            /// count is the sum of the slices' static counts. For example, three slices returning
            /// static counts 10 and 5 and one non-static result give a total of 15.
            /// </summary>
            public ParticleEmitterResult Emit(Direct3D11GraphicsContext graphicsContext, ParticleEmitterContext emitterContext)
            {
                if (emitter.Enabled)
                {
                    // Only the attributes of the last static result survive, because each static
                    // slice overwrites this value.
                    ParticleAttribute particleAttribute = default;
                    uint count = 0;
                    
                    // The loop length comes from geometry alone. mats is indexed with the same i,
                    // so the transform spread is expected to line up with the geometry spread.
                    for (int i = 0; i < geometry.SliceCount; i++)
                    {
                        // The shared emitter is reconfigured before each Emit. After the loop it
                        // still holds the last slice's geometry and transform.
                        emitter.Geometry = geometry[i];
                        emitter.Transform = mats[i];
                        
                        var res = emitter.Emit(graphicsContext, emitterContext);
                        // Results of any other kind add nothing to the count or the attributes.
                        if (res.ResultKind == ParticleEmitterResult.ResultType.Static)
                        {
                            count += res.staticResult.ElementCount;
                            particleAttribute = res.WrittenAttributes;
                        }
                    }
                    
                    // An empty geometry spread reaches here with count 0 and default attributes,
                    // still reported as a static result.
                    return ParticleEmitterResult.Static(count, particleAttribute);
                }
                else
                    return ParticleEmitterResult.DidNotRun();
            }
            public void Dispose()
            {
                // Disposing the wrapper disposes the shared face emitter. The outer node's Dispose
                // delegates to this.
                this.emitter.Dispose();
            }
            public string Name
            {
                get
                {
                    return "Internal";
                }
            }
        }
        
        InternalEmitter emitter;

        public GeometryFaceEmitterNodeSpread(Direct3D11GraphicsDevice graphicsDevice)
        {
            // The face emitter is created here and handed to the wrapper, which owns it from then
            // on.
            this.emitter = new InternalEmitter(new GeometryFaceEmitter(graphicsDevice));
        }

        public void Dispose()
        {
            this.emitter.Dispose();
        }
        
        [Metadata("flt.library.graphics.direct3d11.particles.emitters.geometryfacespread", "GeometryFaceSpreadEmitter", "Particles",
            SubCategory = "Direct3D11",
            Author = "Sample Author",
            Help = "",
            HeaderKey = "particleemitter"
        )]
        [Operator(false)]
        public IParticleEmitter This(
            [DefaultAttribute(true)]bool enabled,
            Spread<Geometry> geometry,
            Spread<Matrix> transform,

            [DefaultAttribute(new float[] { 1f, 1f, 1f, 1f })]Color4 baseColor,
            [DefaultAttribute(new float[] { 1f, 1f, 1f })]Vector3 normalToVelocityScale,
            
            Texture2dReadView texture,
            int emitterID,
            int baryCentricOffset
            )
        {
            // Settings common to all slices go straight to the shared face emitter. Geometry and
            // transforms go to the wrapper fields that Emit walks through.
            emitter.emitter.Enabled = enabled;
            emitter.geometry = geometry;
            emitter.mats = transform;
            emitter.emitter.BaseColor = baseColor;
            emitter.emitter.InputTexture = texture;
            emitter.emitter.VelocityScale = normalToVelocityScale;
            emitter.emitter.EmitterID = emitterID;
            emitter.emitter.BarycentricOffset = baryCentricOffset;

            return this.emitter;
        }
    }
    
    /// <summary>
    /// Pixel emitter node that also supplies a previous-frame transform when storeMatrixForVelocity
    /// is set.
    /// </summary>
    [ServiceImporter]
    public class GeometryPixelEmitterNode : IDisposable
    {
        GeometryPixelEmitter emitter;
        /// <summary>
        /// Holds the transform from the last call made with storeMatrixForVelocity set.
        /// </summary>
        Matrix previousTransform;
        /// <summary>
        /// Stays true until the first call with storeMatrixForVelocity set, so that call has no
        /// earlier transform to use.
        /// </summary>
        bool first = true;

        public GeometryPixelEmitterNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.emitter = new GeometryPixelEmitter(graphicsDevice);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.emitter);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.emitters.geometrypixel", "GeometryPixelEmitter", "Particles",
            SubCategory = "Direct3D11",
            Author = "Sample Author",
            Help = "",
            HeaderKey = "particleemitter"
        )]
        [Operator(false)]
        public IParticleEmitter This(
            [DefaultAttribute(true)]bool enabled,
            Geometry geometry,
            Camera camera,
            Matrix transform,
            bool storeMatrixForVelocity,

            [DefaultAttribute(new float[] { 1f, 1f, 1f, 1f })]Color4 baseColor,
            [DefaultAttribute(new float[] { 1f, 1f, 1f })]Vector3 normalToVelocityScale,
            [DefaultAttribute(new float[] { 1f, 1f, 1f })]Vector3 matrixToVelocityScale,
            
            Texture2dReadView texture,
            [DefaultAttribute(400)]int defaultWidth,
            [DefaultAttribute(300)]int defaultHeight,
            Texture2dDepthView depthTexture,
            GeometryPixelEmitter.DepthMode depthMode,
            int emitterID
            )
        {
            // View is multiplied before projection, in the row-vector order used by SharpDX
            // matrices. With no camera, the identity is used.
            var viewProj = camera != null ? camera.ViewMatrix * camera.ProjectionMatrix : Matrix.Identity;

            emitter.Enabled = enabled;
            emitter.Geometry = geometry;
            emitter.ViewProjectionMatrix = viewProj;
            emitter.Transform = transform;
            emitter.BaseColor = baseColor;
            emitter.InputTexture = texture;
            emitter.VelocityNormalFactor = normalToVelocityScale;
            emitter.EmitterID = emitterID;
            emitter.VelocityTransformFactor = matrixToVelocityScale;
            // The viewport always starts at the origin and takes its size from the width and
            // height pins, which default to 400 by 300.
            emitter.Viewport = new ViewportF(0f, 0f, defaultWidth, defaultHeight);
            emitter.DepthTexture = depthTexture;
            emitter.ReadDepthMode = depthMode;

            // Example: calls with transforms A, then B, then C set PreviousTransform to A, A, B.
            // The first call pairs A with itself because nothing was stored before.
            if (storeMatrixForVelocity)
            {
                if (first)
                {
                    emitter.PreviousTransform = transform;
                    previousTransform = transform;
                    first = false;
                }
                else
                {
                    emitter.PreviousTransform = previousTransform;
                    previousTransform = transform;
                }
            }
            else
            {
                // Previous and current are the same here. The stored field and the first flag are
                // not touched, so switching storing back on later uses the transform saved before
                // it was switched off.
                emitter.PreviousTransform = transform;
            }

            return this.emitter;
        }
    }
    
    /// <summary>
    /// Strand emitter node; besides the geometry emitter pins, it sets strand length, step and
    /// direction.
    /// </summary>
    [ServiceImporter]
    public class GeometryStrandEmitterNode : IDisposable
    {
        GeometryStrandEmitter emitter;

        public GeometryStrandEmitterNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.emitter = new GeometryStrandEmitter(graphicsDevice);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.emitter);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.emitters.geometrystrand", "GeometryStrandEmitter", "Particles",
            SubCategory = "Direct3D11",
            Author = "Sample Author",
            Help = "",
            HeaderKey = "particleemitter"
        )]
        [Operator(false)]
        public IParticleEmitter This(
            [DefaultAttribute(true)]bool enabled,
            Geometry geometry,
            Matrix transform,

            [DefaultAttribute(new float[] { 1f, 1f, 1f, 1f })]Color4 baseColor,
            
            GeometryStrandEmitter.EmitMode emitMode,
            [DefaultAttribute(32)]int fixedEmitCount,
            [DefaultAttribute(8)]int strandResolution,
            [DefaultAttribute(0.1f)]float strandStepSize,
            [DefaultAttribute(1f)]float directionToNormal,
            [DefaultAttribute(new float[] { 0f, -1f, 0f })]Vector3 fixedDirection,
            bool pinFirst,
            bool Randomize,
            int RandomSeed,
            Texture2dReadView texture,
            int emitterID
            )
        {
            emitter.Enabled = enabled;
            emitter.Geometry = geometry;
            emitter.Transform = transform;
            emitter.BaseColor = baseColor;
            emitter.InputTexture = texture;
            emitter.EmitterID = emitterID;
            emitter.Randomize = Randomize;

            emitter.Mode = emitMode;
            emitter.Seed = RandomSeed;
            emitter.FixedEmitCount = fixedEmitCount;
            
            // The step-size pin is stored as StrandDistance and pinFirst as Pin, with defaults of
            // 0.1 and false respectively.
            emitter.StrandDistance = strandStepSize;
            emitter.StrandResolution = strandResolution;
            emitter.Pin = pinFirst;
            // These two are plain fields on the emitter and are assigned directly, like the
            // properties above.
            emitter.directionToNormal = directionToNormal;
            emitter.fixedDirection = fixedDirection;
            return this.emitter;
        }
    }
    
    /// <summary>
    /// Emits from a cached buffer of random positions shaped as a box, a solid sphere or a sphere
    /// surface. The buffer is rebuilt only when the element count or the shape changes.
    /// </summary>
    [ServiceImporter]
    public class MultiShapeEmitter : IDisposable
    {
        /// <summary>
        /// Chooses how the cached random positions are reshaped when the buffer is built.
        /// </summary>
        public enum ShapeType
        {
            Box,
            Sphere,
            SphereSurface
        }
        
        /// <summary>
        /// Kept because the position buffer may have to be recreated inside This, long after
        /// construction.
        /// </summary>
        Direct3D11GraphicsDevice graphicsDevice;
        MultiBufferPositionEmitter emitter;
        /// <summary>
        /// The buffer and its read view are created together and disposed together. The read view's
        /// ElementCount is what later calls compare against.
        /// </summary>
        ImmutableStructuredBuffer emitBuffer;
        StructuredBufferReadView emitBufferReadView;
        /// <summary>
        /// The shape the current buffer was built for. It starts as Box, the enum's default value,
        /// until the first build.
        /// </summary>
        ShapeType oldShapeType;

        public MultiShapeEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.emitter = new MultiBufferPositionEmitter(graphicsDevice);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.emitter);
            SeldaVik.Core.Utilities.SafeDispose(ref this.emitBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.emitBufferReadView);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.emitters.multishapeemitter", "MultiShapeEmitter", "Particles",
            SubCategory = "Direct3D11",
            Author = "Sample Author",
            Help = "",
            HeaderKey = "particleemitter"
        )]
        [Operator(false)]
        public IParticleEmitter This(
            [Order(2)]Matrix emitterTransform,
            
            bool enabled = true,
            ShapeType shapeType = ShapeType.Box,
            
            int emitCount = 1024,
			int emitOffset = 0,

            StructuredBufferReadView emitLocationBuffer = null,
            StructuredBufferReadView emitScaleBuffer = null,
            StructuredBufferReadView emitColorBuffer = null,
            
            StructuredBufferReadView emitVelocityReadView = null,
            int maxElementCount = 65536
            )
        {
            // A rebuild is needed when maxElementCount or the shape differs from the cached
            // buffer. For example, changing maxElementCount from 65536 to 1024 disposes both
            // objects.
            if (emitBuffer != null)
            {
                if (emitBufferReadView.ElementCount != maxElementCount || oldShapeType != shapeType)
                {
                    // After disposal, the null check below is what triggers regeneration in the
                    // same call.
                    SeldaVik.Core.Utilities.SafeDispose(ref this.emitBuffer);
                    SeldaVik.Core.Utilities.SafeDispose(ref this.emitBufferReadView);
                }
            }
            
            if (emitBuffer == null)
            {
                oldShapeType = shapeType;
                
                // tmp holds maxElementCount random vectors, which the shape branches then reshape.
                var tmp = RandomGenerator.GenerateVector3(maxElementCount, 0, 1f);
                if (oldShapeType == ShapeType.Sphere)
                {
					// Created without an explicit seed, so the solid-sphere layout is not
					// repeatable between builds.
					var rnd = new Random();
                	for (int i = 0; i < tmp.Length; i++)
                	{
                		// Points already within radius 0.5 are kept. Longer ones are moved along
                		// their own direction to a random radius below 0.5.
                		if (tmp[i].Length() > 0.5f)
                		{
                			// Example: (0.6, 0, 0.8) has length 1. With NextDouble at 0.4, it
                			// becomes the unit direction times 0.2, which is (0.12, 0, 0.16).
                			tmp[i] = Vector3.Normalize(tmp[i]) * 0.5f * (float)rnd.NextDouble();
                		}
                	}
				}
                else if (oldShapeType == ShapeType.SphereSurface)
                {
                	for (int i = 0; i < tmp.Length; i++)
                	{
                		// Every point is pushed to unit length, so all positions lie on a sphere
                		// of radius 1, twice the solid sphere's radius.
                		tmp[i] = Vector3.Normalize(tmp[i]);
                	}
                }

                // The reshaped array is uploaded once as an immutable buffer. Later calls reuse it
                // until one of the rebuild conditions holds.
                emitBuffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(tmp);
                emitBufferReadView = emitBuffer.AcquireReadView();
            }

            emitter.Enabled = enabled;
            // The position buffer is always the cached one. The other buffer pins default to null
            // and are forwarded as they are.
            emitter.EmitPositionBuffer = this.emitBufferReadView;
            emitter.EmitColorBuffer = emitColorBuffer;
            // emitOffset and emitCount are not checked against maxElementCount here.
            emitter.EmitOffset = emitOffset;
            emitter.EmitCount = emitCount;
            emitter.EmitterTransform = emitterTransform;
            emitter.EmitVelocityBuffer = emitVelocityReadView;
            emitter.EmitLocationBuffer = emitLocationBuffer;
            emitter.EmitScaleBuffer = emitScaleBuffer;

            return this.emitter;
        }
    }
    
    /// <summary>
    /// Emits from a position buffer supplied by the caller. This node has no enabled pin and never
    /// sets Enabled.
    /// </summary>
    [ServiceImporter]
    public class PositionBufferEmitter : IDisposable
    {
        BufferPositionEmitter emitter;

        public PositionBufferEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.emitter = new BufferPositionEmitter(graphicsDevice);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.emitter);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.emitters.positionbuffer", "PositionBufferEmitter", "Particles",
            SubCategory = "Direct3D11",
            Author = "Sample Author",
            Help = "",
            HeaderKey = "particleemitter"
        )]
        [Operator(false)]
        public IParticleEmitter This(
            StructuredBufferReadView positionBuffer,
            bool useFullBuffer = true,
            int customCount = 0
            )
        {
            emitter.EmitPositionBuffer = positionBuffer;
            
            // With useFullBuffer set, the count is null and customCount is ignored. Otherwise
            // customCount is used, including its default of 0.
            if (useFullBuffer)
                emitter.EmitCount = null;
            else
                emitter.EmitCount = customCount;
            
            return emitter;
        }
    }
    
    /// <summary>
    /// Screen-space emitter node; it forwards camera, textures and per-emitter constants to the
    /// ScreenSpaceEmitter.
    /// </summary>
    [ServiceImporter]
    public class ScreenSpaceEmitterNode : IDisposable
    {
        ScreenSpaceEmitter emitter;

        public ScreenSpaceEmitterNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.emitter = new ScreenSpaceEmitter(graphicsDevice);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.emitter);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.emitters.screenspace", "ScreenSpaceEmitter", "Particles",
            SubCategory = "Direct3D11",
            Author = "Sample Author",
            Help = "",
            HeaderKey = "particleemitter"
        )]
        [Operator(false)]
        public IParticleEmitter This(
            [DefaultAttribute(true)]bool enabled,
            Camera camera,
            Matrix transform,

            [DefaultAttribute(new float[] { 1f, 1f, 1f, 1f })]Color4 baseColor,
            
            Texture2dReadView inputTexture,
            Texture2dReadView normalTexture,
            Texture2dReadView depthTexture,
            Texture2dReadView customIdTexture,
            int emitterID
            )
        {
            emitter.Enabled = enabled;
            emitter.InputTexture = inputTexture;
            emitter.NormalTexture = normalTexture;
            emitter.DepthTexture = depthTexture;
            emitter.CustomIdTexture = customIdTexture;
            // These values are written straight into the emitter's bufferData fields rather than
            // through properties.
            emitter.bufferData.baseColor = baseColor;
            emitter.bufferData.Transform = transform;
            // The cast wraps negative IDs; for example, -1 becomes 4294967295.
            emitter.bufferData.EmitterID = (uint)emitterID;
            // The camera reference is stored as given, possibly null, with no view-projection
            // computed here, unlike the pixel emitter.
            emitter.camera = camera;
            return this.emitter;
        }
    }
}

/*
 * Wraps twelve GPU particle behaviours as operator nodes: bounds, colour by age, velocity, force
 * and density, kinematic transform, origin morph, size by age, velocity damping, and force scaled
 * by age, by a custom buffer or by emitter id. Each wrapper builds its behaviour once from the
 * Direct3D11 device and copies the node inputs onto it in This. It then returns that same
 * instance, so repeated calls reconfigure one object instead of creating new ones. Every Dispose
 * in this file passes the field by reference to the shared dispose helper.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime.Attributes;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// Bounds node: a box given by minimum and maximum corners, plus a mode chosen from
    /// Bounds.BoundsMode.
    /// </summary>
    [ServiceImporter]
    public class BoundsBehaviour : IDisposable
    {
        private Bounds behaviour;

        public BoundsBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.behaviour = new Bounds(graphicsDevice);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.behaviour);
        }

        /// <summary>
        /// The default box runs from -10 to 10 on each axis, 20 units per side centred on the
        /// origin. The mode defaults to default(Bounds.BoundsMode), the enum's zero value. The
        /// corners are passed through unchanged, so nothing here reorders them if the minimum
        /// exceeds the maximum.
        /// </summary>
        [Metadata(
            "flt.library.graphics.direct3d11.particles.behaviours.bounds",
            "Bounds",
            "Particles.Behaviours",
            SubCategory = "Direct3D11",
            Author = "daldetro",
            Help = "")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            [Default(default(Bounds.BoundsMode))] Bounds.BoundsMode mode,
            [Default(new float[] { -10f, -10f, -10f })] SharpDX.Vector3 minimumBounds,
            [Default(new float[] { 10f, 10f, 10f })] SharpDX.Vector3 maximumBounds
                                      )
        {
            this.behaviour.Enabled = enabled;
            this.behaviour.Mode = mode;
            this.behaviour.MinimumBounds = minimumBounds;
            this.behaviour.MaximumBounds = maximumBounds;
            // Returns the field itself, so a graph that keeps the result sees later changes to
            // mode or corners.
            return this.behaviour;
        }
    }

    /// <summary>
    /// Colour by age node, driven by a 1D curve texture and its sampler.
    /// </summary>
    [ServiceImporter]
    public class ColorByAgeBehaviour : IDisposable
    {
        private ColorByAge behaviour;

        public ColorByAgeBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.behaviour = new ColorByAge(graphicsDevice);
        }
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.behaviour);
        }

        /// <summary>
        /// Speed defaults to 1. The colour write mode comes from ColorByAgeShaders and has no
        /// default, so it must always be supplied.
        /// </summary>
        [Metadata(
            "flt.library.graphics.direct3d11.particles.behaviours.colorbyage",
            "ColorByAge",
            "Particles.Behaviours",
            SubCategory = "Direct3D11",
            Author = "daldetro",
            Help = "",
            HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            Texture1dReadView curveTexture,
            SamplerState CurveSampler,
            ColorByAgeShaders.ColorWriteMode colorWriteMode,
            float speed = 1.0f
            )
        {
            this.behaviour.Enabled = enabled;
            this.behaviour.Speed = speed;
            this.behaviour.ColorWriteMode = colorWriteMode;
            this.behaviour.CurveTexture = curveTexture;
            this.behaviour.CurveSampler = CurveSampler;
            return this.behaviour;
        }
    }

    /// <summary>
    /// Same shape as the colour by age node, but with a factor in place of a speed.
    /// </summary>
    [ServiceImporter]
    public class ColorByVelocityBehaviour : IDisposable
    {
        private ColorByVelocity behaviour;

        public ColorByVelocityBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.behaviour = new ColorByVelocity(graphicsDevice);
        }
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.behaviour);
        }

        /// <summary>
        /// Its write mode enum comes from ColorByVelocityShaders, a different type from the age and
        /// force variants, so the values cannot be passed between those nodes.
        /// </summary>
        [Metadata(
            "flt.library.graphics.direct3d11.particles.behaviours.colorbyvelocity",
            "ColorByVelocity",
            "Particles.Behaviours",
            SubCategory = "Direct3D11",
            Author = "daldetro",
            Help = "",
            HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            Texture1dReadView curveTexture,
            SamplerState CurveSampler,
           ColorByVelocityShaders.ColorWriteMode colorWriteMode,
            float factor = 1.0f
                                      )
        {
            this.behaviour.Enabled = enabled;
            this.behaviour.Factor = factor;
            this.behaviour.ColorWriteMode = colorWriteMode;
            this.behaviour.CurveTexture = curveTexture;
            this.behaviour.CurveSampler = CurveSampler;
            return this.behaviour;
        }
    }

    /// <summary>
    /// Colour density node that reads a 3D density texture placed in space by a volume matrix.
    /// </summary>
    [ServiceImporter]
    public class ColorDensityBehaviour : IDisposable
    {
        private ColorDensity behaviour;

        public ColorDensityBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.behaviour = new ColorDensity(graphicsDevice);
        }
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.behaviour);
        }

        /// <summary>
        /// densityFactor defaults to 1; the texture, sampler and matrix have no defaults.
        /// </summary>
        [Metadata(
            "flt.library.graphics.direct3d11.particles.behaviours.colordensity",
            "ColorDensity",
            "Particles.Behaviours",
            SubCategory = "Direct3D11",
            Author = "daldetro",
            Help = "",
            HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            Texture3dReadView densityTexture,
            SamplerState sampler,
            SharpDX.Matrix volumeTransform,
            float densityFactor = 1.0f
                                      )
        {
            this.behaviour.Enabled = enabled;
            this.behaviour.DensityTexture = densityTexture;
            this.behaviour.VolumeTransform = volumeTransform;
            this.behaviour.DensityFactor = densityFactor;
            this.behaviour.Sampler = sampler;
            return this.behaviour;
        }
    }

    /// <summary>
    /// Kinematic node that applies an offset matrix together with a velocity scale.
    /// </summary>
    [ServiceImporter]
    public class KinematicTransformBehaviour : IDisposable
    {
        private KinematicTransform behaviour;

        public KinematicTransformBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.behaviour = new KinematicTransform(graphicsDevice);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.behaviour);
        }

        /// <summary>
        /// velocityScale defaults to 1; the offset matrix has no default and must always be passed.
        /// </summary>
        [Metadata(
            "flt.library.graphics.direct3d11.particles.behaviours.kinematic",
            "Kinematic",
            "Particles.Behaviours",
            SubCategory = "Direct3D11",
            Author = "daldetro",
            Help = "",
            HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            SharpDX.Matrix offsetMatrix,
            float velocityScale = 1.0f
        )
        {

            this.behaviour.Enabled = enabled;
            this.behaviour.OffsetMatrix = offsetMatrix;
            this.behaviour.VelocityScale = velocityScale;

            return this.behaviour;
        }
    }

    /// <summary>
    /// Origin morph node, controlled by a single amount.
    /// </summary>
    [ServiceImporter]
    public class MorphOriginBehaviour : IDisposable
    {
        private MorphOrigin behaviour;

        public MorphOriginBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.behaviour = new MorphOrigin(graphicsDevice);
        }
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.behaviour);
        }

        /// <summary>
        /// amount is a required parameter with no Default attribute, unlike enabled.
        /// </summary>
        [Metadata(
            "flt.library.graphics.direct3d11.particles.behaviours.morphorigin",
            "MorphOrigin",
            "Particles.Behaviours",
            SubCategory = "Direct3D11",
            Author = "daldetro",
            Help = "",
            HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            float amount
                                      )
        {
            this.behaviour.Enabled = enabled;
            this.behaviour.Amount = amount;             
            return this.behaviour;
        }
    }

    /// <summary>
    /// Size by age node, using a curve texture and sampler like the colour by age node.
    /// </summary>
    [ServiceImporter]
    public class SizeByAgeBehaviour : IDisposable
    {
        private SizeByAge behaviour;
       
        public SizeByAgeBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.behaviour = new SizeByAge(graphicsDevice);
        }
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.behaviour);
        }

        /// <summary>
        /// Both speed and multiplier default to 1, so a call that gives only the texture and
        /// sampler uses neither scaling.
        /// </summary>
        [Metadata(
            "flt.library.graphics.direct3d11.particles.behaviours.sizebyage",
            "SizeByAge",
            "Particles.Behaviours",
            SubCategory = "Direct3D11",
            Author = "daldetro",
            Help = "",
            HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            Texture1dReadView curveTexture,
            SamplerState CurveSampler,
            float speed = 1.0f,
            float multiplier = 1.0f
            )
        {
            this.behaviour.Enabled = enabled;
            this.behaviour.Speed = speed;
            this.behaviour.Multiplier = multiplier;
            this.behaviour.CurveTexture = curveTexture;
            this.behaviour.CurveSampler = CurveSampler;
            return this.behaviour;
        }
    }

    /// <summary>
    /// The wrapper is named VelocityDampBehaviour, but the type it holds is DampVelocity.
    /// </summary>
    [ServiceImporter]
    public class VelocityDampBehaviour : IDisposable
    {
        private DampVelocity behaviour;

        public VelocityDampBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.behaviour = new DampVelocity(graphicsDevice);
        }
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.behaviour);
        }

        /// <summary>
        /// Defaults: damp value 1, a maximum velocity of 100 on each axis, and mode
        /// default(DampVelocity.Mode).
        /// </summary>
        [Metadata(
            "flt.library.graphics.direct3d11.particles.behaviours.dampvelocity",
            "DampVelocity",
            "Particles.Behaviours",
            SubCategory = "Direct3D11",
            Author = "daldetro",
            Help = "",
            HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            [Default(default(DampVelocity.Mode))] DampVelocity.Mode mode,
            [Default(1f)] float dampValue,
            [Default(new float[] { 100f, 100f, 100f })] SharpDX.Vector3 maxVelocity
                                      )
        {
            this.behaviour.Enabled = enabled;
            // The property names differ from the parameter names: mode goes to BehaviourMode and
            // dampValue goes to DampAmount.
            this.behaviour.BehaviourMode = mode;
            this.behaviour.DampAmount = dampValue;
            this.behaviour.MaxVelocity = maxVelocity;
            return this.behaviour;
        }
    }

    /// <summary>
    /// Colour by force node, shaped like the colour by velocity node with a factor defaulting to 1.
    /// </summary>
    [ServiceImporter]
    public class ColorByForceBehaviour : IDisposable
    {
        private ColorByForce behaviour;

        public ColorByForceBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.behaviour = new ColorByForce(graphicsDevice);
        }
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.behaviour);
        }

        /// <summary>
        /// The write mode enum comes from ColorByForceShaders, separate from the other colour
        /// nodes' enums.
        /// </summary>
        [Metadata(
            "flt.library.graphics.direct3d11.particles.behaviours.colorbyforce",
            "ColorByForce",
            "Particles.Behaviours",
            SubCategory = "Direct3D11",
            Author = "daldetro",
            Help = "",
            HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            Texture1dReadView curveTexture,
            SamplerState CurveSampler,
           ColorByForceShaders.ColorWriteMode colorWriteMode,
            float factor = 1.0f
                                      )
        {
            this.behaviour.Enabled = enabled;
            this.behaviour.Factor = factor;
            this.behaviour.ColorWriteMode = colorWriteMode;
            this.behaviour.CurveTexture = curveTexture;
            this.behaviour.CurveSampler = CurveSampler;
            return this.behaviour;
        }
    }

    /// <summary>
    /// Force by age node with speed and gamma settings.
    /// </summary>
    [ServiceImporter]
    public class ForceByAgeBehaviour : IDisposable
    {
        private ForceByAge behaviour;

        public ForceByAgeBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.behaviour = new ForceByAge(graphicsDevice);
        }
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.behaviour);
        }

        /// <summary>
        /// Speed and gamma both default to 1.
        /// </summary>
        [Metadata(
            "flt.library.graphics.direct3d11.particles.behaviours.forcebyage",
            "ForceByAge",
            "Particles.Behaviours",
            SubCategory = "Direct3D11",
            Author = "daldetro",
            Help = "",
            HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            float speed = 1.0f,
            float gamma = 1.0f
                                      )
        {
            this.behaviour.Enabled = enabled;
            this.behaviour.Speed = speed;
            this.behaviour.Gamma = gamma;
            return this.behaviour;
        }
    }

    /// <summary>
    /// Scales force from a structured buffer view supplied by the caller.
    /// </summary>
    [ServiceImporter]
    public class ForceByCustomBehaviour : IDisposable
    {
        private ForceByCustomBuffer behaviour;

        public ForceByCustomBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.behaviour = new ForceByCustomBuffer(graphicsDevice);
        }
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.behaviour);
        }

        /// <summary>
        /// Only two inputs: the enabled flag and the buffer view, which is stored in
        /// CustomForceFactorBuffer.
        /// </summary>
        [Metadata(
            "flt.library.graphics.direct3d11.particles.behaviours.foprcebycustombuffer",
            "ForceByCustomBuffer",
            "Particles.Behaviours",
            SubCategory = "Direct3D11",
            Author = "daldetro",
            Help = "",
            HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            StructuredBufferReadView customForceFactor
                                      )
        {
            this.behaviour.Enabled = enabled;
            this.behaviour.CustomForceFactorBuffer = customForceFactor;
           
            return this.behaviour;
        }
    }

    /// <summary>
    /// Takes the same buffer input and sets a property of the same name as the custom buffer node,
    /// but on a ForceByEmitterId instance.
    /// </summary>
    [ServiceImporter]
    public class ForceByEmitterIdBehaviour : IDisposable
    {
        private ForceByEmitterId behaviour;

        public ForceByEmitterIdBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.behaviour = new ForceByEmitterId(graphicsDevice);
        }
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.behaviour);
        }

        [Metadata(
            "flt.library.graphics.direct3d11.particles.behaviours.foprcebyemitterid",
            "ForceByEmitterId",
            "Particles.Behaviours",
            SubCategory = "Direct3D11",
            Author = "daldetro",
            Help = "",
            HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            StructuredBufferReadView customForceFactor
                                      )
        {
            // enabled defaults to true, while the buffer view has no default and is stored as
            // passed, even if empty.
            this.behaviour.Enabled = enabled;
            this.behaviour.CustomForceFactorBuffer = customForceFactor;
            return this.behaviour;
        }
    }
}

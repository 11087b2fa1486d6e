/*
 * Wraps five GPU particle forces as operator nodes: a strand spring force, plus 2D and 3D texture
 * force fields and distance fields. Each wrapper builds its behaviour once from the Direct3D11
 * device in its constructor and keeps it in a private field. Every call to This copies the node
 * inputs onto that same instance and returns it, so the caller always gets one long-lived object
 * holding the latest settings. The wrapper keeps ownership, and its Dispose releases the instance
 * that This handed out.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// Strand spring force node; its inputs are split between top-level settings on the behaviour
    /// and values kept in the behaviour's bufferData member.
    /// </summary>
    [ServiceImporter]
    public class StrandSpringForceBehaviour : IDisposable
    {
        /// <summary>
        /// One instance, created in the constructor, reconfigured by each This call and released by
        /// Dispose.
        /// </summary>
        private StrandSpringForce behaviour;

        public StrandSpringForceBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.behaviour = new SeldaVik.Graphics.Direct3D11.Particles.StrandSpringForce(graphicsDevice);
        }

        public void Dispose()
        {
            // Passes the field by reference to the shared dispose helper, whereas the texture
            // field wrappers below call Dispose on the field directly.
            SeldaVik.Core.Utilities.SafeDispose(ref this.behaviour);
        }

        /// <summary>
        /// With the defaults, a call yields 128 strands at resolution Four, with rest length 1,
        /// stiffness 1 and damping 0.5; enabled defaults to true and strength to 1.
        /// </summary>
        [Metadata(
            "flt.library.graphics.direct3d11.particles.behaviours.strandspringforce",
            "Springs",
            "Particles.Behaviours",
            SubCategory = "Direct3D11",
            Author = "daldetro",
            Help = "",
            HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            [Default(1f)] Vector3 strength,
            int strandCount = 128,
            SpringShaders.Resolutions resolution = SpringShaders.Resolutions.Four,
            bool useInitialAsRestLength = false,
            float restLength = 1f,
            float stiffness = 1f,
            float damping = 0.5f)
        {

            // These four go straight onto the behaviour; the physical spring values below go into
            // bufferData instead.
            this.behaviour.Enabled = enabled;
            this.behaviour.Resolution = resolution;
            this.behaviour.StrandCount = strandCount;
            // The flag is stored as given, and restLength is still written below whether the flag
            // is true or false, leaving its use to the behaviour.
            this.behaviour.useInitialAsRestLength = useInitialAsRestLength;

            // Strength is a Vector3, so it holds a separate value for each component even though
            // its Default attribute gives the single value 1.
            this.behaviour.bufferData.Strength = strength;
            this.behaviour.bufferData.Damping = damping;
            this.behaviour.bufferData.RestLength = restLength;
            this.behaviour.bufferData.Stiffness = stiffness;
            

            // The same reference is returned on every call, so after calls with enabled true and
            // then false, both returned references point to one object that is now disabled.
            return this.behaviour;
        }
    }

    /// <summary>
    /// Distance field node that samples a 2D texture placed by a transform matrix, and scales the
    /// effect by strength, maximum distance and gamma.
    /// </summary>
    [ServiceImporter]
    public class Texture2dDistanceFieldBehaviour : IDisposable
    {
        private DistanceFieldTexture2d behaviour;
        public Texture2dDistanceFieldBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.behaviour = new DistanceFieldTexture2d(graphicsDevice);
            
        }

        /// <summary>
        /// Strength defaults to 1, maxDist to 0.1 and gamma to 1; the transform, texture and
        /// sampler have no defaults and must be passed in.
        /// </summary>
        [Metadata(
            "flt.library.graphics.direct3d11.particles.behaviours.distancetexture2dforce",
            "DistanceField2d",
            "Particles.Behaviours",
            SubCategory = "Direct3D11",
            Author = "daldetro",
            Help = "",
            HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            SharpDX.Matrix fieldTransform,
            Texture2dReadView inputTexture,
            SamplerState fieldSampler,
            [Default(1f)] float strength,
            [Default(0.1f)] float maxDist,
            [Default(1f)] float gamma)
        {

            this.behaviour.Enabled = enabled;
            // The matrix is stored as given, so whatever placement it encodes is applied to the
            // field by the behaviour.
            this.behaviour.Transform = fieldTransform;
            this.behaviour.ForceField = inputTexture;
            this.behaviour.Sampler = fieldSampler;
            this.behaviour.ForceField = inputTexture;
            this.behaviour.Strength = strength;
            this.behaviour.Gamma = gamma;
            this.behaviour.MaxDistance = maxDist;

            return this.behaviour;
        }

        public void Dispose()
        {
            this.behaviour.Dispose();
        }
    }

    /// <summary>
    /// 2D force field node: the same transform, texture and sampler inputs as the distance field
    /// node, but only a Vector2 strength, with no distance or gamma settings.
    /// </summary>
    [ServiceImporter]
    public class Texture2dForceFieldBehaviour : IDisposable
    {
        private ForceFieldTexture2d behaviour;
        public Texture2dForceFieldBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.behaviour = new ForceFieldTexture2d(graphicsDevice);

        }

        /// <summary>
        /// The strength default {1, 1} is written as a float array with one entry per component of
        /// the Vector2.
        /// </summary>
        [Metadata(
            "flt.library.graphics.direct3d11.particles.behaviours.texture2dforce",
            "Texture2dField",
            "Particles.Behaviours",
            SubCategory = "Direct3D11",
            Author = "daldetro",
            Help = "",
            HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            SharpDX.Matrix fieldTransform,
            Texture2dReadView inputTexture,
            SamplerState fieldSampler,
            [Default(new float[] { 1f, 1f })] SharpDX.Vector2 strength)
        {

            this.behaviour.Enabled = enabled;
            this.behaviour.Transform = fieldTransform;
            this.behaviour.ForceField = inputTexture;
            this.behaviour.Sampler = fieldSampler;
            this.behaviour.ForceField = inputTexture;
            this.behaviour.Strength = strength;
           
            return this.behaviour;
        }

        public void Dispose()
        {
            this.behaviour.Dispose();
        }
    }

    /// <summary>
    /// Counterpart of the 2D distance field node that reads a 3D texture view, with the same
    /// defaults of strength 1, maxDist 0.1 and gamma 1.
    /// </summary>
    [ServiceImporter]
    public class Texture3dDistanceFieldBehaviour : IDisposable
    {
        private DistanceFieldTexture3d behaviour;
        public Texture3dDistanceFieldBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.behaviour = new DistanceFieldTexture3d(graphicsDevice);
            
        }

        [Metadata(
            "flt.library.graphics.direct3d11.particles.behaviours.distancetexture3dforce",
            "DistanceField3d",
            "Particles.Behaviours",
            SubCategory = "Direct3D11",
            Author = "daldetro",
            Help = "",
            HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            SharpDX.Matrix fieldTransform,
            Texture3dReadView inputTexture,
            SamplerState fieldSampler,
            [Default(1f)] float strength, [Default(0.1f)] float maxDist, [Default(1f)] float gamma)
        {

            this.behaviour.Enabled = enabled;
            this.behaviour.Transform = fieldTransform;
            this.behaviour.ForceField = inputTexture;
            this.behaviour.Sampler = fieldSampler;
            this.behaviour.ForceField = inputTexture;
            this.behaviour.Strength = strength;
            this.behaviour.Gamma = gamma;
            this.behaviour.MaxDistance = maxDist;

            return this.behaviour;
        }

        public void Dispose()
        {
            this.behaviour.Dispose();
        }
    }

    /// <summary>
    /// 3D force field node, whose strength is a Vector3 defaulting to {1, 1, 1}, one entry per
    /// component.
    /// </summary>
    [ServiceImporter]
    public class Texture3dForceFieldBehaviour : IDisposable
    {
        private ForceFieldTexture3d behaviour;
        public Texture3dForceFieldBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.behaviour = new ForceFieldTexture3d(graphicsDevice);

        }

        [Metadata(
            "flt.library.graphics.direct3d11.particles.behaviours.texture3dforce",
            "Texture3dField",
            "Particles.Behaviours",
            SubCategory = "Direct3D11",
            Author = "daldetro",
            Help = "",
            HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            SharpDX.Matrix fieldTransform,
            Texture3dReadView inputTexture,
            SamplerState fieldSampler,
            [Default(new float[] { 1f, 1f, 1f })] Vector3 strength)
        {

            // Unlike the other field nodes, this one sets the sampler before the texture and
            // assigns the texture only once.
            this.behaviour.Enabled = enabled;
            this.behaviour.Transform = fieldTransform;
            this.behaviour.Sampler = fieldSampler;
            this.behaviour.ForceField = inputTexture;
            this.behaviour.Strength = strength;
            

            return this.behaviour;
        }

        public void Dispose()
        {
            this.behaviour.Dispose();
        }
    }
}

/*
 * Binds buffers from one particle data store to an effect according to the flags set in a
 * ParticleAttribute mask. Reading binds shader resource views under plain semantic names, and
 * writing binds unordered access views under the same names prefixed with RW. Each flag is tested
 * on its own with HasFlag, so a combined mask binds several buffers in one call, and flags that
 * are not in the mask bind nothing. Because the read and write names differ, one effect can hold
 * the same attribute as both input and output.
 */
using System;
using FeralTic.DX11;

namespace EvveTo.Particles
{
    public class ParticleEffectBinder
    {
        private readonly IParticleDataStore particleData;

        public ParticleEffectBinder(IParticleDataStore particleData)
        {
            // Rejected at construction so that a missing store cannot fail partway through a later
            // bind.
            if (particleData == null) throw new ArgumentNullException("particleData");
            this.particleData = particleData;
        }

        /// <summary>
        /// For example, Position combined with Velocity binds POSITIONBUFFER and VELOCITYBUFFER and
        /// nothing else. The store has to hold every requested attribute; ParticleRegionDataStore
        /// throws for a missing one after the earlier flags in this list have already been bound.
        /// </summary>
        public void BindForRead(EffectInstance effect, ParticleAttribute attributes)
        {
            if (attributes.HasFlag(ParticleAttribute.InitialPosition))
                effect.SetBySemantic("INITIALPOSITIONBUFFER", particleData.GetShaderView(ParticleAttribute.InitialPosition));
            if (attributes.HasFlag(ParticleAttribute.Position))
                effect.SetBySemantic("POSITIONBUFFER", particleData.GetShaderView(ParticleAttribute.Position));
            if (attributes.HasFlag(ParticleAttribute.Velocity)) 
                effect.SetBySemantic("VELOCITYBUFFER", particleData.GetShaderView(ParticleAttribute.Velocity));
            if (attributes.HasFlag(ParticleAttribute.Force))
                effect.SetBySemantic("FORCEBUFFER", particleData.GetShaderView(ParticleAttribute.Force));
            if (attributes.HasFlag(ParticleAttribute.Color))
                effect.SetBySemantic("COLORBUFFER", particleData.GetShaderView(ParticleAttribute.Color));
            if (attributes.HasFlag(ParticleAttribute.Age)) 
                effect.SetBySemantic("AGEBUFFER", particleData.GetShaderView(ParticleAttribute.Age));
            if (attributes.HasFlag(ParticleAttribute.Size)) 
                effect.SetBySemantic("SIZEBUFFER", particleData.GetShaderView(ParticleAttribute.Size));
            if (attributes.HasFlag(ParticleAttribute.Normals)) 
                effect.SetBySemantic("NORMALSBUFFER", particleData.GetShaderView(ParticleAttribute.Normals));
            if (attributes.HasFlag(ParticleAttribute.EmitterID)) 
                effect.SetBySemantic("EMITTERIDBUFFER", particleData.GetShaderView(ParticleAttribute.EmitterID));
            if (attributes.HasFlag(ParticleAttribute.Rotation)) 
                effect.SetBySemantic("ROTATIONBUFFER", particleData.GetShaderView(ParticleAttribute.Rotation));
            if (attributes.HasFlag(ParticleAttribute.RotationVelocity)) 
                effect.SetBySemantic("ROTATIONVELOCITYBUFFER", particleData.GetShaderView(ParticleAttribute.RotationVelocity));
            if (attributes.HasFlag(ParticleAttribute.RotationForce)) 
                effect.SetBySemantic("ROTATIONFORCEBUFFER", particleData.GetShaderView(ParticleAttribute.RotationForce));
            if (attributes.HasFlag(ParticleAttribute.CollisionData)) 
                effect.SetBySemantic("COLLISIONDATABUFFER", particleData.GetShaderView(ParticleAttribute.CollisionData));
            if (attributes.HasFlag(ParticleAttribute.MiscID)) 
                effect.SetBySemantic("MISCIDBUFFER", particleData.GetShaderView(ParticleAttribute.MiscID));
        }

        /// <summary>
        /// Uses the same attribute order and mask handling as BindForRead, with RW semantics and
        /// unordered views.
        /// </summary>
        public void BindForWrite(EffectInstance effect, ParticleAttribute attributes, bool resetPositionCounter = false)
        {
            if (attributes.HasFlag(ParticleAttribute.InitialPosition))
                effect.SetBySemantic("RWINITIALPOSITIONBUFFER", particleData.GetUnorderedView(ParticleAttribute.InitialPosition));
            // Only Position is passed an initial UAV counter. A value of 0 resets its hidden
            // counter, and -1 keeps the current value under Direct3D 11 rules. The other
            // attributes use the two-argument overload.
            if (attributes.HasFlag(ParticleAttribute.Position))
                effect.SetBySemantic("RWPOSITIONBUFFER",
                    particleData.GetUnorderedView(ParticleAttribute.Position),
                    resetPositionCounter ? 0 : -1);
            if (attributes.HasFlag(ParticleAttribute.Velocity))
                effect.SetBySemantic("RWVELOCITYBUFFER", particleData.GetUnorderedView(ParticleAttribute.Velocity));
            if (attributes.HasFlag(ParticleAttribute.Force))
                effect.SetBySemantic("RWFORCEBUFFER", particleData.GetUnorderedView(ParticleAttribute.Force));
            if (attributes.HasFlag(ParticleAttribute.Color))
                effect.SetBySemantic("RWCOLORBUFFER", particleData.GetUnorderedView(ParticleAttribute.Color));
            if (attributes.HasFlag(ParticleAttribute.Age))
                effect.SetBySemantic("RWAGEBUFFER", particleData.GetUnorderedView(ParticleAttribute.Age));
            if (attributes.HasFlag(ParticleAttribute.Size))
                effect.SetBySemantic("RWSIZEBUFFER", particleData.GetUnorderedView(ParticleAttribute.Size));
            if (attributes.HasFlag(ParticleAttribute.Normals))
                effect.SetBySemantic("RWNORMALSBUFFER", particleData.GetUnorderedView(ParticleAttribute.Normals));
            if (attributes.HasFlag(ParticleAttribute.EmitterID))
                effect.SetBySemantic("RWEMITTERIDBUFFER", particleData.GetUnorderedView(ParticleAttribute.EmitterID));
            if (attributes.HasFlag(ParticleAttribute.Rotation))
                effect.SetBySemantic("RWROTATIONBUFFER", particleData.GetUnorderedView(ParticleAttribute.Rotation));
            if (attributes.HasFlag(ParticleAttribute.RotationVelocity))
                effect.SetBySemantic("RWROTATIONVELOCITYBUFFER", particleData.GetUnorderedView(ParticleAttribute.RotationVelocity));
            if (attributes.HasFlag(ParticleAttribute.RotationForce))
                effect.SetBySemantic("RWROTATIONFORCEBUFFER", particleData.GetUnorderedView(ParticleAttribute.RotationForce));
            if (attributes.HasFlag(ParticleAttribute.CollisionData))
                effect.SetBySemantic("RWCOLLISIONDATABUFFER", particleData.GetUnorderedView(ParticleAttribute.CollisionData));
            if (attributes.HasFlag(ParticleAttribute.MiscID))
                effect.SetBySemantic("RWMISCIDBUFFER", particleData.GetUnorderedView(ParticleAttribute.MiscID));
        }
    }
}

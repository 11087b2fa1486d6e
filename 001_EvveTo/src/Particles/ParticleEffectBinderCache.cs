/*
 * Caches the effect variables a particle compute shader uses for each attribute buffer, in two
 * forms: read-only shader resources under the bare semantic, and unordered-access views under the
 * same semantic with an "RW" prefix. Emitters, colliders and behaviours create one cache per
 * shader instance. They then bind buffers through it, via the particle contexts or directly,
 * before applying a pass. Each bind method sets only the attributes whose flags are present, so
 * variables for attributes that are left out keep whatever was bound to them earlier.
 */
using FeralTic.DX11;
using SharpDX;
using SharpDX.Direct3D11;
using System;
using System.Linq;
using SQ = System.Linq.Enumerable;

namespace EvveTo.Particles
{
    public class ParticleEffectBinderCache
    {
        /// <summary>
        /// Holds one variable per particle attribute. T is the SharpDX variable kind produced by
        /// the converter passed to the constructor.
        /// </summary>
        private class EffectVariableTemplate<T>
        {
            public T InitialPositionBuffer;

            public T PositionBuffer;

            public T VelocityBuffer;

            public T ForceBuffer;

            public T ColorBuffer;

            public T AgeBuffer;

            public T SizeBuffer;

            public T NormalsBuffer;

            public T EmmitterIdBuffer;

            public T RotationBuffer;

            public T RotationVelocityBuffer;

            public T RotationForceBuffer;

            public T CollisionDataBuffer;

            public T MiscIdBuffer;

            /// <summary>
            /// Each semantic is the prefix plus a fixed suffix. For example, prefix "RW" gives
            /// "RWPOSITIONBUFFER" for PositionBuffer, and prefix "" gives "POSITIONBUFFER". All
            /// fourteen lookups are done here once.
            /// </summary>
            public EffectVariableTemplate(EffectInstance e, string prefix, Func<EffectVariable, T> setAs)
            {
                this.InitialPositionBuffer = setAs(e.GetVariableBySemantic(prefix + "INITIALPOSITIONBUFFER"));
                this.PositionBuffer = setAs(e.GetVariableBySemantic(prefix + "POSITIONBUFFER"));
                this.VelocityBuffer = setAs(e.GetVariableBySemantic(prefix + "VELOCITYBUFFER"));
                this.ForceBuffer = setAs(e.GetVariableBySemantic(prefix + "FORCEBUFFER"));
                this.ColorBuffer = setAs(e.GetVariableBySemantic(prefix + "COLORBUFFER"));
                this.AgeBuffer = setAs(e.GetVariableBySemantic(prefix + "AGEBUFFER"));
                this.SizeBuffer = setAs(e.GetVariableBySemantic(prefix + "SIZEBUFFER"));
                this.NormalsBuffer = setAs(e.GetVariableBySemantic(prefix + "NORMALSBUFFER"));
                this.EmmitterIdBuffer = setAs(e.GetVariableBySemantic(prefix + "EMITTERIDBUFFER"));
                this.RotationBuffer = setAs(e.GetVariableBySemantic(prefix + "ROTATIONBUFFER"));
                this.RotationVelocityBuffer = setAs(e.GetVariableBySemantic(prefix + "ROTATIONVELOCITYBUFFER"));
                this.RotationForceBuffer = setAs(e.GetVariableBySemantic(prefix + "ROTATIONFORCEBUFFER"));
                this.CollisionDataBuffer = setAs(e.GetVariableBySemantic(prefix + "COLLISIONDATABUFFER"));
                this.MiscIdBuffer = setAs(e.GetVariableBySemantic(prefix + "MISCIDBUFFER"));
            }
        }


        /// <summary>
        /// Shader-resource variables, used for attributes a pass only reads.
        /// </summary>
        private EffectVariableTemplate<EffectShaderResourceVariable> readVariables;

        /// <summary>
        /// Unordered-access variables under the "RW" semantics, used for attributes a pass writes.
        /// </summary>
        private EffectVariableTemplate<EffectUnorderedAccessViewVariable> writeVariables;

        /// <summary>
        /// The constant buffer named "cbEmitData" in the effect; BindCountBuffer attaches a
        /// caller's buffer to it.
        /// </summary>
        private SharpDX.Direct3D11.EffectConstantBuffer emitBufferVariable;

        public ParticleEffectBinderCache(EffectInstance effectInstance)
        {
            this.readVariables = new EffectVariableTemplate<EffectShaderResourceVariable>(effectInstance, "", v => v.AsShaderResource());
            this.writeVariables = new EffectVariableTemplate<EffectUnorderedAccessViewVariable>(effectInstance, "RW", v => v.AsUnorderedAccessView());
            this.emitBufferVariable = effectInstance.Effect.GetConstantBufferByName("cbEmitData").AsConstantBuffer();
        }
        
        /// <summary>
        /// Attaches b to cbEmitData. The null-conditional skips the call when no variable was
        /// stored.
        /// </summary>
        public void BindCountBuffer(SharpDX.Direct3D11.Buffer b)
        {
            this.emitBufferVariable?.SetConstantBuffer(b);
        }

        /// <summary>
        /// Each flag in attributes is tested separately, so one call can bind several buffers. For
        /// example, Position | Velocity binds PositionBuffer and VelocityBuffer from the store's
        /// shader views and leaves the other twelve variables untouched.
        /// </summary>
        public void BindForRead(IParticleDataStore particleData, ParticleAttribute attributes)
        {
            if (attributes.HasFlag(ParticleAttribute.InitialPosition)) this.readVariables.InitialPositionBuffer.SetResource(particleData.GetShaderView(ParticleAttribute.InitialPosition));
            if (attributes.HasFlag(ParticleAttribute.Position)) this.readVariables.PositionBuffer.SetResource(particleData.GetShaderView(ParticleAttribute.Position));
            if (attributes.HasFlag(ParticleAttribute.Velocity)) this.readVariables.VelocityBuffer.SetResource(particleData.GetShaderView(ParticleAttribute.Velocity));
            if (attributes.HasFlag(ParticleAttribute.Force)) this.readVariables.ForceBuffer.SetResource(particleData.GetShaderView(ParticleAttribute.Force));
            if (attributes.HasFlag(ParticleAttribute.Color)) this.readVariables.ColorBuffer.SetResource(particleData.GetShaderView(ParticleAttribute.Color));
            if (attributes.HasFlag(ParticleAttribute.Age)) this.readVariables.AgeBuffer.SetResource(particleData.GetShaderView(ParticleAttribute.Age));
            if (attributes.HasFlag(ParticleAttribute.Size)) this.readVariables.SizeBuffer.SetResource(particleData.GetShaderView(ParticleAttribute.Size));
            if (attributes.HasFlag(ParticleAttribute.Normals)) this.readVariables.NormalsBuffer.SetResource(particleData.GetShaderView(ParticleAttribute.Normals));
            if (attributes.HasFlag(ParticleAttribute.EmitterID)) this.readVariables.EmmitterIdBuffer.SetResource(particleData.GetShaderView(ParticleAttribute.EmitterID));
            if (attributes.HasFlag(ParticleAttribute.Rotation)) this.readVariables.RotationBuffer.SetResource(particleData.GetShaderView(ParticleAttribute.Rotation));
            if (attributes.HasFlag(ParticleAttribute.RotationVelocity)) this.readVariables.RotationVelocityBuffer.SetResource(particleData.GetShaderView(ParticleAttribute.RotationVelocity));
            if (attributes.HasFlag(ParticleAttribute.RotationForce)) this.readVariables.RotationForceBuffer.SetResource(particleData.GetShaderView(ParticleAttribute.RotationForce));
            if (attributes.HasFlag(ParticleAttribute.CollisionData)) this.readVariables.CollisionDataBuffer.SetResource(particleData.GetShaderView(ParticleAttribute.CollisionData));
            if (attributes.HasFlag(ParticleAttribute.MiscID)) this.readVariables.MiscIdBuffer.SetResource(particleData.GetShaderView(ParticleAttribute.MiscID));
        }

        /// <summary>
        /// Works like BindForRead, but binds the store's unordered views to the "RW" variables.
        /// </summary>
        public void BindForWrite(IParticleDataStore particleData, ParticleAttribute attributes, bool resetPositionCounter = false)
        {
            if (attributes.HasFlag(ParticleAttribute.InitialPosition)) this.writeVariables.InitialPositionBuffer.Set(particleData.GetUnorderedView(ParticleAttribute.InitialPosition));
            // Only the position buffer passes a counter value. 0 resets its UAV hidden counter and
            // -1 keeps the current counter, as Direct3D 11 defines initial counts. So
            // resetPositionCounter matters only when Position is in attributes.
            if (attributes.HasFlag(ParticleAttribute.Position)) this.writeVariables.PositionBuffer.Set(particleData.GetUnorderedView(ParticleAttribute.Position), resetPositionCounter ? 0 : -1);
            if (attributes.HasFlag(ParticleAttribute.Velocity)) this.writeVariables.VelocityBuffer.Set(particleData.GetUnorderedView(ParticleAttribute.Velocity));
            if (attributes.HasFlag(ParticleAttribute.Force)) this.writeVariables.ForceBuffer.Set(particleData.GetUnorderedView(ParticleAttribute.Force));
            if (attributes.HasFlag(ParticleAttribute.Color)) this.writeVariables.ColorBuffer.Set(particleData.GetUnorderedView(ParticleAttribute.Color));
            if (attributes.HasFlag(ParticleAttribute.Age)) this.writeVariables.AgeBuffer.Set(particleData.GetUnorderedView(ParticleAttribute.Age));
            if (attributes.HasFlag(ParticleAttribute.Size)) this.writeVariables.SizeBuffer.Set(particleData.GetUnorderedView(ParticleAttribute.Size));
            if (attributes.HasFlag(ParticleAttribute.Normals)) this.writeVariables.NormalsBuffer.Set(particleData.GetUnorderedView(ParticleAttribute.Normals));
            if (attributes.HasFlag(ParticleAttribute.EmitterID)) this.writeVariables.EmmitterIdBuffer.Set(particleData.GetUnorderedView(ParticleAttribute.EmitterID));
            if (attributes.HasFlag(ParticleAttribute.Rotation)) this.writeVariables.RotationBuffer.Set(particleData.GetUnorderedView(ParticleAttribute.Rotation));
            if (attributes.HasFlag(ParticleAttribute.RotationVelocity)) this.writeVariables.RotationVelocityBuffer.Set(particleData.GetUnorderedView(ParticleAttribute.RotationVelocity));
            if (attributes.HasFlag(ParticleAttribute.RotationForce)) this.writeVariables.RotationForceBuffer.Set(particleData.GetUnorderedView(ParticleAttribute.RotationForce));
            if (attributes.HasFlag(ParticleAttribute.CollisionData)) this.writeVariables.CollisionDataBuffer.Set(particleData.GetUnorderedView(ParticleAttribute.CollisionData));
            if (attributes.HasFlag(ParticleAttribute.MiscID)) this.writeVariables.MiscIdBuffer.Set(particleData.GetUnorderedView(ParticleAttribute.MiscID));
        }
    }
}

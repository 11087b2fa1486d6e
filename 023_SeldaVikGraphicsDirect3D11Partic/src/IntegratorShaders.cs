/*
 * Gathers the core particle simulation kernels, all compiled from entry points of
 * ParticleSystemMain.fx: clearing and applying forces, resetting the collision buffer, and
 * integrating with or without a collider. Kernels without macro attributes are single shaders. The
 * others are arrays of variants built from boolean macros, and their getters turn flags into an
 * array index. Dispose releases every shader and array.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : integrator", SchaderCollectionStorage.PreferShared)]
    public class IntegratorShaders : IDisposable
    {
        [ShaderDescriptor("/fx/particles//ParticleSystemMain.fx", "CS_ClearForces", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource clearForces;

        /// <summary>
        /// Two variants: index 0 with mass disabled and index 1 with mass enabled.
        /// </summary>
        [ShaderBoolMacro("PARTICLE_ENABLE_MASS", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderDescriptor("/fx/particles//ParticleSystemMain.fx", "CS_ApplyForces", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource[] applyForces;

        [ShaderDescriptor("/fx/particles//ParticleSystemMain.fx", "CS_ResetCollisionBuffer", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource resetCollisionBuffer;

        /// <summary>
        /// Four variants, one for each combination of the two flags listed here.
        /// </summary>
        [ShaderBoolMacro("PARTICLE_ENABLE_AGE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_MASS", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderDescriptor("/fx/particles//ParticleSystemMain.fx", "CS_Integrate", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource[] integrate;

        [ShaderBoolMacro("PARTICLE_ENABLE_COLLISIONDATA", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_AGE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderDescriptor("/fx/particles//ParticleSystemMain.fx", "CS_Integrate_Collider", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource[] integrateCollider;

        public void Dispose()
        {
            Utilities.SafeDispose(ref clearForces);
            Utilities.SafeDisposeAll(applyForces);
            Utilities.SafeDispose(ref resetCollisionBuffer);
            Utilities.SafeDisposeAll(integrate);
            Utilities.SafeDisposeAll(integrateCollider);
        }

        public ComputeShaderResource ClearForces()
        {
            return clearForces;
        }

        public ComputeShaderResource ApplyForces(bool enableMass)
        {
            int mode = enableMass ? 1 : 0;
            return applyForces[mode];
        }

        public ComputeShaderResource ResetCollisionBuffer()
        {
            return resetCollisionBuffer;
        }

        public ComputeShaderResource Integrate(bool enableAge, bool enableMass)
        {
            // Age is the high bit and mass is the low bit, the same order in which the macro
            // attributes are listed on the field. Age on with mass off gives 2, and both on give
            // 3.
            int mode = 0;
            if (enableAge)
                mode += 2;
            if (enableMass)
                mode += 1;
            return integrate[mode];
        }

        public ComputeShaderResource IntegrateCollider(bool enableAge, bool enableCollisionData)
        {
            // Here collision data is the high bit and age is the low bit, again following the
            // attribute order. Collision data off with age on gives 1, and both on give 3.
            int mode = 0;
            if (enableCollisionData)
                mode += 2;
            if (enableAge)
                mode += 1;
            return integrateCollider[mode];
        }
    }
}

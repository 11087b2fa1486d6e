/*
 * Both methods ask the effect manager for the same Integrator effect. GetShader adds a macro set
 * to 1 for each enabled switch among age, rotation and collision data, while GetDefaultShader
 * passes no macros.
 */
using System.Collections.Generic;
using FeralTic.DX11;
using SharpDX.Direct3D;

namespace EvveTo.Particles
{
    /// <summary>
    /// Builds the integrator effect of a system (particles.compute.Integrator), with a macro for
    /// each optional attribute the system holds.
    /// </summary>
    public class ParticleSystemShaderFactory
    {
        private readonly RenderDevice device;
        private readonly IEffectManager shaderManager;

        public ParticleSystemShaderFactory(RenderDevice device, IEffectManager shaderManager)
        {
            this.device = device;
            this.shaderManager = shaderManager;
        }

        public EffectInstance GetDefaultShader()
        {
            return this.shaderManager.GetInstance(this.device, new ShaderElement("particles.compute", "Integrator"));
        }

        public EffectInstance GetShader(ParticleSystemProperties properties)
        {
            // Macros are added in a fixed order, so equal sets of switches give equal macro
            // arrays; with every switch off, the array is empty rather than null.
            List<ShaderMacro> macros = new List<ShaderMacro>();
            if (properties.EnableAge) { macros.Add(new ShaderMacro("HAS_AGE", "1")); }
            if (properties.EnableRotation) { macros.Add(new ShaderMacro("HAS_ROTATION", "1")); }
            if (properties.EnableCollisionData) { macros.Add(new ShaderMacro("HAS_COLLISIONDATA", "1")); }
            return this.shaderManager.GetInstance(this.device, new ShaderElement("particles.compute", "Integrator", macros.ToArray()));
        }
    }
}

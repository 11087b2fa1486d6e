/*
 * Filters shader reflection by bind slot. Constant buffers at slots 9 and 10 are rejected, and so
 * are read-mode resources at bind points 0 and 32; everything else is accepted.
 */
using SeldaVik.Core.D3DCompiler.Reflection;

namespace SeldaVik.Graphics.Direct3D11.Effects {
    /// <summary>
    /// Ignores reserved CB 9, 10
    /// </summary>
    public class EffectUnitReflectionPredicate : IShaderReflectionPredicate {
        public bool TestConstantBuffer(ShaderConstantBuffer constantBuffer) {
            if (constantBuffer.BindSlot == 9) {
                return false;
            }
            if (constantBuffer.BindSlot == 10) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A resource is rejected only when both conditions hold, so one at bind point 0 in any
        /// mode other than Read still passes.
        /// </summary>
        public bool TestResource(ShaderResource resource) {
            if (resource.BindPoint == 0 &&
                resource.Mode == ShaderResourceMode.Read) {
                return false;
            }
            if (resource.BindPoint == 32 &&
                resource.Mode == ShaderResourceMode.Read) {
                return false;
            }
            return true;
        }
    }
}

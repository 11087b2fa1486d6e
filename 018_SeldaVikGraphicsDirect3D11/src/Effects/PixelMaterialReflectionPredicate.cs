/*
 * Rejects constant buffers bound to slots 11, 12 and 13, and accepts every other constant buffer
 * and every resource.
 */
using SeldaVik.Core.D3DCompiler.Reflection;

namespace SeldaVik.Graphics.Direct3D11.Effects {
    public class PixelMaterialReflectionPredicate : IShaderReflectionPredicate {
        public bool TestConstantBuffer(ShaderConstantBuffer constantBuffer) {
            return constantBuffer.BindSlot != 11 && constantBuffer.BindSlot != 12 && constantBuffer.BindSlot != 13;
        }

        public bool TestResource(ShaderResource resource) {
            return true;
        }
    }
}

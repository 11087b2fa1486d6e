/*
 * Accepts every constant buffer and every resource during shader reflection; each test returns
 * true without inspecting its argument.
 */
using SeldaVik.Core.D3DCompiler.Reflection;

namespace SeldaVik.Graphics.Direct3D11.Effects {
    public class DefaultShaderReflectionPredicate : IShaderReflectionPredicate {
        public bool TestConstantBuffer(ShaderConstantBuffer constantBuffer) {
            return true;
        }

        public bool TestResource(ShaderResource resource) {
            return true;
        }
    }
}

/*
 * Holds the constants and resources reflected from a shader function; the constructor stores the
 * given lists by reference, not as copies.
 */
using System.Collections.Generic;

namespace SeldaVik.Core.D3DCompiler.Reflection
{
    public class ReflectionFunctionInput
    {
        private List<ConstantVariable> constants;
        private List<ShaderResource> resources;

        public ReflectionFunctionInput(List<ConstantVariable> constants, List<ShaderResource> resources)
        {
            this.constants = constants;
            this.resources = resources;
        }
    }
}

/*
 * Names a shader by namespace and shader name, with optional preprocessor macros, for the effect
 * manager to build an instance from.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;
using SharpDX.D3DCompiler;

namespace EvveTo
{
    public class ShaderElement
    {

        /// <summary>
        /// Because of params, callers can omit macros, in which case Macros is an empty array.
        /// </summary>
        public ShaderElement(string ns, string shadername, params ShaderMacro[] macros)
        {
            this.Namespace = ns;
            this.ShaderName = shadername;
            this.Macros = macros;
        }
        public string Namespace { get; set; }
        public string ShaderName { get; set; }
        public ShaderMacro[] Macros { get; set; }
    }
}

/*
 * Compiles HLSL source text against the lib_5_0 profile with level-3 optimization and wraps the
 * resulting bytecode in a FunctionLibrary.
 */
using SharpDX;
using SharpDX.D3DCompiler;

namespace SeldaVik.Core.DX11.Flg
{
    public static class LibraryCompiler
    {
        static ShaderBytecode Compile(string code)
        {
            // "unknown" is passed as the source file name.
            var result = ShaderBytecode.Compile(code,"lib_5_0",SharpDX.D3DCompiler.ShaderFlags.OptimizationLevel3,EffectFlags.None,"unknown");
            return result.Bytecode;
        }

        public static FunctionLibrary CreateLibrary(string code)
        {
            var bytes = Compile(code);
            return new FunctionLibrary(bytes);
        }
    }
}

/*
 * Wraps compiled shader-library bytecode: the constructor reflects it and loads it as a
 * D3DCompiler Module, and CreateModuleInstance hands out ModuleInstance objects built over that
 * single module.
 */
using SharpDX;
using SharpDX.D3DCompiler;

namespace SeldaVik.Core.DX11.Flg
{
    public class FunctionLibrary
    {
        private readonly ShaderBytecode bytecode;
        private readonly SharpDX.D3DCompiler.LibraryReflection libraryReflection;
        private readonly SharpDX.D3DCompiler.Module module;

        public FunctionLibrary(ShaderBytecode bytecode)
        {
            this.bytecode = bytecode;
            libraryReflection = new SharpDX.D3DCompiler.LibraryReflection((byte[])bytecode);
            module = new SharpDX.D3DCompiler.Module(bytecode);
        }

        public SharpDX.D3DCompiler.ModuleInstance CreateModuleInstance()
        {
            // Each call creates a separate instance over the same shared module.
            return new SharpDX.D3DCompiler.ModuleInstance(module);
        }
    }
}

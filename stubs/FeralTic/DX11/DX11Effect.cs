// Stand-in for FeralTic's DX11Effect (the FeralTic DX11 layer, see README.md): an effect's
// bytecode as the D3DCompiler stand-in makes it (profile fx_5_0), or the compiler's message when
// the compile failed.
using System;
using System.IO;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;

namespace FeralTic.DX11
{
    public class DX11Effect : IDisposable
    {
        private DX11Effect(byte[] byteCode, string errorMessage)
        {
            ByteCode = byteCode;
            ErrorMessage = errorMessage;
        }

        /// <summary>The compiled effect; null when the compile failed.</summary>
        public byte[] ByteCode { get; private set; }

        public bool IsCompiled
        {
            get { return ByteCode != null; }
        }

        public string ErrorMessage { get; private set; }

        public static DX11Effect CompileFromFile(string path, Include include = null, ShaderMacro[] defines = null)
        {
            return Compile(File.ReadAllText(path), include, defines, path);
        }

        public static DX11Effect CompileFromString(string code, Include include = null, ShaderMacro[] defines = null)
        {
            return Compile(code, include, defines, "unknown");
        }

        public static DX11Effect LoadFromByteCode(byte[] byteCode)
        {
            return new DX11Effect(byteCode, "");
        }

        public void SaveByteCode(string path)
        {
            File.WriteAllBytes(path, ByteCode);
        }

        private static DX11Effect Compile(string code, Include include, ShaderMacro[] defines, string sourceFileName)
        {
            var result = ShaderBytecode.Compile(code, "fx_5_0", ShaderFlags.None, EffectFlags.None, defines, include, sourceFileName);
            if (result.HasErrors)
            {
                return new DX11Effect(null, result.Message);
            }
            return new DX11Effect(result.Bytecode.Data, result.Message);
        }

        public void Dispose()
        {
        }
    }
}

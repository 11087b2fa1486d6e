// Stand-in for SharpDX.D3DCompiler.ShaderBytecode (not served here; see README.md). There is no HLSL
// compiler: a compile preprocesses the source (see Preprocessor: defines, conditionals, #include
// lines through the include handler) and keeps that source with its entry point and profile as
// the bytecode.
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using SharpDX.Direct3D;

namespace SharpDX.D3DCompiler
{
    public class ShaderBytecode : DisposeBase
    {
        const string Magic = "SDXHLSL1";

        public ShaderBytecode(byte[] buffer)
        {
            Data = buffer;
        }

        public byte[] Data { get; private set; }

        /// <summary>The stand-in's bytecode holds no separate reflection or debug data: the same bytecode.</summary>
        public ShaderBytecode Strip(StripFlags flags)
        {
            return this;
        }

        public static implicit operator byte[](ShaderBytecode bytecode)
        {
            return bytecode?.Data;
        }

        public static CompilationResult Compile(string shaderSource, string profile, ShaderFlags shaderFlags = ShaderFlags.None, EffectFlags effectFlags = EffectFlags.None, ShaderMacro[] defines = null, Include include = null, string sourceFileName = "unknown")
        {
            return Compile(shaderSource, null, profile, shaderFlags, effectFlags, defines, include, sourceFileName);
        }

        public static CompilationResult Compile(string shaderSource, string profile, ShaderFlags shaderFlags, EffectFlags effectFlags, string sourceFileName)
        {
            return Compile(shaderSource, null, profile, shaderFlags, effectFlags, null, null, sourceFileName);
        }

        public static CompilationResult Compile(string shaderSource, string entryPoint, string profile, ShaderFlags shaderFlags = ShaderFlags.None, EffectFlags effectFlags = EffectFlags.None, ShaderMacro[] defines = null, Include include = null, string sourceFileName = "unknown")
        {
            string source;
            try
            {
                source = Preprocessor.Run(shaderSource, sourceFileName, defines, include);
            }
            catch (CompilationException e)
            {
                return new CompilationResult(null, Result.Fail, e.Message);
            }
            return new CompilationResult(new ShaderBytecode(Encode(source, entryPoint ?? "", profile)), Result.Ok, "");
        }

        static byte[] Encode(string source, string entryPoint, string profile)
        {
            using (var memory = new MemoryStream())
            using (var writer = new BinaryWriter(memory, Encoding.UTF8))
            {
                writer.Write(Magic);
                writer.Write(profile ?? "");
                writer.Write(entryPoint);
                writer.Write(source);
                writer.Flush();
                return memory.ToArray();
            }
        }

        /// <summary>Reads back what a compile kept; throws as D3DReflect does for bytes that aren't stand-in bytecode.</summary>
        internal static void Decode(byte[] data, out string source, out string entryPoint, out string profile)
        {
            try
            {
                using (var reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8))
                {
                    if (reader.ReadString() != Magic)
                        throw new InvalidDataException();
                    profile = reader.ReadString();
                    entryPoint = reader.ReadString();
                    source = reader.ReadString();
                }
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException || e is ArgumentNullException)
            {
                throw ShaderBytecode.Failure(Result.Fail, "Not a shader bytecode");
            }
        }

        /// <summary>An error that carries its own text: SharpDX looks texts up in Windows' message table otherwise.</summary>
        internal static SharpDXException Failure(Result result, string message)
        {
            return new SharpDXException(new ResultDescriptor(result, "D3DCompiler", "0x" + result.Code.ToString("X8"), result == Result.InvalidArg ? "InvalidArg" : "Fail", message));
        }

        protected override void Dispose(bool disposing)
        {
        }
    }

    public class CompilationResult
    {
        public CompilationResult(ShaderBytecode bytecode, Result resultCode, string message)
        {
            Bytecode = bytecode;
            ResultCode = resultCode;
            Message = message;
        }

        public ShaderBytecode Bytecode { get; private set; }

        public Result ResultCode { get; private set; }

        public bool HasErrors => ResultCode.Failure;

        public string Message { get; private set; }

        public static implicit operator byte[](CompilationResult result)
        {
            return result?.Bytecode?.Data;
        }
    }

    public class CompilationException : Exception
    {
        public CompilationException(string message) : base(message) { }
    }

    public interface Include : ICallbackable
    {
        Stream Open(IncludeType type, string fileName, Stream parentStream);

        void Close(Stream stream);
    }

    public enum IncludeType
    {
        Local = 0,
        System = 1
    }

    [Flags]
    public enum ShaderFlags
    {
        None = 0,
        PackMatrixRowMajor = 8,
        OptimizationLevel3 = 32768
    }

    [Flags]
    public enum StripFlags
    {
        None = 0,
        CompilerStripReflectionData = 1,
        CompilerStripDebugInformation = 2,
        CompilerStripTestBlobs = 4
    }

    [Flags]
    public enum EffectFlags
    {
        None = 0
    }
}

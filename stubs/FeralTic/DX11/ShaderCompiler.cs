// Stand-in for FeralTic's ShaderCompiler (the FeralTic DX11 layer, see README.md): the shader
// profile a device's feature level allows, and shader objects made on the device from bytecode.
using System;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

namespace FeralTic.DX11
{
    public static class ShaderCompiler
    {
        /// <summary>Compiles HLSL source as a shader library (profile lib_5_0, no entry point).</summary>
        public static CompilationResult CompileLibraryFromString(string code)
        {
            return ShaderBytecode.Compile(code, "lib_5_0");
        }

        /// <summary>Compiles an HLSL file (its includes through the handler); a failed compile throws.</summary>
        public static ShaderBytecode CompileFromFile(string path, string profile, string entryPoint, Include include = null, ShaderMacro[] defines = null)
        {
            var result = ShaderBytecode.Compile(System.IO.File.ReadAllText(path), entryPoint, profile, ShaderFlags.None, EffectFlags.None, defines, include, path);
            if (result.HasErrors)
                throw new CompilationException(result.Message);
            return result.Bytecode;
        }

        /// <summary>The stage prefix and the shader model of the device, e.g. "ps_5_0" on level 11.</summary>
        public static string GetShaderProfile<T>(DxDevice device) where T : class
        {
            string stage;
            if (typeof(T) == typeof(VertexShader)) stage = "vs";
            else if (typeof(T) == typeof(HullShader)) stage = "hs";
            else if (typeof(T) == typeof(DomainShader)) stage = "ds";
            else if (typeof(T) == typeof(GeometryShader)) stage = "gs";
            else if (typeof(T) == typeof(PixelShader)) stage = "ps";
            else if (typeof(T) == typeof(ComputeShader)) stage = "cs";
            else throw new NotSupportedException(typeof(T).Name + " is no shader stage");

            var level = device.Device.FeatureLevel;
            string model = level >= FeatureLevel.Level_11_0 ? "5_0" : level >= FeatureLevel.Level_10_1 ? "4_1" : "4_0";
            return stage + "_" + model;
        }

        public static T GetShaderInstance<T>(DxDevice device, ShaderBytecode bytecode) where T : class
        {
            if (bytecode == null)
                throw new ArgumentNullException("bytecode");

            var d3d = device.Device;
            object shader;
            if (typeof(T) == typeof(VertexShader)) shader = new VertexShader(d3d, bytecode);
            else if (typeof(T) == typeof(HullShader)) shader = new HullShader(d3d, bytecode);
            else if (typeof(T) == typeof(DomainShader)) shader = new DomainShader(d3d, bytecode);
            else if (typeof(T) == typeof(GeometryShader)) shader = new GeometryShader(d3d, bytecode);
            else if (typeof(T) == typeof(PixelShader)) shader = new PixelShader(d3d, bytecode);
            else if (typeof(T) == typeof(ComputeShader)) shader = new ComputeShader(d3d, bytecode);
            else throw new NotSupportedException(typeof(T).Name + " is no shader stage");
            return (T)shader;
        }
    }
}

/*
 * Produces device shader objects from effect source files, reusing compiled bytecode through an
 * injected IShaderCache. GetShader fills in a missing profile and asks the cache first. Only on a
 * miss does it compile the file under the data directory, optionally strip reflection data and
 * register the result. It then creates the shader instance and input signature from the bytecode.
 */
using FeralTic;
using FeralTic.DX11;
using SeldaVik.DX11;
using SharpDX.D3DCompiler;
using System;
using System.IO;

namespace SeldaVik.Core.DX11.ShaderCache
{
    public class ShaderFactory
    {
        private IShaderCache shaderCache;
        private ShaderIncludeManager include = new ShaderIncludeManager();
        private string baseshaderpath;
        private string baseshaderhostpath;
        /// <summary>
        /// The include and fx folders are fixed paths below SeldaVikContext.DataPath, combined once
        /// in the constructor.
        /// </summary>
        private string baseshaderincludepath = "\\shaders\\includes\\";
        private string basesubshaderpath;
        private string basesyspath  = "\\shaders\\sysincludes\\";

        /// <summary>
        /// When true, compiled bytecode has its reflection data stripped before it is registered
        /// and used.
        /// </summary>
        public bool StripReflection = true;
        public ShaderFactory(IShaderCache shaderCache)
        {
            if (shaderCache == null) throw new ArgumentNullException("shaderCache");
            this.shaderCache = shaderCache;
            include.DefaultIncludePath = SeldaVikContext.DataPath + baseshaderincludepath;
            include.SysIncludePath = SeldaVikContext.DataPath + basesyspath;
            baseshaderpath = SeldaVikContext.DataPath + "\\shaders\\fx\\";
            baseshaderhostpath = SeldaVikContext.DataPath + "\\shaders\\hosts\\";
            basesubshaderpath = SeldaVikContext.DataPath + "\\shaders\\subshaders\\";
        }

        public T GetShader<T>(DxDevice device, ShaderDescriptor descriptor, out ShaderSignature signature)
            where T : class
        {
            bool found = false;
            // The profile is resolved before the cache lookup, so the lookup key and the
            // registered key both carry the concrete profile rather than an empty one.
            if (string.IsNullOrEmpty(descriptor.Profile)) 
            {
                descriptor = descriptor.AutoProfile<T>(device);
            }

            ShaderBytecode bytecode;
            found = this.shaderCache.TryGetByteCode(descriptor, out bytecode);
            if (found == true)
            {
                signature = ShaderSignature.GetInputSignature(bytecode);
                return ShaderCompiler.GetShaderInstance<T>(device, bytecode);
            }
            // Dots in the descriptor path become folder separators. For example, "post.blur"
            // resolves to the fx folder plus "post\blur.fx".
            string path = Path.Combine(baseshaderpath, descriptor.Path.Replace(".","\\")) + ".fx";
            // The include manager is shared across calls, so its shader path is reset to this
            // file's folder before each compile.
            this.include.ShaderPath =Path.GetDirectoryName(path);
            bytecode = ShaderCompiler.CompileFromFile(path, descriptor.Profile, descriptor.EntryPoint, include, defines: descriptor.Defines);
            if (this.StripReflection == true)
            {
                bytecode = bytecode.Strip(StripFlags.CompilerStripReflectionData);
            }
            if (bytecode != null)
            {
                shaderCache.Register(descriptor, bytecode);
            }
            else
            {
                throw new Exception("Failed to compile shader");
            }
            signature = ShaderSignature.GetInputSignature(bytecode);
            return ShaderCompiler.GetShaderInstance<T>(device, bytecode);
        }
        /// <summary>
        /// Convenience overload that discards the input signature.
        /// </summary>
        public T GetShader<T>(DxDevice device, ShaderDescriptor descriptor) where T : class
        {
            ShaderSignature signature;
            return this.GetShader<T>(device, descriptor, out signature);
        }
    }
}

/*
 * Resolves DX11 shader files and compiles them into effects through one lazily created instance.
 * Dotted shader names become nested folders under fixed fx, hosts and subshaders roots, with .fx
 * or .fxh appended. Only GetShader with macros consults the injected cache and registers
 * successful compiles. One include manager is shared by all calls, and each compile first points
 * its ShaderPath at the target file's folder.
 */
using EvveTo;
using FeralTic.DX11;
using SeldaVik.Core.DX11.Utils;
using SeldaVik.Core;
using SharpDX.Direct3D;
using SharpDX.D3DCompiler;
using System;
using System.IO;
using System.Windows.Forms;

namespace SeldaVik.DX11
{
    /// <summary>
    /// Process-wide shader lookup for DX11 effects; every path is rooted under
    /// SeldaVikContext.DataPath, so that must be set before the first use of Instance.
    /// </summary>
    public class ShaderManager : IShaderManager
    {
        //DX11 Specific Shader Manager

        private static ShaderManager instance;

        /// <summary>
        /// Suffixes joined to DataPath in the constructor; their leading backslash supplies the
        /// separator.
        /// </summary>
        private String baseincludepath = "\\shaders\\includes\\";
        private String baseshaderpath;
        private String sysincludepath = "\\shaders\\sysincludes\\";
        private String baseshaderhostpath;
        private String basesubshaderpath;

        //--------
        private ShaderIncludeManager include = new ShaderIncludeManager();

        /// <summary>
        /// Starts as an EmptyShaderCache; only the ShaderCache setter replaces it.
        /// </summary>
        private IShaderCache cache;
        /// <summary>
        /// Builds every root from DataPath once, so a later change to DataPath does not move them.
        /// </summary>
        private ShaderManager()
        {
            include.DefaultIncludePath = SeldaVikContext.DataPath + baseincludepath;
            include.SysIncludePath = SeldaVikContext.DataPath + sysincludepath;
            baseshaderpath = SeldaVikContext.DataPath + "\\shaders\\fx\\";
            baseshaderhostpath = SeldaVikContext.DataPath + "\\shaders\\hosts\\";
            basesubshaderpath = SeldaVikContext.DataPath + "\\shaders\\subshaders\\";
            cache = new EmptyShaderCache();
        }

        public static ShaderManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ShaderManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Write-only; the new cache serves every later GetShader lookup.
        /// </summary>
        public IShaderCache ShaderCache
        {
            set { cache = value; }
        }

        public string GetShaderHostCode(string shadername)
        {
            // Every dot becomes a folder separator, so "post.blur" reads hosts\post\blur.fx;
            // File.ReadAllText throws if that file is absent.
            var filename = shadername.Replace(".", "\\");
            filename = baseshaderhostpath + filename + ".fx";
            return File.ReadAllText(filename);
        }

        public string GetSubShaderCode(string shadername)
        {
            var filename = shadername.Replace(".", "\\");
            filename = basesubshaderpath + filename + ".fxh";
            return File.ReadAllText(filename);
        }

        /// <summary>
        /// Each call wraps the effect in a new EffectInstance; the cast throws InvalidCastException
        /// if device is not a DxDevice.
        /// </summary>
        public EffectInstance GetShaderInstance(RenderDevice device, String path, ShaderMacro[] macros = null )
        {
            var effect = GetShader(path, macros);
            
            return new EffectInstance((DxDevice)device, effect);
        }

        /// <summary>
        /// On a cache miss the file is compiled and returned even if compilation failed, so callers
        /// check IsCompiled; only compiled effects are registered, so a failed shader is compiled
        /// again on the next call.
        /// </summary>
        public DX11Effect GetShader(string shadername, ShaderMacro[] defines = null)
        {
            bool validShader = false;

            //check for cache
            DX11Effect cachedEffect;

            validShader = cache.GetShader(shadername, defines, out cachedEffect);

            if (validShader) return cachedEffect;
            
           

            var filename = shadername.Replace(".", "\\");
            filename = baseshaderpath + filename + ".fx";
            // Lets relative includes resolve beside the file, for example fx\post for "post.blur".
            include.ShaderPath = Path.GetDirectoryName(filename);
            var effect = DX11Effect.CompileFromFile(filename, include, defines);

            if (effect.IsCompiled && !validShader)
            {
                cache.RegisterFileShader(shadername, defines, effect);
            }

            return effect;
        }

        public string ResolveHostPath (string shadername)
        {
            var filename = shadername.Replace(".", "\\");
            filename = baseshaderhostpath + filename + ".fx";
            return filename;
        }

        /// <summary>
        /// Compiles the supplied code rather than the file; the host path only sets the include
        /// folder, and subshaders becomes an additional include root. Nothing is cached here.
        /// </summary>
        public DX11Effect GetHostShader ( Guid nodeid, string shadername, string code, ShaderMacro[] defines = null)
        {
            var filename = shadername.Replace(".", "\\");
            filename = baseshaderhostpath + filename + ".fx";
            include.ShaderPath = Path.GetDirectoryName(filename);

            include.UseAdditional = true;
            include.AdditionalPath = basesubshaderpath;

            var effect = DX11Effect.CompileFromString(code, include, defines);

            return effect;
        }

        /// <summary>
        /// Bypasses the cache, base roots and defines; the path and include are used as given.
        /// </summary>
        public DX11Effect GetShader(string path, Include include)
        {
            return DX11Effect.CompileFromFile(path, include);
        }

        public EffectInstance GetShaderInstance(RenderDevice device, ShaderElement path)
        {
            // Namespace "post" and ShaderName "blur" give "post.blur", which resolves to
            // fx\post\blur.fx.
            var effect = GetShader(path.Namespace + "." + path.ShaderName, path.Macros);
            return new EffectInstance((DxDevice)device, effect);
        }

        public EffectInstance GetHostShader(RenderDevice device, string shadername, string code, ShaderMacro[] defines = null)
        {
            return null;
        }

       
    }
}

/*
 * Maps dotted shader names to .fx and .fxh files under the data folder's shader directories, then
 * reads, compiles or wraps them as effect instances for a device. GetEffect checks the effect
 * cache first and registers only successful file compiles. The cache is an EmptyEffectCache until
 * one is assigned through EffectCache. All compiles share one include manager: most calls set its
 * ShaderPath to the shader's folder first, and GetHostEffect also turns on an additional subshader
 * path that stays on for later compiles.
 */
using System;

namespace SeldaVik.DX11
{
    using SharpDX;
    using SharpDX.Direct3D;
    using SharpDX.Direct3D11;
    using FeralTic.DX11;
    using EvveTo;
    using System.IO;
    using SeldaVik.Core;
    using SeldaVik.Core.DX11.Utils;
    using SharpDX.D3DCompiler;


    
    /// <summary>
    /// This is a process-wide singleton; every shader folder is rooted at SeldaVikContext.DataPath
    /// as it stood at first access.
    /// </summary>
    public class EffectManager : IEffectManager
    {
        static EffectManager instance = null;

        string baseshaderpath = null;
        /// <summary>
        /// Folder suffixes that the constructor appends to the data path to build the include
        /// roots.
        /// </summary>
        string baseincludepath = "\\shaders\\includes\\";
        string sysincludepath = "\\shaders\\sysincludes\\";
        string baseshaderhostpath = null;
        string basesubshaderpath = null;
        ShaderIncludeManager include = new ShaderIncludeManager();
        IEffectCache cache = null;

        EffectManager()
        {
            // All folder roots are computed here once, so a later change to the data path does not
            // reach an instance that already exists.
            include.DefaultIncludePath = SeldaVikContext.DataPath+baseincludepath;
            include.SysIncludePath = SeldaVikContext.DataPath + sysincludepath;
            baseshaderpath = SeldaVikContext.DataPath + "\\shaders\\fx\\";
            baseshaderhostpath = SeldaVikContext.DataPath + "\\shaders\\hosts\\";
            basesubshaderpath = SeldaVikContext.DataPath + "\\shaders\\subshaders\\";
            this.cache = new EmptyEffectCache();
        }

        public static EffectManager Instance
        {
            get
            {
                // Created on first access to Instance.
                if (instance == null)
                {
                    instance = new EffectManager();
                }
                return instance;
            }
        }
        public IEffectCache EffectCache { set { this.cache = value;} }

        public ShaderIncludeManager IncludeManager
        {
            get
            {
                return include;
            }
        }

        public string GetEffectCode(string shadername)
        {
            // For example, "post.blur" becomes DataPath + "\shaders\fx\post\blur.fx".
            String shadernorm = shadername.Replace(".", "\\");
            shadernorm = baseshaderpath + shadernorm + ".fx";
            // Records the shader's folder on the shared include manager, even though this method
            // only reads the text.
            include.ShaderPath = Path.GetDirectoryName(shadernorm);
            return File.ReadAllText(shadernorm);
        }
        public string GetHostCode(string shadername)
        {
            String shadernorm = shadername.Replace(".", "\\");
            shadernorm = baseshaderhostpath + shadernorm + ".fx";
            return File.ReadAllText(shadernorm);
        }

        public string GetSubShaderCode(string shadername)
        {
            String shadernorm = shadername.Replace(".", "\\");
            shadernorm = basesubshaderpath + shadernorm + ".fxh";
            return File.ReadAllText(shadernorm);
        }




        public EffectInstance GetInstance(RenderDevice device, String path,ShaderMacro[] macros=null)
        {
            DX11Effect fx = GetEffect(path,macros);
            // An uncompiled effect is turned into a CompilationException that carries the
            // compiler's error message.
            if (!fx.IsCompiled)
            {
                throw new SharpDX.D3DCompiler.CompilationException(fx.ErrorMessage);
            }
            return new FeralTic.DX11.EffectInstance((FeralTic.DX11.DxDevice)device, fx);
        }

        public DX11Effect GetEffect(String shadername, ShaderMacro[] defines = null)
        {
            bool cached = false;
            DX11Effect cfx = null;
            // The cache lookup uses both the name and the macro set, so the same shader with
            // different defines counts as a separate entry.
            cached = cache.TryGetEffect(shadername, defines, out cfx);
            if (cached)
            {
                return cfx;
            }
            
            String shadernorm = shadername.Replace(".", "\\");
            shadernorm = baseshaderpath + shadernorm + ".fx";
            include.ShaderPath = Path.GetDirectoryName(shadernorm);
            // On a cache miss the file is compiled with the shared include manager, and failed
            // compiles are returned without being cached.
            DX11Effect fx = DX11Effect.CompileFromFile(shadernorm, include, defines);
            if (fx.IsCompiled && (!cached))
            {
                cache.RegisterFileEffect(shadername, defines, fx);
            }
            return fx;
        }

        /// <summary>
        /// Uses the same mapping as GetHostCode but returns the path without reading the file.
        /// </summary>
        public string ResolveHostPath(String shadername)
        {
            String shadernorm = shadername.Replace(".", "\\");
            shadernorm = baseshaderhostpath + shadernorm + ".fx";
            return shadernorm;
        }

        public DX11Effect GetHostEffect(Guid nodeid,String shadername,string code, ShaderMacro[] defines = null)
        {
            String shaderpath = shadername.Replace(".", "\\");
            shaderpath = baseshaderhostpath + shaderpath + ".fx";
            include.ShaderPath = Path.GetDirectoryName(shaderpath);
            // The code comes from the caller rather than from a file, and the subshader folder is
            // added as an extra include location.
            include.UseAdditional = true;
            include.AdditionalPath = basesubshaderpath;
            DX11Effect fx = DX11Effect.CompileFromString(code, include, defines);
            return fx;
        }

        public DX11Effect FromString(string code)
        {
            // Uses whatever ShaderPath the most recent call left on the shared include manager.
            return DX11Effect.CompileFromString(code, include, null);
        }

        public DX11Effect GetEffect(string path, SharpDX.D3DCompiler.Include include)
        {
            // This overload skips both the cache and the shared include manager, and uses the
            // include handler the caller passes in.
            return DX11Effect.CompileFromFile(path,include);
        }

        public EffectInstance GetInstance(RenderDevice device, ShaderElement path)
        {
            // Namespace and shader name are joined with a dot, so "post" and "blur" resolve
            // through "post.blur".
            DX11Effect fx = GetEffect(path.Namespace + "." + path.ShaderName, path.Macros);
            if (!fx.IsCompiled)
            {
                throw new SharpDX.D3DCompiler.CompilationException(fx.ErrorMessage);
            }
            return new FeralTic.DX11.EffectInstance((FeralTic.DX11.DxDevice)device, fx);
        }

        public EffectInstance GetHostInstance(RenderDevice device, string shadername, string code, ShaderMacro[] defines = null)
        {
            return null;
        }
    }
}

/*
 * Builds one host effect from a named host shader and the include code of a single connected
 * library builder, then applies that builder to the effect instance. Initialize wraps the
 * container in a GenericHandler whose InvalidateRequest triggers a recompile. CompileRequest also
 * recompiles and fixes the macros used by later compiles. Each compile disposes the current
 * instance, splices the builder's IncludeCode into the host source, runs the replacer functions in
 * order and keeps the effect only if it compiled. Compiled is raised after every compile attempt,
 * even when nothing is connected or compilation failed.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Library;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using System.Collections.Generic;
using System.Linq;
using ShaderManager = SeldaVik.DX11.ShaderManager;
using FeralTic.DX11;

namespace SeldaVik.Core.DX11
{
    public class SingleFunctionHandler<T> where T : LibraryCodeBuilder
    {
        private ISceneGraphNodeContainer container;

        protected GenericHandler<T> handler = null;

        public event EventHandler Compiled;

        private EffectInstance effectinstance = null;

        public EffectInstance ShaderInstance
        {
            get { return this.effectinstance; }
            protected set { effectinstance = value; }
        }


        private String GetHostCode()
        {
            return ShaderManager.Instance.GetShaderHostCode(hostname);
        }

        private String hostname;

        public void Initialize(ISceneGraphNodeContainer container, String host,params Func<string,T,string>[] replacers)
        {
            this.container = container;
            this.hostname = host;
            handler = new GenericHandler<T>(container);
            handler.InvalidateRequest += InvalidateRequest;
            // Replacers are kept in the order given and run in that order on every compile.
            this.replacefuncs.AddRange(replacers);
        }
      
        private void InvalidateRequest(object sender, EventArgs e)
        {
            CompileShader();
        }

        private List<Func<String, T, String>> replacefuncs = new List<Func<string, T, string>>();

        private void CompileShader()
        {
            if (ShaderInstance != null)
            {
                ShaderInstance.Dispose();
                ShaderInstance = null;
            }

            // With no connected builder, the instance stays null after disposal and Apply does
            // nothing.
            if (handler.Interface != null)
            {
                // Starts from requestedMacros, which is empty until CompileRequest supplies
                // macros.
                var macros = new List<ShaderMacro>(requestedMacros);
                String code;
                code = GetHostCode();

                String scode = "";

                if (handler.Interface != null)
                    scode = scode + handler.Interface.IncludeCode;
                code = code.Replace("#include <subshaders.fxh>", scode);
                
                // Each replacer receives the previous replacer's output together with the builder;
                // the lambda reassigns the captured code variable.
                replacefuncs.ForEach(f=>code = f(code,handler.Interface));

                DX11Effect effect = ShaderManager.Instance.GetHostShader(this.container.NodeId, hostname, code, macros.ToArray());

                // A failed compile leaves Effect at its previous value while ShaderInstance stays
                // null.
                if (effect.IsCompiled)
                {
                    this.Effect = effect;
                    this.ShaderInstance = new EffectInstance(container.RenderDevice as DxDevice, effect);
                }
            }

            if (Compiled != null)
            {
                this.Compiled(this, new EventArgs());
            }
        }


        private ShaderMacro[] requestedMacros = new ShaderMacro[0];

        public DX11Effect Effect { get; private set; }

        /// <summary>
        /// Compiles again with these macros, now and on each later invalidation.
        /// </summary>
        public void CompileRequest(params ShaderMacro[] macros)
        {
            this.requestedMacros = macros;
            CompileShader();
        }

        /// <summary>
        /// Swaps in an instance for the given effect without checking IsCompiled and without
        /// raising Compiled.
        /// </summary>
        public void AssingEffect(DX11Effect effect)
        {
            if (ShaderInstance != null)
            {
                ShaderInstance.Dispose();
            }
            this.Effect = effect;
            this.ShaderInstance = new EffectInstance(container.RenderDevice as DxDevice, effect);
        }

        public void Dispose()
        {
            if (handler != null)
            {
                handler.InvalidateRequest -= InvalidateRequest;
            }

            if (ShaderInstance != null)
            {
                ShaderInstance.Dispose();
                ShaderInstance = null;
            }

        }

        /// <summary>
        /// Reads handler.Interface at call time; a ShaderInstance exists only if a builder was
        /// connected at the last successful compile or after AssingEffect.
        /// </summary>
        public void Apply()
        {
            Boolean good = ShaderInstance != null;

            if (good)
            {
                T p = handler.Interface;
                p.Apply(ShaderInstance);
            }
        }

       
    }
}

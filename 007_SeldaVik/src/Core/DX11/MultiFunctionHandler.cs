/*
 * Builds one host effect from a named host shader plus the include code of every valid handler
 * element, then applies the elements to the resulting effect instance. Initialize stores the
 * container and host name and subscribes to each element's InvalidateRequest. Any element
 * invalidation, macro change or forced rebuild then reruns the compile. A compile disposes the old
 * instance, gathers macros, splices the element code into the host source and passes the effect to
 * AssignEffect. AssignEffect creates a new instance only when the effect compiled, then raises
 * Compiled. Apply hands the current instance to every element, valid or not, and does nothing
 * while no instance exists.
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
using SeldaVik.Runtime;

namespace SeldaVik.Core.DX11
{
    public class MultiFunctionHandler<T>
        where T : IHandlerElement
    {
        private ISceneGraphNodeContainer container;

        protected List<T> handlers = new List<T>();

        public event EventHandler Compiled;

        private EffectInstance effectinstance = null;

        private DX11Effect effect = null;

        public EffectInstance ShaderInstance
        {
            get { return this.effectinstance; }
            protected set { effectinstance = value; }
        }

        public DX11Effect Effect
        {
            get { return this.effect; }
            protected set { effect = value; }
        }

       

        private String GetHostCode()
        {
            return ShaderManager.Instance.GetShaderHostCode(hostname);
        }

        private ShaderMacro[] additionalmacros;
        private Boolean usemacro;
        private String hostname;
        public void Initialize(ISceneGraphNodeContainer container, String host, params T[] handlers)
        {
            this.container = container;
            this.hostname = host;
            this.handlers.AddRange(handlers);
            // Each element's invalidation triggers a full recompile of the one shared effect.
            this.handlers.ForEach(handler => handler.InvalidateRequest += InvalidateRequest);
            
        }

        /// <summary>
        /// The macro array is stored and reused by every later compile until UnSetMacro clears
        /// usemacro.
        /// </summary>
        public void SetMacros(params ShaderMacro[] sm)
        {
            this.additionalmacros = sm;
            this.usemacro = true;
            this.CompileShader();
        }

        public void UnSetMacro()
        {
            this.usemacro = false;
            this.CompileShader();
        }

        public void ForceRebuild()
        {
            this.CompileShader();
        }

        private void InvalidateRequest(object sender, EventArgs e)
        {
            CompileShader(); 
        }

        /// <summary>
        /// Lists, in handler order, the EnabledMacro of each element whose Builder is non-null and
        /// IsValid. It does not include ENABLE_SUBSHADERS or the extra macros that a compile adds.
        /// </summary>
        public List<ShaderMacro> Macros
        {
            get
            {
                var valids = from handler in this.handlers
                             where handler.Builder != null && handler.Builder.IsValid
                             select handler;

                var result = (from handler in valids
                              select handler.EnabledMacro).ToList();

                return result;
            }
        }

        public void AssignEffect(DX11Effect effect)
        {
            this.Effect = effect;
            if (effect.IsCompiled)
            {
                // When reached from CompileShader, the old instance was already cleared, so a
                // failed compile leaves ShaderInstance null and Apply skips every element until a
                // later compile succeeds.
                this.ShaderInstance = new EffectInstance(container.RenderDevice as DxDevice, effect);
            }
            if (Compiled != null)
            {
                this.Compiled(this, new EventArgs());
            }

        }

        private void CompileShader()
        {
            // Server mode never compiles, so ShaderInstance stays null and Apply does nothing.
            if (container.Context.AppMode == AppMode.Server) return;

            if (this.ShaderInstance != null)
            {
                this.ShaderInstance.Dispose();
                this.ShaderInstance = null;
            }

            var macros = new List<ShaderMacro>();

            // ENABLE_SUBSHADERS is defined as 1 on every compile, ahead of the extra macros and
            // the per-element macros.
            macros.Add(new ShaderMacro("ENABLE_SUBSHADERS", 1));

            if (this.usemacro)
            {
                if (this.additionalmacros != null)
                {
                    for (int i = 0; i < additionalmacros.Length; i++)
                    {
                        macros.Add(additionalmacros[i]);
                    }
                }
            }
                 
            String code = GetHostCode();
            
            String scode = "";

            // The query is deferred, so each of the two loops below enumerates it anew, checking
            // Builder and IsValid again.
            var valids = from candidate in handlers
                         where candidate.Builder != null && candidate.Builder.IsValid
                         select candidate;

            // Example: two valid elements with include code A and B give scode "A\r\nB\r\n", and
            // both enabled macros are added after the extra macros.
            foreach (var valid in valids)
            {
                var handler = valid;
                macros.Add(handler.EnabledMacro);
                scode = scode + handler.Builder.IncludeCode + "\r\n";

            }

            // The include directive is replaced as literal text; a host source without that exact
            // line receives no element code.
            code = code.Replace("#include <subshaders.fxh>", scode);

            // Each valid element may then rewrite the combined source. Rewrites run in handler
            // order, so later elements see the edits of earlier ones.
            foreach(var valid in valids)
            {
                var handler = valid;
                code = handler.Replace(code);    
            
            }

            // The effect is requested by node id and host name together with the assembled code
            // and macros.
            DX11Effect effect = ShaderManager.Instance.GetHostShader(this.container.NodeId, hostname, code, macros.ToArray());
            this.AssignEffect(effect);
        }

        public void Dispose()
        {
            this.handlers.ForEach(handler => handler.InvalidateRequest -= InvalidateRequest);

            if (this.ShaderInstance != null)
            {
                this.ShaderInstance.Dispose();
                this.ShaderInstance = null;
            }
        }

        public void Apply()
        {
            if (this.ShaderInstance != null)
            {
                handlers.ForEach(h=>h.Apply(ShaderInstance));

            }
        }
    }
}

/*
 * Hosts one connected sub-shader object and keeps a compiled effect instance for it. Initialize
 * registers with the container for connect and disconnect of sub-shader objects. On connect, the
 * host subscribes to the object's events, sets its template and compiles. Each successful compile
 * replaces Shader, binds the sub-shader to it and raises ShaderCompiled. Parameter changes are
 * forwarded as ParamsChanged.
 */
using System;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11;
using SeldaVik.Runtime;

namespace SeldaVik.Patches.DX11
{
    using SeldaVik.DX11.SceneGraph;
    using FeralTic.DX11.Geometry;
    using FeralTic.DX11;
    public class SubShaderHost
    {
        ISceneGraphNodeContainer container;
        ISubShaderScriptObject subshader;

        string shaderhostpath;

        string templatepath;
        string interfacename;
        bool listenparams;

        public event SubShaderCompiledDelegate ShaderCompiled;
        public event EventHandler ParamsChanged;

        DX11Effect effect;

        /// <summary>
        /// Recreated on every successful compile; the previous instance is disposed first.
        /// </summary>
        public EffectInstance Shader { get; private set; }
        public DX11Effect Effect { get { return this.effect; } }
        public bool IsConnected { get { return (subshader != null); } }

        /// <summary>
        /// Uses subshader, which is null while disconnected, so check IsConnected before calling.
        /// </summary>
        public void Apply()
        {
            this.subshader.Apply(Shader);
        }

        public void Initialize(ISceneGraphNodeContainer container,
            string shaderhostpath,
            string templatepath,
            string interfacename,
            bool listenforchange)
        {
            this.container = container;
            this.container.AddHandler<ISubShaderScriptObject>(false);
            this.container.Sink.SubObjectConnected += SubObjectConnected;
            this.container.Sink.SubObjectDisconnected += SubObjectDisconnected;

            this.shaderhostpath = shaderhostpath;
            this.templatepath = templatepath;
            this.interfacename = interfacename;


            this.listenparams = listenforchange;
        }

        private void SubObjectConnected(Object instance)
        {
            subshader = (ISubShaderScriptObject)instance;
            subshader.Changed += subshader_Changed;
            subshader.ParamChanged += subshader_ParamChanged;
            subshader.SetTemplate(templatepath);

            CompileShader();
        }

        void subshader_ParamChanged(object sender, EventArgs e)
        {
            if (ParamsChanged != null)
            {
                ParamsChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Unsubscribing stops a disconnected object from triggering recompiles. Shader and effect
        /// are kept.
        /// </summary>
        private void SubObjectDisconnected(Object instance)
        {
            if (subshader != null)
            {
                subshader.Changed -= subshader_Changed;
                subshader.ParamChanged -= subshader_ParamChanged;
            }

            subshader = null;
        }


        private void subshader_Changed(object sender, EventArgs e)
        {
            CompileShader();
        }
        private void CompileShader()
        {
            // Outside embedded mode, the effect is compiled from the host code fetched by path. In
            // embedded mode, the effect set by BindShader is reused; without that call, effect is
            // still null here.
            if (container.Context.AppMode != AppMode.Embedded)
            {
                String code = ShaderManager.Instance.GetShaderHostCode(shaderhostpath);
                effect = DX11Effect.CompileFromString(code, subshader.Handler, null);
            }

            if (effect.IsCompiled)
            {
                // Disposing the old instance before replacing it releases its resources.
                if (Shader != null)
                {
                    Shader.Dispose();
                    Shader = null;
                }

                Shader = new EffectInstance((FeralTic.DX11.DxDevice)container.RenderDevice, effect);

                subshader.Bind(Shader, interfacename, listenparams);
                if (ShaderCompiled != null)
                {
                    ShaderCompiled(Shader);
                }
            }
        }

        /// <summary>
        /// Only stores the effect. Shader is built from it at the next compile, which runs on
        /// connect or on a sub-shader change.
        /// </summary>
        public void BindShader(byte[] data)
        {
            effect = DX11Effect.LoadFromByteCode(data);
        }
    }
}

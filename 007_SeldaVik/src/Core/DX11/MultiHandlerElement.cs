/*
 * Wraps a GenericHandler over a scene-graph container so shader code can optionally include a
 * library code builder. When the handler has an interface, EnabledMacro reports "1", Replace runs
 * the injectors over the shader source and Apply passes the effect instance to the builder.
 * Otherwise the macro is "0" and source and effect are left unchanged. Invalidation requests from
 * the handler are re-raised as this element's own event.
 */
using FeralTic.DX11.Resources;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Library;
using SharpDX.Direct3D;
using System;
using System.Collections.Generic;
using FeralTic.DX11;


namespace SeldaVik.Core.DX11
{
    public class MultiHandlerElement<T>: IHandlerElement
        where T: LibraryCodeBuilder
    {
        string macroname;
        List<Func<string, T,string>> replacefuncs = new List<Func<string, T,string>>();
        public MultiHandlerElement(ISceneGraphNodeContainer container,  string macroname, params Func<string,T, string>[] injectors)
        {
            this.macroname = macroname;
            this.replacefuncs.AddRange(injectors);
            this.Handler = new GenericHandler<T>(container, null);
            this.Handler.InvalidateRequest += this.Handler_InvalidateRequest;
        }

        public void Invalidate()
        {
            // Uses the same relay as handler-raised requests, so subscribers see this element as
            // the sender.
            Handler_InvalidateRequest(this, new EventArgs());
        }
        void Handler_InvalidateRequest(object sender, EventArgs e)
        {
            // With no subscribers the event is null, so the request is dropped instead of
            // throwing.
            if (InvalidateRequest != null)
            {
                InvalidateRequest(sender, e);
            }
        }

       
        public event EventHandler InvalidateRequest;

       
        public GenericHandler<T> Handler { get; private set; }

        public ShaderMacro EnabledMacro
        {
            get
            {
                return new ShaderMacro(this.macroname, (this.Handler.Interface != null) ? "1" : "0");
            }
        }

        public string Replace(string code)
        {
            if (this.Handler.Interface != null)
            {
                // Injectors run in constructor order and each receives the previous output: with
                // injectors A then B, the result is B(A(code)).
                this.replacefuncs.ForEach(f => code = f(code, this.Handler.Interface));
            }
            return code;
        }
        public void Apply(FeralTic.DX11.EffectInstance shader)
        {
            if (this.Handler.Interface != null)
            {
                var g = Handler.Interface as LibraryCodeBuilder;
                g.Apply(shader);
            }
        }

        public LibraryCodeBuilder Builder
        {
            get {
                return this.Handler.Interface as LibraryCodeBuilder;
            }
        }
    }
}

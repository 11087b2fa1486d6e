/*
 * Combines up to three optional shader sub-functions (displacement, direction and operator) into a
 * host shader's source and parameters. Each sub-function comes from its own GenericHandler.
 * ProcessCode splices their include code and call statements into marker includes and returns the
 * macros that enable them. Apply then passes the same effect to each sub-function that is present.
 * An invalidate request from any handler is re-raised as RebuildRequested, and Dispose detaches
 * from all three handlers.
 */
using System;
using System.Collections.Generic;
using SeldaVik.API.DX11;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX.Direct3D;
using SharpDX.D3DCompiler;
using SharpDX;
using SeldaVik.DX11;
using SharpDX.DXGI;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;

namespace SeldaVik.Core.DX11.Rendering.GeoStruct
{    
    public class CellDisplaceLibraryHandler : IDisposable
    {
        private readonly ISceneGraphNodeContainer container;

        private readonly GenericHandler<DisplaceFunctionBuilder> subdisplacer;
        private readonly GenericHandler<OperatorFunctionBuilder> suboperator;
        private readonly GenericHandler<DirectionFunctionBuilder> subdirection;

        public event EventHandler RebuildRequested;

        public CellDisplaceLibraryHandler(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.subdisplacer = new GenericHandler<DisplaceFunctionBuilder>(container, null);
            this.subdisplacer.InvalidateRequest += InvalidateRequest;
            this.suboperator = new GenericHandler<OperatorFunctionBuilder>(container, null);
            this.suboperator.InvalidateRequest += InvalidateRequest;
            this.subdirection = new GenericHandler<DirectionFunctionBuilder>(container, null);
            this.subdirection.InvalidateRequest += InvalidateRequest;
        }

        public bool HasDisplacer { get { return this.subdisplacer.HasInterface; } }

        public Tuple<string,List<ShaderMacro>> ProcessCode(string code)
        {
            List<ShaderMacro> macros = new List<ShaderMacro>();
            string func = "";

            // Include code is concatenated in displacer, direction, operator order, whatever the
            // order of the later call replacements.
            if (this.subdisplacer.Interface != null) 
            {
                func += this.subdisplacer.Interface.IncludeCode;
                macros.Add(new ShaderMacro("USE_DISPLACER", "1"));
            }

            if (this.subdirection.Interface != null) 
            {
                func += this.subdirection.Interface.IncludeCode;
            }

            if (this.suboperator.Interface != null)
            {
                func += this.suboperator.Interface.IncludeCode;
            }

            // Markers whose sub-function is absent stay in the code unchanged, and string.Replace
            // substitutes every occurrence, not just the first.
            code = code.Replace("#include <subshaders.fxh>", func);

            if (this.suboperator.Interface != null)
            {
                macros.Add(new ShaderMacro("USE_OPERATOR", "1"));
                // For an operator named f, the marker becomes the statement dispamount =
                // f(dispamount);, so the operator rewrites the displacement amount in place.
                code = code.Replace("#include <operator.fxh>",
                    "dispamount = " + this.suboperator.Interface.FunctionName + "(dispamount);");
            }

            if (this.subdirection.Interface != null)
            {
                macros.Add(new ShaderMacro("USE_DIRECTION","1"));
                // Direction functions receive p, n and the current dispamount, and their result is
                // assigned to dir.
                code = code.Replace("#include <direction.fxh>", "dir = " + this.subdirection.Interface.FunctionName + "(p,n,dispamount);");
            }

            if (this.subdisplacer.Interface != null)
            {
                // USE_DISPLACER was already added to the macros together with the include code, so
                // nothing is added here.
                code = code.Replace("#include <dispfunction.fxh>",
                    "dispamount = " + this.subdisplacer.Interface.FunctionName + "(p,n,iv);");
            }

            return new Tuple<string, List<ShaderMacro>>(code, macros);
        }

        public void Apply(EffectInstance effect)
        {
            if (this.subdisplacer.Interface != null)
                this.subdisplacer.Interface.Apply(effect);

            if (this.subdirection.Interface != null)
                this.subdirection.Interface.Apply(effect);

            if (this.suboperator.Interface != null)
                this.suboperator.Interface.Apply(effect);
        }

        private void InvalidateRequest(object sender, EventArgs e)
        {
            // Copying the delegate to a local avoids a race where the last subscriber leaves
            // between the null check and the call.
            var eh = RebuildRequested;
            if (eh != null) eh(this, new EventArgs());
        }

        public void Dispose()
        {
            this.subdisplacer.InvalidateRequest -= InvalidateRequest;
            this.suboperator.InvalidateRequest -= InvalidateRequest;
            this.subdirection.InvalidateRequest -= InvalidateRequest;
        }
    }
}

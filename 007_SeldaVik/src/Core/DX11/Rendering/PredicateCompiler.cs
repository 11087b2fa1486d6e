/*
 * Two classes turn connected subshader builders into shader source, macros and effect parameters.
 * PredicateHandler handles a single triangle predicate. LibraryConnectionHandlers handles
 * displacer, operator, direction, predicate and point builders. In both, ProcessCode replaces the
 * "#include <subshaders.fxh>" line with the builders' include code and swaps other placeholder
 * include lines for generated calls. It returns the code as Item1 and the added macros as Item2.
 * Apply pushes each connected builder's parameters into an effect compiled from that code. Any
 * builder's InvalidateRequest raises RebuildRequested so the owner can recompile, and Dispose only
 * unsubscribes.
 */
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using FeralTic.DX11;
using SharpDX.Direct3D;
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.DX11.Rendering
{


    /// <summary>
    /// Wraps one TrianglePredicateBuilder connection and reports whether it is connected.
    /// </summary>
    public class PredicateHandler : IDisposable
    {
        private readonly ISceneGraphNodeContainer container;
        private readonly GenericHandler<TrianglePredicateBuilder> predicateHandler;

        public PredicateHandler(ISceneGraphNodeContainer container)
        {
            this.container = container;

            this.predicateHandler = new GenericHandler<TrianglePredicateBuilder>(container, null);
            this.predicateHandler.InvalidateRequest += InvalidateRequest;
        }

        public bool HasPredicate
        {
            get
            {
                return predicateHandler.HasInterface;
            }
        }

        public Tuple<string, List<ShaderMacro>> ProcessCode(string code)
        {
            List<ShaderMacro> macroadd = new List<ShaderMacro>();

            string appendcode = "";
            // With no predicate, the subshader include line is replaced by an empty string, the
            // predicate placeholder stays in the code and PREDICATED is not defined.
            if (this.predicateHandler.Interface != null)
            {
                appendcode += predicateHandler.Interface.IncludeCode;
                appendcode += predicateHandler.Interface.HiddenCbufferCode;
            }
            code = code.Replace("#include <subshaders.fxh>", appendcode);

            if (predicateHandler.Interface != null)
            {
                macroadd.Add(new ShaderMacro("PREDICATED", "1"));
                // The placeholder becomes "predicate=" followed by the text FunctionCall("tri")
                // returns.
                code = code.Replace("#include <predicate_apply.fxh>", "predicate=" + predicateHandler.Interface.FunctionCall("tri"));
            }

            var mover = new Tuple<string, List<ShaderMacro>>(code, macroadd);
            return mover;
        }

        public void Apply(EffectInstance effect)
        {
            if (predicateHandler.Interface != null)
            {
                predicateHandler.Interface.Apply(effect);
            }
        }

        private void InvalidateRequest(object sender, EventArgs e)
        {
            // A fresh EventArgs is sent with this handler as sender, so listeners do not see which
            // builder changed.
            RebuildRequested?.Invoke(this, new EventArgs());
        }

        public event EventHandler RebuildRequested;

        public void Dispose()
        {
            // Only the subscription is removed; the generic handler itself is not disposed.
            predicateHandler.InvalidateRequest -= InvalidateRequest;
        }
    }

    /// <summary>
    /// Combines five builder connections; a change in any of them raises the same RebuildRequested
    /// event.
    /// </summary>
    public class LibraryConnectionHandlers : IDisposable
    {
        private readonly ISceneGraphNodeContainer container;
        private readonly GenericHandler<TrianglePointBuilder> subpoint;
        private readonly GenericHandler<DisplaceFunctionBuilder> subdisplacer;
        private readonly GenericHandler<OperatorFunctionBuilder> suboperator;
        private readonly GenericHandler<DirectionFunctionBuilder> subdirection;
        private readonly GenericHandler<TrianglePredicateBuilder> predicateHandler;

        public LibraryConnectionHandlers(ISceneGraphNodeContainer container)
        {
            this.container = container;

            this.subdisplacer = new GenericHandler<DisplaceFunctionBuilder>(container, null);
            this.subdisplacer.InvalidateRequest += InvalidateRequest;
            this.suboperator = new GenericHandler<OperatorFunctionBuilder>(container, null);
            this.suboperator.InvalidateRequest += InvalidateRequest;

            this.subdirection = new GenericHandler<DirectionFunctionBuilder>(container, null);
            this.subdirection.InvalidateRequest += InvalidateRequest;

            this.predicateHandler = new GenericHandler<TrianglePredicateBuilder>(container, null);
            this.predicateHandler.InvalidateRequest += InvalidateRequest;

            this.subpoint = new GenericHandler<TrianglePointBuilder>(container, null);
            this.subpoint.InvalidateRequest += InvalidateRequest;
        }

        public bool HasDisplacer
        {
            get
            {
                return subdisplacer.HasInterface;
            }
        }

        public Tuple<string, List<ShaderMacro>> ProcessCode(string code)
        {
            List<ShaderMacro> macroadd = new List<ShaderMacro>();
            string appendcode = "";

            // Include code is added in a fixed order: displacer, direction, operator, predicate,
            // point. Only the predicate and point builders also add hidden constant-buffer code.
            if (this.subdisplacer.Interface != null)
            {
                appendcode += subdisplacer.Interface.IncludeCode;
                // USE_DISPLACER is added here; the displacer's call is spliced in further down.
                macroadd.Add(new ShaderMacro("USE_DISPLACER", "1"));
            }
            if (subdirection.Interface != null)
            {
                appendcode += subdirection.Interface.IncludeCode;
            }
            if (suboperator.Interface != null)
            {
                appendcode += suboperator.Interface.IncludeCode;
            }
            if (this.predicateHandler.Interface != null)
            {
                appendcode += predicateHandler.Interface.IncludeCode;
                appendcode += predicateHandler.Interface.HiddenCbufferCode;
            }
            if (this.subpoint.Interface != null)
            {
                appendcode += subpoint.Interface.IncludeCode;
                appendcode += subpoint.Interface.HiddenCbufferCode;
            }
            code = code.Replace("#include <subshaders.fxh>", appendcode);

            if (predicateHandler.Interface != null)
            {
                macroadd.Add(new ShaderMacro("PREDICATED", "1"));
                code = code.Replace("#include <predicate_apply.fxh>", "predicate=" + predicateHandler.Interface.FunctionCall("tri"));
            }

            if (suboperator.Interface != null)
            {
                macroadd.Add(new ShaderMacro("USE_OPERATOR", "1"));

                // The operator placeholder becomes a call that remaps the value, as "dispamount =
                // Name(dispamount);".
                code = code.Replace("#include <operator.fxh>", "dispamount = " + suboperator.Interface.FunctionName + "(dispamount);");

            }
            if (subdirection.Interface != null)
            {
                macroadd.Add(new ShaderMacro("USE_DIRECTION", "1"));

                // The direction placeholder becomes "dir = Name(p,n,dispamount);" and depends on
                // the dispamount computed before it in the shader.
                code = code.Replace("#include <direction.fxh>", "dir = " + subdirection.Interface.FunctionName + "(p,n,dispamount);");
            }
            if (subdisplacer.Interface != null)
            {
          

                // The displacer placeholder becomes "dispamount = Name(p,n,iv);", with no extra
                // macro beyond the earlier USE_DISPLACER.
                code = code.Replace("#include <dispfunction.fxh>", "dispamount = " + subdisplacer.Interface.FunctionName + "(p,n,iv);");
            }

            if (subpoint.Interface != null)
            {
                macroadd.Add(new ShaderMacro("USE_POINT", "1"));
                macroadd.Add(new ShaderMacro("INCLUDER", "1"));
                // Removes every "TriPoint::" from the call text. For example, a call
                // "TriPoint::F(tri)" would give "float3 p = F(tri)".
                code = code.Replace("#include <pointfunction.fxh>", "float3 p = " + subpoint.Interface.FunctionCall("tri").Replace("TriPoint::",""));
            }

            var mover = new Tuple<string, List<ShaderMacro>>(code, macroadd);
            return mover;
        }

        /// <summary>
        /// Parameters are pushed only for builders that are connected, in the same order as in
        /// ProcessCode.
        /// </summary>
        public void Apply(EffectInstance effect)
        {
            if (subdisplacer.Interface != null)
            {
                subdisplacer.Interface.Apply(effect);
            }
            if (subdirection.Interface != null)
            {
                subdirection.Interface.Apply(effect);
            }
            if (suboperator.Interface != null)
            {
                suboperator.Interface.Apply(effect);
            }
            if (predicateHandler.Interface != null)
            {
                predicateHandler.Interface.Apply(effect);
            }
            if (subpoint.Interface != null)
            {
                subpoint.Interface.Apply(effect);
            }
        }

        private void InvalidateRequest(object sender, EventArgs e) {
            RebuildRequested?.Invoke(this, new EventArgs());
        }

        public event EventHandler RebuildRequested;

        /// <summary>
        /// Unsubscribes from all five builders, so later changes no longer raise RebuildRequested.
        /// </summary>
        public void Dispose()
        {
            subdisplacer.InvalidateRequest -= InvalidateRequest;
            suboperator.InvalidateRequest -= InvalidateRequest;
            subdirection.InvalidateRequest -= InvalidateRequest;
            predicateHandler.InvalidateRequest -= InvalidateRequest;
            subpoint.InvalidateRequest -= InvalidateRequest;
        }
    }

}

/*
 * Classifies reflected HLSL library functions by signature and pairs each accepted shape with a
 * code builder. Each signature class implements IFunctionPredicator: Predicate tests a
 * FunctionReflection's return type, parameter count, parameter data types and in/out modifiers,
 * and PredicateMetadata builds a LibraryItemMetadata typed to LibraryFunctionNode of the matching
 * builder. The builders are LibraryCodeBuilder subclasses that only pass their optional handlers
 * to the base and choose a UseCBuffer value. GenericHandler<T> follows a scene-graph container's
 * sink and holds whichever connected sub-object is a T, raising InvalidateRequest on each connect
 * or disconnect of a T.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core.DX11.Library;
using SharpDX.D3DCompiler;
using Utils = SeldaVik.Core.DX11.Library.ShaderLibraryHelper;

namespace SeldaVik.Core.DX11
{
    /// <summary>
    /// Accepts void functions with seven parameters: two in-only float3 values, two in-only uint
    /// values, then an out float3 and two out floats.
    /// </summary>
    public class VertexMaterialFunctionSignature
        : IFunctionPredicator
    {
        public Predicate<FunctionReflection> Predicate
        {
            get
            {
                // The && chain short-circuits, so the parameter count is confirmed as 7 before
                // GetFunctionParameter reads indexes 0 to 6; a function with fewer parameters
                // fails without those reads.
                return f => f.GetReturnType() == typeof(void) &&                            
                            f.Description.FunctionParameterCount == 7 &&
                            f.GetFunctionParameter(0).DataType() == "float3" &&
                            f.GetFunctionParameter(0).IsInOnly() &&
                            f.GetFunctionParameter(1).DataType() == "float3" &&
                            f.GetFunctionParameter(1).IsInOnly() &&
                            f.GetFunctionParameter(2).DataType() == "uint" &&
                            f.GetFunctionParameter(2).IsInOnly() &&
                            f.GetFunctionParameter(3).DataType() == "uint" &&
                            f.GetFunctionParameter(3).IsInOnly() &&
                            f.GetFunctionParameter(4).DataType() == "float3" &&
                            f.GetFunctionParameter(4).IsOutOnly() &&
                            f.GetFunctionParameter(5).DataType() == "float" &&
                            f.GetFunctionParameter(5).IsOutOnly() &&
                            f.GetFunctionParameter(6).DataType() == "float" &&
                            f.GetFunctionParameter(6).IsOutOnly();
            }
        }

        public Func<string, FunctionReflection, LibraryItemMetadata> PredicateMetadata
        {
            get
            {
                // The string argument is placed straight after the fixed prefix with no separator,
                // so s = "Lib" and function "Foo" give the id "flt.sg.vertexmatfunctionLib.Foo";
                // the reflected name also becomes the display name, under "VertexMat" and
                // "Function".
                return (s, f) =>
                {
                    var meta = new LibraryItemMetadata();
                    meta.Initialize<LibraryFunctionNode<VertexMaterialBuilder>>(f.Description.Name, "VertexMat", "Function", "flt.sg.vertexmatfunction" + s + "." + f.Description.Name);
                    return meta;
                };
            }
        }
    }



    public class DisplaceVertexBuilder : LibraryCodeBuilder
    {
        public DisplaceVertexBuilder(IEnumerable<IOptionalHandler> optionalhandlers)
            : base(optionalhandlers)
        {
        }

        /// <summary>
        /// Returns true, as do the other builders in this file except TrianglePredicateBuilder.
        /// </summary>
        protected override bool UseCBuffer
        {
            get { return true; }
        }
    }

    public class DisplaceVertexFunctionSignature
        : IFunctionPredicator
    {
        public Predicate<FunctionReflection> Predicate
        {
            get
            {
                // Accepts void functions of four parameters where the two float3 parameters are
                // inout, so the function can modify both in place, followed by two in-only uint
                // values.
                return f => f.GetReturnType() == typeof(void) &&
                            f.Description.FunctionParameterCount == 4 &&
                            f.GetFunctionParameter(0).DataType() == "float3" &&
                            f.GetFunctionParameter(0).IsInOut() &&
                            f.GetFunctionParameter(1).DataType() == "float3" &&
                            f.GetFunctionParameter(1).IsInOut() &&
                            f.GetFunctionParameter(2).DataType() == "uint" &&
                            f.GetFunctionParameter(2).IsInOnly() &&
                            f.GetFunctionParameter(3).DataType() == "uint" &&
                            f.GetFunctionParameter(3).IsInOnly();
                            
            }
        }

        public Func<string, FunctionReflection, LibraryItemMetadata> PredicateMetadata
        {
            get
            {
                return (s, f) =>
                {
                    var meta = new LibraryItemMetadata();
                    // Same id scheme as the other signatures, with its own prefix and the "Vertex"
                    // category.
                    meta.Initialize<LibraryFunctionNode<DisplaceVertexBuilder>>(f.Description.Name, "Vertex", "Function", "flt.sg.dispvertfunction" + s + "." + f.Description.Name);
                    return meta;
                };
            }
        }
    }


    public class DisplaceInstanceBuilder : LibraryCodeBuilder
    {
        public DisplaceInstanceBuilder(IEnumerable<IOptionalHandler> optionalhandlers)
            : base(optionalhandlers)
        {
        }

        protected override bool UseCBuffer
        {
            get { return true; }
        }
    }

    public class DisplaceInstanceFunctionSignature
        : IFunctionPredicator
    {
        public Predicate<FunctionReflection> Predicate
        {
            get
            {
                // Checking parameter 3 before 0 to 2 does not change the result; the match needs
                // void, exactly four parameters, three inout float3 values and one in-only uint
                // last.
                return f => f.GetReturnType() == typeof(void) &&
                            f.Description.FunctionParameterCount == 4 &&
                            f.GetFunctionParameter(3).DataType() == "uint" &&
                            f.GetFunctionParameter(3).IsInOnly() &&
                            f.GetFunctionParameter(0).DataType() == "float3" &&
                            f.GetFunctionParameter(0).IsInOut() &&
                            f.GetFunctionParameter(1).DataType() == "float3" &&
                            f.GetFunctionParameter(1).IsInOut() &&
                            f.GetFunctionParameter(2).DataType() == "float3" &&
                            f.GetFunctionParameter(2).IsInOut()
                            ;
            }
        }

        public Func<string, FunctionReflection, LibraryItemMetadata> PredicateMetadata
        {
            get
            {
                return (s, f) =>
                {
                    var meta = new LibraryItemMetadata();
                    // Functions matched here are listed under "Instance" and built by
                    // DisplaceInstanceBuilder.
                    meta.Initialize<LibraryFunctionNode<DisplaceInstanceBuilder>>(f.Description.Name, "Instance", "Function", "flt.sg.dispinstancefunction" + s + "." + f.Description.Name);
                    return meta;
                };
            }
        }
    }


    






    public class OperatorFunctionBuilder : LibraryCodeBuilder
    {
        public OperatorFunctionBuilder(IEnumerable<IOptionalHandler> optionalhandlers)
            : base(optionalhandlers)
        {
        }

        protected override bool UseCBuffer
        {
            get { return true; }
        }
    }

    public class OperatorFunctionSignature
        : IFunctionPredicator
    {
        public Predicate<FunctionReflection> Predicate
        {
            get
            {
                // Only the type of the single parameter is tested, not its modifier, so in, out
                // and inout float parameters all match as long as the function returns float.
                return f => f.GetReturnType() == typeof(float) &&
                            f.Description.FunctionParameterCount == 1 &&
                            f.GetFunctionParameter(0).DataType() == "float";
            }
        }

        public Func<string, FunctionReflection, LibraryItemMetadata> PredicateMetadata
        {
            get
            {
                return (s, f) =>
                {
                    var meta = new LibraryItemMetadata();
                    meta.Initialize<LibraryFunctionNode<OperatorFunctionBuilder>>(f.Description.Name, "Operators", "Function", "flt.sg.operatorfunction" + s + "." + f.Description.Name);
                    return meta;
                };
            }
        }
    }

    public class DisplaceFunctionBuilder : LibraryCodeBuilder
    {
        public DisplaceFunctionBuilder(IEnumerable<IOptionalHandler> optionalhandlers)
            : base(optionalhandlers)
        {
        }

        protected override bool UseCBuffer
        {
            get { return true; }
        }
    }

    public class DisplaceFunctionSignature
        : IFunctionPredicator
    {
        public Predicate<FunctionReflection> Predicate
        {
            get
            {
                // Accepts float-returning functions of float3, float3, uint in that order;
                // modifiers are not checked for any of the three.
                return f => f.GetReturnType() == typeof(float) &&
                            f.Description.FunctionParameterCount == 3 &&
                            f.GetFunctionParameter(0).DataType() == "float3" &&
                            f.GetFunctionParameter(1).DataType() == "float3" &&
                            f.GetFunctionParameter(2).DataType() == "uint";
            }
        }

        public Func<string, FunctionReflection, LibraryItemMetadata> PredicateMetadata
        {
            get
            {
                return (s, f) =>
                {
                    var meta = new LibraryItemMetadata();
                    meta.Initialize<LibraryFunctionNode<DisplaceFunctionBuilder>>(f.Description.Name, "Displacers", "Function", "flt.sg.dispfunction" + s + "." + f.Description.Name);
                    return meta;
                };
            }
        }

    }






    /// <summary>
    /// Keeps at most one connected sub-object of type T: a later connection replaces the stored
    /// one, and any disconnection of a T clears it.
    /// </summary>
    public class GenericHandler<T>
        where T : class
    {
        T iface;

        public event EventHandler InvalidateRequest;

        /// <summary>
        /// Stored from the container's scene manager during construction.
        /// </summary>
        SeldaVik.Core.DX11.Renderer.IChildProcessor childProcessor;
        //action required when child actually changed
        Action<T> updateAction;

        public T Interface { get { return iface; } }

        public bool HasInterface { get { return iface != null; } }

        public GenericHandler(SeldaVik.API.DX11.ISceneGraphNodeContainer container, Action<T> updateAction = null)
        {
            // Registers T with the container before the sink events are hooked up.
            container.AddHandler<T>(false);
            // Both sink events use the same delegate type; the handlers filter by T themselves.
            container.Sink.SubObjectConnected += new SeldaVik.DX11.SceneGraph.SubObjectConnectionDelegate(Sink_SubObjectConnected);
            container.Sink.SubObjectDisconnected += new SeldaVik.DX11.SceneGraph.SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
            childProcessor = container.SceneManager.ChildProcessor;
            this.updateAction = updateAction;
        }

        void Sink_SubObjectConnected(object instance)
        {
            // Sub-objects of other types are ignored and raise no invalidation.
            if (instance is T)
            {
                iface = (T)instance;
                RaiseInvalidate();
            }
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is T)
            {
                // Cleared without comparing the disconnected instance to the stored one.
                iface = null;
                RaiseInvalidate();
            }
        }

        protected void RaiseInvalidate()
        {
            // Null when nobody has subscribed; the handler itself is passed as sender.
            if (InvalidateRequest != null)
                InvalidateRequest(this, new EventArgs());
        }

        public void ApplyIfNotNull(Action<T> action)
        {
            // The action is skipped entirely while no T is connected.
            if (iface != null)
                action(iface);
        }

        public void UpdateChild()
        {
            // Passes the current interface even when it is null, so updateAction must handle the
            // disconnected case.
            if (updateAction != null)
                updateAction(iface);
        }
    }

    public class TrianglePredicateBuilder : LibraryCodeBuilder
    {
        public TrianglePredicateBuilder(IEnumerable<IOptionalHandler> optionalhandlers)
            : base(optionalhandlers)
        {
        }

        /// <summary>
        /// The only builder in this file that returns false here.
        /// </summary>
        protected override bool UseCBuffer
        {
            get { return false; }
        }
    }

    public class TrianglePredicateSignature
        : IFunctionPredicator
    {
        public Predicate<FunctionReflection> Predicate
        {
            get
            {
                // Only the return type is tested, so a bool-returning function of any parameter
                // count or types matches.
                return f => f.GetReturnType() == typeof(bool); 
            }
        }

        public Func<string, FunctionReflection, LibraryItemMetadata> PredicateMetadata
        {
            get
            {
                return (s, f) =>
                {
                    var meta = new LibraryItemMetadata();
                    // Listed under "Predicates" with the sub-category "Triangle" rather than
                    // "Function".
                    meta.Initialize<LibraryFunctionNode<TrianglePredicateBuilder>>(f.Description.Name, "Predicates", "Triangle", "flt.sg.tripred" + s + "." + f.Description.Name);
                    return meta;
                };
            }
        }
    }
    
}

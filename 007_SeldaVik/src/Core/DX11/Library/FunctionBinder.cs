/*
 * Pushes node parameter values into Direct3D effect variables and then runs a list of callbacks
 * before an effect is used. FunctionBinderCollector gathers descriptors that pair a node parameter
 * with its metadata. CreateBinder resolves each descriptor's variable by name on one
 * EffectInstance and wraps it in a typed binder chosen from the metadata's data type string. The
 * resulting FunctionBinder's Apply calls every binder's Bind first and every handler after, so
 * handlers see variables that are already set. Merge combines several binders into one and keeps
 * their order.
 */
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.Runtime;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Core.DX11.Library
{
    /// <summary>
    /// Holds a fixed set of binders and handlers; both arrays are stored by reference as given.
    /// </summary>
    public class FunctionBinder
    {
        private IBinder[] binders;
        private Func<EffectInstance, object, bool>[] handlers;
        public FunctionBinder(IBinder[] binders, Func<EffectInstance, object, bool>[] handlers)
        {
            this.binders = binders;
            this.handlers = handlers;
        }

        /// <summary>
        /// Binders run in array order before any handler, so a handler that reads or overrides an
        /// effect variable sees the values just bound. The bool each handler returns is not used
        /// here.
        /// </summary>
        public void Apply(EffectInstance e, object args)
        {
            for (int i = 0; i < this.binders.Length; i++)
            {
                this.binders[i].Bind();
            }
            for (int i = 0; i < this.handlers.Length; i++)
            {
                this.handlers[i](e, args);
            }
        }
        /// <summary>
        /// Returns a new instance with zero binders and zero handlers on each access, so Apply on
        /// it does nothing.
        /// </summary>
        public static FunctionBinder Empty
        {
            get
            {
                return new FunctionBinder(new IBinder[] { }, new Func<EffectInstance, object, bool>[] { });
            }
        }
        /// <summary>
        /// Concatenates binders and handlers in argument order. Merging A (binder a1, handler h1)
        /// with B (binder b1, handler h2) yields binders a1, b1 and handlers h1, h2, so Apply still
        /// binds everything before running any handler.
        /// </summary>
        public static FunctionBinder Merge(params FunctionBinder[] binders)
        {
            List<IBinder> sbinders = new List<IBinder>();
            List<Func<EffectInstance, object, bool>> sevents = new List<Func<EffectInstance, object, bool>>();
            for (int i = 0; i < binders.Length; i++)
            {
                sbinders.AddRange(binders[i].binders);
                sevents.AddRange(binders[i].handlers);
            }
            return new FunctionBinder(sbinders.ToArray(), sevents.ToArray());
        }
    }
    /// <summary>
    /// Pairs a node parameter with the metadata that names its effect variable and declares its
    /// data type.
    /// </summary>
    public class BinderDescriptor
    {
        public INodeParameter np;
        public ParameterMetadata pm;
        public BinderDescriptor(INodeParameter np, ParameterMetadata pm)
        {
            this.np = np;
            this.pm = pm;
        }
    }
    /// <summary>
    /// Collects descriptors, then builds one FunctionBinder per effect instance; the same handlers
    /// array reference is handed to every binder it creates.
    /// </summary>
    public class FunctionBinderCollector
    {
        public Func<EffectInstance, object, bool>[] handlers;
        private List<BinderDescriptor> descriptors = new List<BinderDescriptor>();
        public FunctionBinderCollector(Func<EffectInstance, object, bool>[] handlers)
        {
            this.handlers = handlers;
        }

        public void AppendDescriptor(BinderDescriptor descriptor)
        {
            descriptors.Add(descriptor);
        }

        /// <summary>
        /// Binder i corresponds to descriptor i, in the order the descriptors were appended. Each
        /// variable is looked up by name on the given instance, so binders made for one
        /// EffectInstance write only to that instance.
        /// </summary>
        public FunctionBinder CreateBinder(EffectInstance e)
        {
            IBinder[] binders = new IBinder[this.descriptors.Count];
            for (int i = 0; i < this.descriptors.Count; i++)
            {
                var d = descriptors[i];
                var v = e.GetVariableByName(d.pm.VariableName);
                // The data type string must match exactly. For example, "float3" becomes a
                // Vector3Binder that writes the parameter's Vector3 through the variable's vector
                // view.
                switch (d.pm.DataType)
                {
                    case "bool":
                        binders[i] = new BoolBinder(d.np, v);
                        break;
                    case "int":
                        binders[i] = new IntBinder(d.np, v);
                        break;
                    case "float":
                        binders[i] = new FloatBinder(d.np, v);
                        break;
                    case "float2":
                        binders[i] = new Vector2Binder(d.np, v);
                        break;
                    case "float3":
                        binders[i] = new Vector3Binder(d.np, v);
                        break;
                    case "float4":
                        binders[i] = new Vector4Binder(d.np, v);
                        break;
                    default:
                        break;
                }
            }

            return new FunctionBinder(binders, this.handlers);
        }
        /// <summary>
        /// Each nested binder casts the untyped parameter to its generic form once, in the
        /// constructor. A parameter whose value type differs from the declared data type therefore
        /// throws InvalidCastException when the binder is created, not when Bind runs.
        /// </summary>
        private class BoolBinder : IBinder
        {
            private INodeParameter<bool> bp;
            private EffectScalarVariable v;

            public BoolBinder(INodeParameter p, EffectVariable e)
            {
                this.bp = (INodeParameter<bool>)p;
                this.v = e.AsScalar();
            }

            /// <summary>
            /// Reads the parameter's current value on each call, so changes made between Apply
            /// calls are picked up.
            /// </summary>
            public void Bind()
            {
                v.Set(this.bp.Value);
            }
        }
        private class IntBinder : IBinder
        {
            private INodeParameter<int> bp;
            private EffectScalarVariable v;

            public IntBinder(INodeParameter p, EffectVariable e)
            {
                this.bp = (INodeParameter<int>)p;
                this.v = e.AsScalar();
            }

            public void Bind()
            {
                v.Set(this.bp.Value);
            }
        }
        private class FloatBinder : IBinder
        {
            private INodeParameter<float> bp;
            private EffectScalarVariable v;

            public FloatBinder(INodeParameter p, EffectVariable e)
            {
                this.bp = (INodeParameter<float>)p;
                this.v = e.AsScalar();
            }

            public void Bind()
            {
                v.Set(this.bp.Value);
            }
        }

        /// <summary>
        /// Vector binders use the variable's vector view instead of its scalar view; the Vector2,
        /// Vector3 and Vector4 binders differ only in the parameter type.
        /// </summary>
        private class Vector2Binder : IBinder
        {
            private INodeParameter<Vector2> bp;
            private EffectVectorVariable v;

            public Vector2Binder(INodeParameter p, EffectVariable e)
            {
                this.bp = (INodeParameter<Vector2>)p;
                this.v = e.AsVector();
            }

            public void Bind()
            {
                v.Set(this.bp.Value);
            }
        }
        private class Vector3Binder : IBinder
        {
            private INodeParameter<Vector3> bp;
            private EffectVectorVariable v;

            public Vector3Binder(INodeParameter p, EffectVariable e)
            {
                this.bp = (INodeParameter<Vector3>)p;
                this.v = e.AsVector();
            }

            public void Bind()
            {
                v.Set(this.bp.Value);
            }
        }
        private class Vector4Binder : IBinder
        {
            private INodeParameter<Vector4> bp;
            private EffectVectorVariable v;

            public Vector4Binder(INodeParameter p, EffectVariable e)
            {
                this.bp = (INodeParameter<Vector4>)p;
                this.v = e.AsVector();
            }

            public void Bind()
            {
                v.Set(this.bp.Value);
            }
        }
    }
}

/*
 * Lets an automaton outlet node expose a parameter of another node as a sink pin. The factory
 * picks a struct or class wrapper by the parameter's type. Each wrapper creates a sink pin named
 * after the parameter and keeps the two in step: while the pin is unconnected, parameter changes
 * become the pin's default, and once it is connected, Update copies the pin's value into the
 * parameter. The outlet node runs that Update on each Evaluate and persists only the node id and
 * parameter name, raising Loaded after restoring them.
 */
using System;
using SeldaVik.API;
using SeldaVik.Graph.Interface;
using SeldaVik.Core.Reflection;

namespace SeldaVik.Graph.Model.Automaton
{
    using Runtime.Graph;
    using SeldaVik.Core.Model.Graph;

    [AutomatonNode(Name = "Outlet", ShowInList = false, SystemName = "flt.automaton.outlet", Category = "Automaton", Header = "Output")]
    public class AutomatonParameterOutletNodeInstance : IAutomatonNodeInstance
    {
        public IExposedParameter exposedParameter;
        IAutomatonNodeContainer container;

        public bool PostAssign
        {
            get
            {
                return false;
            }
        }

        public bool HasChanged
        {
            get; protected set;
        }

        public void ExposeParameter(INode n, INodeParameter p)
        {
            // Needs AssignContainer first, since the pin factory comes from the container; the
            // result is null for a non-exposable parameter.
            exposedParameter = ExposedParameterFactory.Create(n, p, container.PinFactory);
        }

        public void Evaluate()
        {
            if (exposedParameter!=null)
            {
                // With nothing exposed, HasChanged keeps its previous value.
                HasChanged = exposedParameter.Update();
            }
        }

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            this.container = container;
        }

        public Type SerializedContentType => typeof(OutletPersistData);

        public object SerializedContentObject
        {
            get
            {
                if (exposedParameter != null)
                {
                    // Only the node id, as a string, and the parameter name are saved.
                    return new OutletPersistData()
                    {
                        NodeId = exposedParameter.Node.Id.ToString(),
                        ParamName = exposedParameter.RawParameter.Name
                    };
                }
                else
                {
                    return null;
                }
            }
            set
            {
                OutletPersistData data = (OutletPersistData)value;
                // new Guid throws FormatException if the stored id is not a valid Guid string;
                // exposedParameter itself is not rebuilt here.
                NodeId = new Guid(data.NodeId);
                ParamName = data.ParamName;
                if (Loaded != null)
                    Loaded(this, new EventArgs());
            }
        }

        public Guid NodeId { get; private set; }
        public string ParamName { get; private set; }


        public class OutletPersistData
        {
            public string NodeId { get; set; }
            public string ParamName { get; set; }
        }


        public event EventHandler Loaded;
    }

    public class ClassExposedParameter<T> : IExposedParameter, IDisposable where T : class
    {
        private readonly INodeParameter<T> parameter;
        private readonly GenericDataSinkPin<T> sink;
        private readonly Node node;

        public INodeParameter RawParameter
        {
            get { return parameter; }

        }

        public Node Node
        {
            get { return node; }
        }

        public ClassExposedParameter(Node node, INodeParameter<T> parameter, IAutomatonPinFactory pinfactory)
        {
            this.node = node;
            this.parameter = parameter;
            // Subscribed so edits to the parameter reach the pin default; Dispose removes the
            // handler.
            this.parameter.ValueChanged += ParameterChanged;
            sink = (GenericDataSinkPin<T>)pinfactory.CreateSink<T>(parameter.Name);
            sink.SetDefault(parameter.Value);
        }

        public bool Update()
        {
            if (sink.IsConnected)
            {
                // T is only constrained to class, so != compares references here, not contents.
                bool hasChanged = (sink.Value != parameter.Value);
                // This assignment can raise ValueChanged, but ParameterChanged skips connected
                // pins, so nothing is written back into the sink.
                parameter.Value = sink.Value;
                return hasChanged;
            }
            else
            {
                return false;
            }
        }

        public bool IsConnected
        {
            get { return sink.IsConnected; }
        }

        private void ParameterChanged(object sender, EventArgs e)
        {
            // While the pin is connected, the incoming value wins, so parameter edits are not
            // pushed into the pin default.
            if (!sink.IsConnected)
            {
                sink.SetDefault(parameter.Value);
            }
        }



        public void Dispose()
        {
            parameter.ValueChanged -= ParameterChanged;
        }
    }

    public class ExposedParameterFactory
    {
        public static IExposedParameter Create(INode n, INodeParameter p, IAutomatonPinFactory pinFactory)
        {
            // The wrapper type is built at run time; p must really be an INodeParameter of its
            // ParameterType, or Activator finds no matching constructor and throws.
            if (p.NonExposable) return null;

            var paramType = p.ParameterType;
            if (paramType.IsByValueType())
            {
                // Types that IsByValueType accepts get the struct wrapper, which compares with
                // Equals instead of by reference.
                var type = typeof(StructExposedParameter<>).MakeGenericType(new Type[] { paramType });
                var param = (IExposedParameter)Activator.CreateInstance(type, n, p, pinFactory);
                return param;
            }
            else
            {
                var type = typeof(ClassExposedParameter<>).MakeGenericType(new Type[] { paramType });
                var param = (IExposedParameter)Activator.CreateInstance(type, n, p, pinFactory);
                return param;
            }
        }
    }

    public class StructExposedParameter<T> : IExposedParameter, IDisposable where T : struct
    {
        private readonly INodeParameter<T> parameter;
        private readonly GenericDataSinkPin<T> sink;
        private readonly Node node;

        public INodeParameter RawParameter
        {
            get { return parameter; }

        }

        public Node Node
        {
            get { return node; }
        }

        public StructExposedParameter(Node node, INodeParameter<T> parameter, IAutomatonPinFactory pinfactory)
        {
            this.node = node;
            this.parameter = parameter;
            this.parameter.ValueChanged += ParameterChanged;

            sink = (GenericDataSinkPin<T>)pinfactory.CreateSink<T>(parameter.Name);
            sink.SetDefault(parameter.Value);
        }

        private void ParameterChanged(object sender, EventArgs e)
        {
            if (!sink.IsConnected)
            {
                sink.SetDefault(parameter.Value);
            }
        }
        
        public bool IsConnected
        {
            get { return sink.IsConnected; }
        }

        public bool Update()
        {
            if (sink.IsConnected)
            {
                // Equals compares values. Example: a sink value of 2.5 and a parameter value of
                // 2.5 report no change, and the setter then raises no event.
                bool hasChanged = (!sink.Value.Equals(parameter.Value));
                parameter.Value = sink.Value;
                return hasChanged;
            }
            else
            {
                return false;
            }
        }



        public void Dispose()
        {
            // Detaches the handler so the parameter no longer pushes values into this sink.
            parameter.ValueChanged -= ParameterChanged;
        }
    }


}

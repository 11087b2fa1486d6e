/*
 * Hosts a scene graph node instance with its pins, scene manager and render device and context,
 * and defines the sub-object pin pair that links such nodes. A container is set up in one of two
 * ways. Initialize creates the node type by reflection. CreateNodeInstance asks the metadata's
 * node builder instead. Both then create a state pin and a sub-object sink on the
 * SceneGraphPinFactory, hand the container to the instance through AssignContainer, and call
 * ReorderPins. The instance in turn calls BindInterface to publish itself through a typed source
 * pin, and AddHandler to declare which sub-object types its sink accepts. SubObjectSinkPin checks
 * each candidate source against those handlers, keeps its own list of connections, and raises
 * events so the owner can react.
 */
using System;
using System.Collections.Generic;
using SharpDX.Direct3D11;
using FeralTic.DX11.Resources;
using FeralTic.DX11;
using SeldaVik.API;
using System.Reflection;
using SeldaVik.API.DX11;
using SeldaVik.Graph.Interface;
using SeldaVik.Core.Model.Graph;
using SharpDX.DXGI;
using SeldaVik.Core.DX11.Renderer;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.DX11.SceneGraph
{
    /// <summary>
    /// A node container for scenegraph nodes
    /// </summary>
    public class SceneGraphNodeContainer : SeldaVik.Runtime.Graph.AbstractNodeContainer<ISceneGraphPinFactory>, ISceneGraphNodeContainer
    {
        /// <summary>
        /// The node instance seen through its scene graph interface; Initialize also stores the
        /// same object in the base class's instance field.
        /// </summary>
        private ISceneGraphNodeInstance internalinstance;
        private ISceneManager manager;

        public ISceneManager SceneManager { get { return manager; } }
        /// <summary>
        /// Stores only the scene manager and the rendering objects; pins and the instance are
        /// created later, by Initialize or CreateNodeInstance.
        /// </summary>
        public SceneGraphNodeContainer(ISceneManager manager,
                                       RenderDevice device, RenderContext context)
        {
            this.manager = manager;
            RenderContext = context;
            RenderDevice = device;
        }

        /// <summary>
        /// Recreated each time an instance is set up and then registered on the pin factory.
        /// </summary>
        private RestrictedEventCollectorPin statepin;
        private SubObjectSinkPin sink;
        public SubObjectSinkPin Sink { get { return sink; } }
        public Guid NodeId
        {
            get
            {
                // The cast throws if PinFactory is some other ISceneGraphPinFactory
                // implementation.
                return ((SceneGraphPinFactory)PinFactory).Node.Id;
            }
        }

        public RenderContext RenderContext { get; protected set; }
        public RenderDevice RenderDevice { get; protected set; }
        public IEventMultiSinkPin StatePin { get { return statepin; } }
        /// <summary>
        /// Asks the pin factory for a source pin of type T, stores the instance as its value, and
        /// keeps that pin as this container's sub-object source. The cast requires the returned pin
        /// to derive from AbstractGenericSourcePin&lt;T&gt;. Like every other step here that adds a
        /// pin, it then calls ReorderPins.
        /// </summary>
        public void BindInterface<T>(T instance)
        {
            var pinfactory = (SceneGraphPinFactory)PinFactory;
            var tsource = pinfactory.BindInterface<T>();
            

            ((AbstractGenericSourcePin<T>)tsource).Value = instance;
            pinfactory.ReorderPins();
            source = tsource;

        }

        /// <summary>
        /// Builds a new SceneGraphPinFactory bound to the model node; only Initialize uses it.
        /// </summary>
        protected ISceneGraphPinFactory CreatePinFactory(SeldaVik.Core.Model.Graph.Node node)
        {
            var pinfactory = new SceneGraphPinFactory();
            pinfactory.SetNode(node);
            return pinfactory;
        }


        /// <summary>
        /// Reflection path: nodetype needs a public parameterless constructor and must implement
        /// ISceneGraphNodeInstance, or the Activator call or the cast throws.
        /// </summary>
        public void Initialize(SeldaVik.Core.Model.Graph.Node node, SeldaVik.API.IFlareContext context, Type nodetype)
        {
            this.context = context;
            this.PinFactory = CreatePinFactory(node);

         
            internalinstance = (ISceneGraphNodeInstance)Activator.CreateInstance(nodetype);
            instance = internalinstance;

            var pinfactory = (SceneGraphPinFactory)PinFactory;
           
            // Here the state pin is registered before the sink is created, while
            // CreateNodeInstance creates the sink first. AssignContainer runs only after both
            // exist, because the instance may call AddHandler, and AddHandler uses sink.
            statepin = new RestrictedEventCollectorPin();
            pinfactory.SetStatePin(statepin);
            sink = pinfactory.CreateSubSink();
            internalinstance.AssignContainer(this);

            pinfactory.ReorderPins();
        }


        /// <summary>
        /// Builder path: the instance comes from the metadata's node builder rather than from
        /// reflection, and it must implement ISceneGraphNodeInstance. PinFactory must already be
        /// set, since this method casts it and uses it.
        /// </summary>
        protected override INodeInstance CreateNodeInstance(Guid id, NodeInstanceCreationArguments args)
        {
            internalinstance = (ISceneGraphNodeInstance)args.Metadata.NodeBuilder.CreateNode(id, args);
            statepin = new RestrictedEventCollectorPin();
            var pinfactory = (SceneGraphPinFactory)PinFactory;
            sink = pinfactory.CreateSubSink();
            pinfactory.SetStatePin(statepin);
            internalinstance.AssignContainer(this);
            pinfactory.ReorderPins();
            return internalinstance;
        }

        /// <summary>
        /// The last source pin published through BindInterface; a later call replaces it.
        /// </summary>
        private ISubObjectSourcePin source;

        /// <summary>
        /// A type that is already present is ignored, so a repeated T keeps its first allowmultiple
        /// setting. Needs sink, which is created while the instance is set up.
        /// </summary>
        public void AddHandler<T>(bool allowmultiple = true)
        {
            if (!sink.HasHandler<T>())
            {
                sink.AddHandler<T>(allowmultiple);
                var pinfactory = (SceneGraphPinFactory)PinFactory;
                pinfactory.ReorderPins();
            }
        }
    }

    /// <summary>
    /// Takes any number of render objects; OnConnect and OnDisconnect hand over the source pin.
    /// </summary>
    public class RenderObjectSinkPin : GenericSinkCollectorPin<DX11.Interfaces.IRenderObject>
    {
        public event DataPinConnectionDelegate OnConnect;
        public event DataPinConnectionDelegate OnDisconnect;

        /// <summary>
        /// Turns the collector's attach and detach notifications into connection events, passing
        /// the other pin taken from the event data.
        /// </summary>
        public RenderObjectSinkPin()
        {
            // e.Data is cast to IDataPinInstance, and ?. skips the call when nobody has
            // subscribed.
            SourceAttached += (s, e) => OnConnect?.Invoke((IDataPinInstance)e.Data);
            SourceDetaching += (s, e) => OnDisconnect?.Invoke((IDataPinInstance)e.Data);
        }
    }

    /// <summary>
    /// Sink that accepts sub-object source pins whose data type fits a registered handler type; it
    /// counts and lists its connections itself and reports each connect and disconnect both as a
    /// pin and as a raw object.
    /// </summary>
    public class SubObjectSinkPin : IDataPinInstance
    {
        /// <summary>
        /// True once any handler has been added, whether or not anything is connected.
        /// </summary>
        public bool HasAllowedObject { get { return allow.Count > 0; } }

        /// <summary>
        /// Exact type match only: a handler registered for a base type does not count for T.
        /// </summary>
        public bool HasHandler<T>()
        {
            foreach (var h in allow)
            {
                if (h.DataType == typeof(T))
                {
                    return true;
                }
            }

            return false;
        }

        public void AddHandler<T>(bool allowmultiple = true)
        {
            var item = new SubObjectConnection();
            item.DataType = typeof(T);
            item.AllowMultiple = allowmultiple;
            allow.Add(item);
        }

        /// <summary>
        /// Filters the connected sources by the current RawObject value, not by their declared
        /// DataType, so a source whose value is null or of another type is skipped. Example: with
        /// two sources connected that hold ISubShaderScriptObject values,
        /// FindSources&lt;ISubShaderScriptObject&gt;() returns both values in the order they were
        /// connected.
        /// </summary>
        public List<T> FindSources<T>()
        {
            List<T> objects = new List<T>();
            foreach (var o in connections)
            {
                if (o.RawObject is T)
                {
                    objects.Add((T)o.RawObject);
                }
            }
            return objects;
        }

        /// <summary>
        /// Uses assignability, so asking for a base type also matches connected sources of derived
        /// types.
        /// </summary>
        public bool HasSourceConnected(Type t)
        {
            foreach (var o in connections)
            {
                if (t.IsAssignableFrom(o.DataType))
                {
                    return true;
                }

            }
            return false;
        }
        private class SubObjectConnection
        {
            public Type DataType { get; set; }
            public bool AllowMultiple { get; set; }
        }

        public event DataPinConnectionDelegate OnConnect;
        public event DataPinConnectionDelegate OnDisconnect;

        public event SubObjectConnectionDelegate SubObjectConnected;
        public event SubObjectConnectionDelegate SubObjectDisconnected;
        public event SubObjectRequestDelegate SubObjectConnectionRequest;

        public string TypeName
        {
            get { return "SubObject"; }
        }
        public string Name
        {
            get;
            set;
        }

        public PinDirection Direction
        {
            get { return PinDirection.Sink; }
        }

        public bool IsConnected
        {
            get { return this.cnxcount > 0; }
        }

        /// <summary>
        /// Reports the pin's own runtime type rather than the type of any payload.
        /// </summary>
        public Type DataType
        {
            get { return this.GetType(); }
        }

        /// <summary>
        /// Kept apart from the connections list; IsConnected reads only this count.
        /// </summary>
        private int cnxcount = 0;

        private List<SubObjectConnection> allow = new List<SubObjectConnection>();

        /// <summary>
        /// Walks the handlers in the order they were registered and decides on the first one whose
        /// type is assignable from the source's DataType; later handlers are never consulted. For a
        /// handler that allows several sources, the SubObjectConnectionRequest callback, if any,
        /// gets the final say on the raw object. For a single-source handler the link is refused
        /// when a source of that handler's type is already connected. Example: with one
        /// IRenderObject source connected to a single handler, a second one returns false.
        /// </summary>
        public bool CanConnect(IDataPinInstance otherpin, bool replace)
        {
            if (!(otherpin is ISubObjectSourcePin)) return false;
            ISubObjectSourcePin otherobjectpin = (ISubObjectSourcePin)otherpin;

            foreach (var connection in allow)
            {
                if (connection.DataType.IsAssignableFrom(otherobjectpin.DataType))
                {
                    if (connection.AllowMultiple)
                    {
                        if (this.SubObjectConnectionRequest != null)
                        {
                            // When several methods are subscribed to this event, only the return
                            // value of the last one counts.
                            bool ok = SubObjectConnectionRequest(otherobjectpin.RawObject);
                            return ok;
                        }

                        return true;
                    }
                    else
                    {
                        return !HasSourceConnected(connection.DataType);
                    }
                }
            }
            return false;

        }

        private List<ISubObjectSourcePin> connections = new List<ISubObjectSourcePin>();

        /// <summary>
        /// The count is raised and the pin recorded before either event fires, so event handlers
        /// already see the new source in FindSources.
        /// </summary>
        public void Connect(IDataPinInstance otherpin)
        {
            this.cnxcount++;
            ISubObjectSourcePin otherobjectpin = (ISubObjectSourcePin)otherpin;
            connections.Add(otherobjectpin);
            if (this.OnConnect != null)
                this.OnConnect(otherpin);

            if (this.SubObjectConnected != null)
                this.SubObjectConnected(otherobjectpin.RawObject);

        }

        /// <summary>
        /// Removal happens before the events fire, so event handlers no longer find the source in
        /// FindSources.
        /// </summary>
        public void Disconnect(IDataPinInstance otherpin)
        {
            this.cnxcount--;
            ISubObjectSourcePin otherobjectpin = (ISubObjectSourcePin)otherpin;
            connections.Remove(otherobjectpin);
            if (this.OnDisconnect != null)
                this.OnDisconnect(otherpin);
            if (this.SubObjectDisconnected != null)
                this.SubObjectDisconnected(otherobjectpin.RawObject);
        }
    }
    /// <summary>
    /// Source pin that pairs only with a SubObjectSinkPin; the sink then applies its own handler
    /// checks.
    /// </summary>
    public class SubObjectSourcePin<T> : GenericDataSourcePin<T>, ISubObjectSourcePin
    {
        public override bool CanConnect(IDataPinInstance otherpin, bool replace)
        {
            return otherpin is SubObjectSinkPin;
        }

        /// <summary>
        /// Gives the current Value untyped; the sink passes it to its request and connection
        /// events.
        /// </summary>
        public object RawObject
        {
            get { return Value; }
        }
    }
}

/*
 * Node container for automaton nodes: it creates source and sink pins through its pin factory and
 * links itself to the node instance. Each sink gets a PinInspectorController so the pin's default
 * can be edited like a parameter. Parameters lists the container's own parameters followed by
 * those controllers, and the bool and string behaviour lookups search only the controllers.
 */
using System.Collections.Generic;
using System.Linq;
using SeldaVik.Core.Model.Graph;
using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Graph.Interface
{
    public class AutomatonNodeContainer : AbstractNodeContainer<IAutomatonPinFactory>, IAutomatonNodeContainer
    {
        List<INodeParameter> sinkhandlers = new List<INodeParameter>();
        public override IReadOnlyList<INodeParameter> Parameters
        {
            get
            {
                // Builds a new list on each read, so a sink added later appears in the next read
                // but not in a list already returned.
                return prms.Concat(sinkhandlers).ToList();
            }
        }



        public GenericDataSourcePin<T> CreateSource<T>(string name, int order = 0)
        {
            // The cast throws if the factory returns a pin of another type.
            var pin = (GenericDataSourcePin<T>)this.PinFactory.CreateSource<T>(name, order);
            return pin;
        }

        public GenericDataSinkPin<T> CreateSink<T>(string name, T defaultvalue, int order = 0)
        {
            var pin = (GenericDataSinkPin<T>)this.PinFactory.CreateSink<T>(name, order);
            pin.SetDefault(defaultvalue);

            var pinhandler = new PinInspectorController<T>(this.StringConverter, pin);
            // Registered so the sink shows up in Parameters and in the name lookups below.
            sinkhandlers.Add(pinhandler);

            return pin;
        }

        public IBoolBehaviour GetBoolBehaviour(string name)
        {
            // Returns the first controller with that name, or null if none; the cast holds because
            // only PinInspectorController objects are ever added to sinkhandlers.
            for (int i = 0; i < sinkhandlers.Count; i++)
            {
                if (sinkhandlers[i].Name == name)
                {
                    return (IBoolBehaviour)sinkhandlers[i];
                }
            }
            return null;
        }

        public IStringType GetStringBehaviour(string name)
        {
            for (int i = 0; i < sinkhandlers.Count; i++)
            {
                if (sinkhandlers[i].Name == name)
                {
                    return (IStringType)sinkhandlers[i];
                }
            }
            return null;
        }

        public GenericDataSinkPin<T> CreateSink<T>(string name, int order = 0)
        {
            return this.CreateSink<T>(name, default(T), order);
        }

        public void Initialize(IAutomatonPinFactory pinFactory, IFlareContext context, Runtime.INodeMetadata metadata, IAutomatonNodeInstance instance)
        {
            this.context = context;
            this.PinFactory = pinFactory;
            this.instance = instance;
            // Called last so the pin factory and context are set before the instance builds pins
            // through the container, as AutomatonStatefulOperatorNode.AssignMethod does.
            instance.AssignContainer(this);
        }

        protected override INodeInstance CreateNodeInstance(System.Guid id, Runtime.NodeInstanceCreationArguments args)
        {
            var newinstance = (IAutomatonNodeInstance)args.Metadata.NodeBuilder.CreateNode(id, args);
            newinstance.AssignContainer(this);
            return newinstance;
        }

        void GetProxy(Node parent, IAutomatonNodeInstance instance)
        {
            instance.AssignContainer(this);
            this.instance = instance;
        }

        public void InitializeProxy(Node sourcenode, Node proxynode, IFlareContext context, IAutomatonNodeInstance instance)
        {

        }
    }
}

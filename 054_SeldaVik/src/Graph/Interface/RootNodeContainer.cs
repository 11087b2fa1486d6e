/*
 * Node container for root patches that passes every pin creation and deletion on to its
 * IRootPatchPinFactory (PinFactory), so pins land on the node that factory is bound to. Each node
 * instance it builds must implement IRootNodeInstance and is handed this container at once. One
 * optional bool sink, set by AppendFlowControl, backs IsFlowControlEnabled and syncObject.
 */
using System;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Graph.Interface
{
    public class RootNodeContainer : AbstractNodeContainer<IRootPatchPinFactory>, IRootNodeContainer
    {
        private IDataSink<bool> flowControl;

        public bool IsFlowControlEnabled
        {
            get
            {
                // With no flow control sink appended, the node counts as enabled.
                if (flowControl == null) return true;
                return flowControl.Value;
            }
        }

        public object syncObject => flowControl;

        public IDataSink<T> CreateDataSink<T>(PropertyMetadata metadata, T defaultvalue)
        {
            var v = PinFactory.CreateDataSinkWithDefault(metadata, defaultvalue);
            return v;
        }
        public IDataSink<T> CreateDataSink<T>(PropertyMetadata metadata)
        {
            var v = PinFactory.CreateDataSink<T>(metadata); return v;
        }
        public IDataSource<T> CreateDataSource<T>(PropertyMetadata metadata)
        {
            var v = PinFactory.CreateDataSource<T>(metadata); return v;
        }
        public IDataCollector<T> CreateDataSinkCollector<T>(PropertyMetadata metadata)
        {
            var v = PinFactory.CreateSinkCollector<T>(metadata);
            return v;
        }
        public void Delete(object obj)
        {
            // The cast throws InvalidCastException for anything that is not an IPinInstance.
            PinFactory.DeletePin((IPinInstance)obj);
        }

        protected override INodeInstance CreateNodeInstance(Guid id, NodeInstanceCreationArguments args)
        {
            var x = (IRootNodeInstance)args.Metadata.NodeBuilder.CreateNode(id, args);
            // Runs before the instance is returned, so a RootSubPatchNodeInstance has its inner
            // patch initialized with this container's Context as soon as it is created.
            x.AssignContainer(this);
            return x;
        }

        public IEventSourcePin<T> CreateEventSource<T>(string name)
        {
            return PinFactory.CreateEventSource<T>(name);
        }

        public IEventSinkPin<T> CreateEventSink<T>(string name)
        {
            return PinFactory.CreateEventSink<T>(name);
        }

        public IEventCollectorPin CreateEventCollector(string name)
        {
            return PinFactory.CreateEventCollector(name);
        }

        public void AppendFlowControl(string name, bool defaultValue, int order = 0)
        {
            // A second call replaces the stored reference, and this method does not delete the
            // earlier pin.
            flowControl = this.CreateDataSink<bool>(name, defaultValue, order);
        }
    }
}

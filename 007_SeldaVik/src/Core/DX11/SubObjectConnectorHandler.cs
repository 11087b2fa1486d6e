using System;
using System.Collections.Generic;
using SharpDX;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.Core.DX11
{
    /// <summary>
    /// A generic simple handler for a subobject
    /// </summary>
    /// <typeparam name="T">The handled type</typeparam>
    public class SimpleHandler<T> : ISimpleHandler where T : class
    {
        private T iface;
        private Action<T> updateAction;

        /// <summary>
        /// Gets the connected interface.
        /// </summary>
        public T Interface
        {
            get { return iface; }
        }

        /// <summary>
        /// Determines if a connection to the interface is established.
        /// </summary>
        public bool HasInterface
        {
            get { return iface != null; }
        }
                
        /// <summary>
        /// Creates a new instance of SimpleHandler
        /// </summary>
        /// <param name="container">The container, which dependency will be bond to this handler</param>
        /// <param name="updateAction">An optional action to update the connected sub-object</param>
        public SimpleHandler(ISceneGraphNodeContainer container,Action<T> updateAction = null)
        {
            // Passes false, the opposite of the multi-child handlers, which pass true.
            container.AddHandler<T>(false);
            this.updateAction = updateAction;
        }

        public void Connect(object instance)
        {
            // A new connection replaces any earlier one, and an instance not of type T throws
            // InvalidCastException.
            iface = (T)instance;
        }

        public void Disconnect(object instance)
        {
            // Clears the interface whatever instance is passed.
            iface = default(T);
        }

        /// <summary>
        /// Calls the update method of the connected sub-object
        /// </summary>
        public void Update()
        {
            // The action is still called when no interface is connected, so it may receive null.
            if (updateAction != null)
            {
                updateAction(iface);
            }
        }

        public Type InterfaceType
        {
            get { return typeof(T); }
        }

    }

    /// <summary>
    /// Tracks every connected child of type T and raises InvalidateRequest whenever the set
    /// changes.
    /// </summary>
    public class MultipleGenericHandler<T> where T : class
    {
        private List<T> children = new List<T>();

        public IReadOnlyList<T> Children
        {
            get { return children; }
        }

        public int ChildCount
        {
            get { return children.Count; }
        }

        private Action<T> updateAction;

        public event EventHandler InvalidateRequest;

        public MultipleGenericHandler(ISceneGraphNodeContainer container, Action<T> updateAction = null)
        {
            container.AddHandler<T>(true);
            container.Sink.SubObjectConnected += ChildConnected;
            container.Sink.SubObjectDisconnected += ChildDisconnected;
            this.updateAction = updateAction;
        }

        void ChildConnected(object instance)
        {
            // Connection events for other types are ignored, so one container can feed several
            // handlers.
            if (instance is T)
            {
                children.Add((T)instance);
                RaiseInvalidate();
            }
        }

        void ChildDisconnected(object instance)
        {
            if (instance is T)
            {
                // Removes only the first matching entry, so a child connected twice stays listed
                // once.
                children.Remove((T)instance);
                RaiseInvalidate();
            }
        }

        protected void RaiseInvalidate()
        {
            if (InvalidateRequest != null)
                InvalidateRequest(this, new EventArgs());

        }

        public void ForEach(Action<T> action)
        {
            // Runs in connection order, and changing the children from inside the action throws.
            children.ForEach(c => action(c));
        }

        public void UpdateChild()
        {
            if (updateAction != null)
                children.ForEach(c => updateAction(c));
        }
    }
}

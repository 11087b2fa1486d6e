/*
 * Wraps a patch of type T so that it can act as a root node in a graph. The host must call
 * AssignContainer before Initialize: the first stores the container and runs the subclass's
 * Initialized hook, and the second reads that container and its Context to build and set up a new
 * T, then calls CreateControl. Evaluate then forwards each evaluation to the patch, between two
 * optional hooks.
 */
using System;
using SeldaVik.API;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Core.Reflection;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Reflection;
using SeldaVik.Core;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.API
{
    /// <summary>
    /// Base class for all patch nodes
    /// that reference an external patch.
    /// 
    /// This class will create a wrapper
    /// and be exposed to the System as a node
    /// 
    /// 
    /// </summary>
    /// <typeparam name="T">Patch Type</typeparam>
    public abstract class BasePatchNodeInstance<T> : IRootNodeInstance, IPatchInstance
        where T : AbstractPatch, new()
    {
        public bool IsSelected { get; set; }
        protected T patch;
        public IPatch Patch => patch;

        protected IRootNodeContainer Container { get; private set; }

        protected virtual void EventPinConnected(IEventPinInstance pin)
        {
        }

        protected virtual void EventPinDisconnected(IEventPinInstance pin)
        {
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            Container = container;
            Initialized();
        }

        /// <summary>
        /// Reads Container and Container.Context, so this throws if AssignContainer has not run
        /// yet. Each call replaces any earlier patch with a fresh instance.
        /// </summary>
        public void Initialize()
        {
            patch = new T();
            patch.ParentContainer = Container;
            patch.Initialize(Container.Context);
            CreateControl();
        }

        public event NodeEventDelegate NodeSelected;

        protected void OnNodeSelected(Node node)
        {
            NodeSelected?.Invoke(node);
        }

        protected virtual void BeforeEvaluate()
        {
        }

        protected virtual void AfterEvaluate()
        {
        }

        /// <summary>
        /// Relies on Initialize having set patch. The virtual hooks let a subclass add work just
        /// before and just after the patch evaluates.
        /// </summary>
        public virtual void Evaluate()
        {
            BeforeEvaluate();
            patch.Evaluate();
            AfterEvaluate();
        }


        protected abstract void Initialized();
        protected abstract void CreateControl();

        public virtual void Dispose()
        {
        }
    }
}

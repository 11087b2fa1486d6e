/*
 * Creates node objects, each resolved from its own child lifetime scope of the injected scope.
 * That child scope registers the node type, optionally a state type, and an IUniqueIdProvider
 * carrying the given Guid, so the node and its dependencies within the scope all see that id.
 */
using Autofac;
using SeldaVik.Core;
using SeldaVik.Runtime;
using System;

namespace SeldaVik.Player.Composition.Factories
{
    public class NodeInstanceFactory : INodeInstanceProvider
    {
        private readonly ILifetimeScope parentscope;
        /// <summary>
        /// Holds only the scope opened by the most recent GetInstance call.
        /// </summary>
        private ILifetimeScope currentscope;

        public NodeInstanceFactory(ILifetimeScope scope)
        {
            this.parentscope = scope;
        }

        private void SetChildScope(Guid id, ContainerBuilder cb, Type t)
        {
            cb.RegisterType(t).AsSelf();
            cb.Register((ctx) => new NodeIdProvider(id)).As<IUniqueIdProvider>();
        }

        private void SetChildScope(Guid id, ContainerBuilder cb, Type t, Type tState)
        {
            cb.RegisterType(t)
                .AsSelf();

            // InstancePerDependency gives each consumer of the state type a new instance.
            cb.RegisterType(tState)
                .AsSelf()
                .InstancePerDependency();

            cb.Register((ctx) => new NodeIdProvider(id)).As<IUniqueIdProvider>();
        }


        public object GetInstance(Guid id, Type t)
        {
            currentscope = parentscope.BeginLifetimeScope((cb) => SetChildScope(id, cb, t));
            return currentscope.Resolve(t);
        }

        public object GetInstance(Guid id, Type t, Type tstate)
        {
            currentscope = parentscope.BeginLifetimeScope((cb) => SetChildScope(id, cb, t, tstate));
            return currentscope.Resolve(t);
        }

        private class NodeIdProvider : IUniqueIdProvider
        {
            public NodeIdProvider(Guid uid)
            {
                UniqueId = uid;
            }

            public Guid UniqueId { get; private set; }
        }
    }
}

/*
 * Creates node objects through Autofac even when their types were never registered in the
 * container.
 */
using System;
using Autofac;
using SeldaVik.Core.Rendering.Scenes;
using SeldaVik.Runtime;
using SeldaVik.API;

namespace SeldaVik.App.Bootstrapper
{

    public class NodeInstanceProvider : INodeInstanceProvider
    {
        private ILifetimeScope parentscope;
        private ILifetimeScope currentscope;

        public NodeInstanceProvider(ILifetimeScope scope)
        {
            parentscope = scope;
        }

        private void SetChildScope(ContainerBuilder cb, INodeContainer container, Type t)
        {
            cb.RegisterType(t).AsSelf();
            cb.RegisterInstance(container).AsImplementedInterfaces();
        }

        private void SetChildScope(ContainerBuilder cb, Type t)
        {
            cb.RegisterType(t).AsSelf();
        }

        public object GetInstance(Type t)
        {
                // Each call opens a child scope of the injected scope with the requested type
                // registered as itself, so its constructor dependencies come from the parent
                // registrations; the field keeps only the latest scope.
                currentscope = parentscope.BeginLifetimeScope(cb =>
                {
                    SetChildScope(cb, t);
                });

                return currentscope.Resolve(t);
        }
    }
}

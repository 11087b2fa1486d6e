/*
 * Creates node instances, each from its own child lifetime scope of the scope given at
 * construction.
 */
using Autofac;
using SeldaVik.API;
using SeldaVik.Core.Application;
using SeldaVik.Core.DX11.Renderer;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Runtime;
using System;

namespace SeldaVik.App.Bootstrapper
{
    public class NodeInstanceProvider: INodeInstanceProvider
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
            // The child scope registers t as itself, so a concrete type the parent lacks still
            // resolves with dependencies from the parent; currentscope holds only the latest
            // scope.
            currentscope = parentscope.BeginLifetimeScope(cb => SetChildScope(cb, t));

            return currentscope.Resolve(t);
        }
    }
}

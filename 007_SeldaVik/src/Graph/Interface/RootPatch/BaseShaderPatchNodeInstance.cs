/*
 * Abstract base for shader patch nodes. AssignContainer stores the container and then calls the
 * Initialized hook, so overrides of Initialized can already read Container. SetData, Initialized
 * and Dispose do nothing unless overridden.
 */
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.Graph.Interface;
using System;

namespace SeldaVik.Graph.Interface.RootPatch
{
    public abstract class BaseShaderPatchNodeInstance : IShaderNodeInstance, INodeInstance<IShaderNodeContainer>, INodeInstance, IDisposable
    {
        IShaderNodeContainer nodeContainer;

        public abstract void Reset();
        public abstract void Collect();
        public abstract void Evaluate();

        protected IShaderNodeContainer Container
        {
            get { return nodeContainer; }
            private set { nodeContainer = value; }
        }

        public virtual void SetData(RenderContext context)
        {
        }

        protected virtual void Initialized()
        {
        }

        /// <summary>
        /// Container is set before Initialized runs; reversing the two lines would hand subclasses
        /// a null Container.
        /// </summary>
        public void AssignContainer(IShaderNodeContainer container)
        {
            Container = container;
            Initialized();
        }

        public void Dispose()
        {
        }
    }
}

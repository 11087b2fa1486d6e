/*
 * Base class for scene-graph nodes that host a sub-patch of type T. AssignContainer stores the
 * container and runs the Initialized hook. Initialize then creates a fresh T, wires it to that
 * container and its Context, and calls CreateControl. Evaluate runs the patch between the
 * BeforeEvaluate and AfterEvaluate hooks.
 */
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Interface.RootPatch;
using SeldaVik.Nodes.DX11.Shader;

using SharpDX.D3DCompiler;
using SeldaVik.API;
using FeralTic.DX11;
using System.Windows.Forms;
using SeldaVik.Core.Model.Graph;
using SeldaVik.API.DX11;
using SeldaVik.Graph.Model;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Core.DX11.Patches.Shader
{
    public abstract class ShaderSubPatchNodeInstance<T> : ISceneGraphNodeInstance, IPatchInstance
        where T :  AbstractPatch,new()
    {
        protected T patch;

        bool selected;
        private ISceneGraphNodeContainer container;

        protected abstract void Initialized();
        protected abstract void CreateControl();

        public bool IsSelected
        {
            get { return selected; }
            set { selected = value; }
        }


        public IPatch Patch
        {
            get { return this.patch; }
        }

        /// <summary>
        /// If this is called before Initialize, the patch field is still null while Initialized
        /// runs.
        /// </summary>
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.Container = container;
            this.Initialized();
        }
        protected ISceneGraphNodeContainer Container
        {
            get { return container; }
            private set { container = value; }
        }
        /// <summary>
        /// Requires AssignContainer first, because Container.Context is dereferenced here. Each
        /// call replaces the patch with a new T.
        /// </summary>
        public void Initialize()
        {
            this.patch = new T();
            this.patch.ParentContainer = this.Container;
            this.patch.Initialize(this.Container.Context);
            CreateControl();
        }

        protected virtual void BeforeEvaluate()
        {
        }

        protected virtual void AfterEvaluate()
        {
        }


        /// <summary>
        /// Requires Initialize first, since patch is only set there. The method is not virtual, so
        /// subclasses extend it only through the two hooks.
        /// </summary>
        public void Evaluate()
        {
            this.BeforeEvaluate();

            this.patch.Evaluate();

            this.AfterEvaluate();
        }

        /// <summary>
        /// Raises NodeSelected only when at least one handler is attached.
        /// </summary>
        protected void OnNodeSelected(SeldaVik.Core.Model.Graph.Node node)
        {
            if (NodeSelected != null)
            {
                NodeSelected(node);
            }
        }

        public event NodeEventDelegate NodeSelected;

        public void Dispose()
        {
        }
    }
}

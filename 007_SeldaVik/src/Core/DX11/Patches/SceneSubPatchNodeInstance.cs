/*
 * Hosts a patch of type T as a scene graph node. AssignContainer must run before Initialize,
 * because Initialize hands Container to the new patch and reads its Context; Evaluate then runs
 * the patch between the BeforeEvaluate and AfterEvaluate hooks.
 */
using System;
using SeldaVik.API.DX11;
using SeldaVik.API;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Core.DX11.Patches
{
    public abstract class SceneSubPatchNodeInstance<T> : ISceneGraphNodeInstance,IPatchInstance where T: AbstractPatch, new()
    {
        protected T patch;

        protected ISceneGraphNodeContainer Container { get; private set; }
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            Container = container;
            // The Initialized hook fires as soon as the container is assigned, so in the required
            // order it runs before Initialize creates the patch.
            Initialized();
        }

        /// <summary>
        /// Initialize the Patch
        /// </summary>
        public void Initialize()
        {
            patch = new T();
            patch.ParentContainer = Container;
            patch.Initialize(Container.Context);
            // CreateControl runs only after the patch is initialized, so it can rely on the patch.
            CreateControl();
           

        }

        protected abstract void Initialized();
        protected abstract void CreateControl();

        protected virtual void BeforeEvaluate()
        {

        }
        protected virtual void AfterEvaluate()
        {
        }
        /// <summary>
        /// Evaluate the Patch
        /// </summary>
        public void Evaluate()
        {
            BeforeEvaluate();
            patch.Evaluate();
            AfterEvaluate();
        }

        public bool IsSelected
        {
            get;set;
        }

        public IPatch Patch
        {
            // Null until Initialize has run.
            get { return patch; }
        }

        protected void OnNodeSelected(Node node)
        {
            // Raises NodeSelected only when something is subscribed.
            if (NodeSelected != null)
                NodeSelected(node);
        }

        public event NodeEventDelegate NodeSelected;

        #region IDisposable Members
        public void Dispose()
        {

        }
        #endregion
    }
}

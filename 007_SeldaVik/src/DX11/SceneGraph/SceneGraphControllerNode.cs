/*
 * Base for controller nodes: AssignContainer stores the scene graph container, binds this object
 * as its IControllerObject, and only then calls Initialized, so overrides can already use
 * Container. Subclasses supply Render; Dispose does nothing.
 */
using SeldaVik.API.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.DX11.SceneGraph
{
    public abstract class SceneGraphControllerNode : ISceneGraphNodeInstance, IControllerObject
    {
        // the scene graph node container.
        ISceneGraphNodeContainer container;


        protected ISceneGraphNodeContainer Container
        {
            get { return container; }
            // Private setter: the container can change only through AssignContainer.
            private set { container = value; }
        }


        /// <summary>
        /// Called when the instance is initialized.
        /// </summary>
        protected virtual void Initialized()
        { }

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.Container = container;
            this.Container.BindInterface<IControllerObject>(this);
            this.Initialized();
        }

        public void Dispose()
        {
        }

        public abstract void Render(IRenderObject parent, SceneGraphSettings settings);
    }
}

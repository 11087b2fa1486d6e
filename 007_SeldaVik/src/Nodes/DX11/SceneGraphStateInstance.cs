/*
 * Keeps a scene-graph state object as T; AssignState casts and stores it (throwing on mismatch),
 * while container assignment and disposal do nothing.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;

namespace SeldaVik.Nodes.DX11
{
    public class SceneGraphStateInstance<T> : ISceneGraphNodeInstance, ISceneGraphStateInstance
    {
        /// <summary>
        /// Reference to state
        /// </summary>
        protected T state;

        public void AssignState(object state)
        {
            this.state = (T)state;
        }

        public void AssignContainer(ISceneGraphNodeContainer container)
        {

        }


        public void Dispose()
        {

        }
    }
}

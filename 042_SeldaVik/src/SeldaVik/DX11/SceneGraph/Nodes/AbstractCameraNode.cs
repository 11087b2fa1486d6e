using SeldaVik.API.DX11;
using SeldaVik.DX11.Interfaces;

namespace SeldaVik.DX11.SceneGraph
{
    /// <summary>
    /// Base for camera nodes: binding the container registers this object as the node's
    /// ICameraObject; reading Camera lets the node set its view and projection first.
    /// </summary>
    public abstract class AbstractCameraNode : ISceneGraphNodeInstance, ICameraObject
    {
        protected CameraSettings camera = new CameraSettings();

        protected ISceneGraphNodeContainer Container { get; private set; }

        public virtual CameraSettings Camera
        {
            get
            {
                this.SetCamera();
                return this.camera;
            }
        }

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.Container = container;
            this.Container.BindInterface<ICameraObject>(this);
            this.Initialized();
        }

        protected abstract void Initialized();

        protected abstract void SetCamera();

        public virtual void Dispose()
        {
        }
    }
}

/*
 * Base for scene-graph nodes that wrap a particle emitter. When the node is attached, it caches
 * the container with its render device and context, lets the subclass build its behaviour, and
 * then exposes the emitter through the container as an IParticleEmitterObject.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using FeralTic.DX11.Geometry;

using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;

using SharpDX;
using SharpDX.Direct3D11;

using SeldaVik;
using SeldaVik.API;
using SeldaVik.API.DX11;
using EvveTo;
using EvveTo.Particles;



namespace SeldaVik.DX11.Nodes
{
    #region Base

    public abstract class AbstractParticleEmitterNode<T>: ISceneGraphNodeInstance where T: IParticleEmitterObject
    {
        protected SeldaVik.API.DX11.ISceneGraphNodeContainer Container { get; private set; }
        protected T Emitter { get; set; }

        protected RenderDevice RenderDevice { get; private set; }
        protected RenderContext RenderContext { get; private set; }

        protected abstract void InitializeBehaviour(RenderDevice device);

        #region ISceneGraphNodeInstance Members

        public void AssignContainer(SeldaVik.API.DX11.ISceneGraphNodeContainer container)
        {
            this.Container = container;
            this.RenderContext = container.RenderContext;
            this.RenderDevice = container.RenderDevice;

            // This runs before the binding below, so a subclass must assign Emitter here. Whatever
            // Emitter holds when this call returns is what the container receives.
            InitializeBehaviour(container.RenderDevice);
            Container.BindInterface<IParticleEmitterObject>(Emitter);
        }

        #endregion

    }

    #endregion

}

/*
 * Base classes for scene graph nodes that publish a particle behaviour object to their container.
 * In AbstractParticleBehaviourNode, AssignContainer stores the container, has the subclass build
 * the behaviour through InitializeBehaviour, then binds that behaviour as the node's
 * IParticleBehaviourObject interface. ParticleBehaviourNode takes a behaviour type with a
 * parameterless constructor and typed properties, and reads its enabled flag from those
 * properties.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;

using FeralTic.DX11;
using FeralTic.DX11.Geometry;
using FeralTic.DX11.Resources;

using EvveTo;
using EvveTo.Particles;

using SharpDX.Direct3D11;

namespace SeldaVik.DX11.Nodes
{
    /// <summary>
    /// The type argument is the concrete behaviour; subclasses must assign Behaviour inside
    /// InitializeBehaviour because AssignContainer binds it immediately afterwards.
    /// </summary>
    public abstract class AbstractParticleBehaviourNode<T> : ISceneGraphNodeInstance
        where T:IParticleBehaviourObject
    {
        private ISceneGraphNodeContainer container;
        private T behaviour;

        protected ISceneGraphNodeContainer Container
        {
            get { return container; }
            private set { container = value; }
        }

        protected T Behaviour
        {
            get { return behaviour; }
            set { behaviour = value; }
        }

        /// <summary>
        /// Initializes the behaviour
        /// </summary>
        /// <param name="device"></param>
        protected abstract void InitializeBehaviour(RenderDevice device);

        #region ISceneGraphNodeInstance Members

        /// <summary>
        /// The container is stored first because subclasses reach it through Container while
        /// initializing; binding comes last so the interface receives the behaviour created during
        /// initialization.
        /// </summary>
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.Container = container;
            this.InitializeBehaviour(container.RenderDevice);
            this.Container.BindInterface<IParticleBehaviourObject>(this.Behaviour);
        }

        #endregion
    }

    public abstract class ParticleBehaviourNode<TBehaviour, TProperties> : ISceneGraphNodeInstance
        where TBehaviour : IParticleBehaviourObject<TProperties>,new ()
        where TProperties : ParticleBehaviourProperties
    {
        private ISceneGraphNodeContainer container;
        private TBehaviour behaviour;


        /// <summary>
        /// Reads the flag from the behaviour's typed Properties object, so it follows whatever the
        /// properties currently hold.
        /// </summary>
        private bool Enabled()
        {
            TProperties props = behaviour.Properties;
            return props.Enabled;
        }

        protected ParticleBehaviourNode()
        {

        }

        
    }
}

/*
 * Base for sub-shader nodes that need custom setup. AssignContainer stores the container and
 * device, calls the subclass's Initialize, then binds and initializes the sub-shader that
 * Initialize created.
 */
using SeldaVik.API.DX11;
using SeldaVik.API;
using SeldaVik.DX11;
using EvveTo.Modules.SubShaders;
using SeldaVik;
using EvveTo;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Core.DX11;
using FeralTic.DX11;

namespace SeldaVik.Patches.DX11
{
    public abstract class AbstractSubShaderObject<T> : ISceneGraphNodeInstance
        where T : ISubShader
    {
		protected ISceneGraphNodeContainer container;
		protected RenderDevice device;
        protected T subShader;

        protected abstract void Initialize();

		public void AssignContainer(ISceneGraphNodeContainer container)
		{
			this.container = container;
			device = container.RenderDevice;

			// Initialize must assign subShader, because the two calls below use it.
			Initialize();

			container.BindInterface<ISubShader>(subShader);
			subShader.Initialize(device, ShaderManager.Instance);
		}

        public void Dispose()
        {
        }
    }
}

/*
 * Generic sub-shader node: when a container is assigned, it constructs TObject, registers its
 * property bag as pins, binds it as the node's ISubShader and initializes it with the device and
 * the shader manager. The new() constraints let it build both types with no subclass code.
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
    public class SubShaderObject<TObject,TProp> : ISceneGraphNodeInstance
        where TObject : ISubShader<TProp>, new()
        where TProp : new()
    {
        private ISceneGraphNodeContainer container;
        private RenderDevice device;
        TObject subShader;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.device = container.RenderDevice;

            this.subShader = new TObject();
            // The bag's plain values become the node's pins.
            container.RegisterProperties<TProp>(this.subShader.Properties, pi => pi.EvveToAllowProperty(), pi => pi.EvveToName());

            // Binding follows registration, and Initialize comes last, once the device is stored.
            container.BindInterface<ISubShader>(this.subShader);
            this.subShader.Initialize(this.device, ShaderManager.Instance);
        }


        public void Dispose()
        {
        }
    }
}

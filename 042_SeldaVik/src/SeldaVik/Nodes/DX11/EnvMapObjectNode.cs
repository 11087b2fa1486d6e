/*
 * Scene graph node that makes an environment cube map and an irradiance cube map available to the
 * render objects below it. Update first updates whichever map objects are connected, then updates
 * each child. Render pushes both textures onto the settings, renders the children and pops them
 * again, so the environment applies only to this subtree. Children come and go through the sink
 * pin's connect and disconnect handlers, and the source pin exposes the node itself.
 */
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;
using System.Collections.Generic;

namespace SeldaVik.Nodes.DX11
{
    [global::SeldaVik.API.DX11.SceneGraphNode(Name = "Environment", Category = "RenderObjects", SubCategory = "Attachment", SystemName = "flt.dx11.sg.envmapattach", Help = "Attach an environment map object")]
    public class EnvMapObjectNode : ISceneGraphNodeInstance, IRenderObject
    {
        #region fields
        protected INodeParameter<bool> enabled;

        /// <summary>
        /// Either handler may have nothing connected, so HasInterface is checked before every use
        /// of Interface.
        /// </summary>
        private GenericHandler<IEnvironmentMapObject> envHandler;
        private GenericHandler<IIrradianceMapObject> irrHandler;

        private RenderObjectSinkPin childrenpin;
        private RenderObjectSourcePin parentpin;

        private List<IRenderObject> children = new List<IRenderObject>();
        #endregion
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.enabled = container.CreateParameter<bool>("Enabled", true);

            this.envHandler = new GenericHandler<IEnvironmentMapObject>(container);
            this.irrHandler = new GenericHandler<IIrradianceMapObject>(container);
            
            this.childrenpin = container.PinFactory.CreateRenderObjectSink();
            this.childrenpin.OnConnect += OnConnect;
            this.childrenpin.OnDisconnect += OnDisconnect;

            this.parentpin = container.PinFactory.CreateRenderObjectSource();
            this.parentpin.Value = this;
        }

        private void OnConnect(IDataPinInstance other)
        {
            var pin = (RenderObjectSourcePin)other;
            this.children.Add(pin.Value);
        }

        private void OnDisconnect(IDataPinInstance other)
        {
            var pin = (RenderObjectSourcePin)other;
            this.children.Remove(pin.Value);
        }

        public void Dispose()
        {

        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            // The maps update before the children do; Enabled is not consulted here, so a disabled
            // node still updates its maps.
            if(this.envHandler.HasInterface)
            {
                envHandler.Interface.Update(this, settings);
            }

            if(this.irrHandler.HasInterface)
            {
                irrHandler.Interface.Update(this, settings);
            }

            for(int i = 0; i < this.children.Count; i++)
            {
                this.children[i].Update(this, settings);
            }
        }

        public void AfterRender(IRenderObject parent, SceneGraphSettings settings)
        {
            for (int i = 0; i < this.children.Count; i++)
            {
                this.children[i].AfterRender(this, settings);
            }
        }

        public void Render(IRenderObject parent, SceneGraphSettings settings)
        {
            if (!this.enabled.Value)
                return;

            // A texture stays null when its handler has nothing connected or when the resource is
            // not a DX11TextureCube, because the as cast yields null instead of throwing; null is
            // then pushed as is.
            DX11TextureCube envResource = null;
            DX11TextureCube irrResource = null;

            if (envHandler.HasInterface)
            {
                envResource = envHandler.Interface.Resource as DX11TextureCube;                
            }
            if (irrHandler.HasInterface)
            {
                irrResource = irrHandler.Interface.Resource as DX11TextureCube;
            }

            // Push and Pop stay paired around the child loop so that siblings rendered after this
            // node see the environment they had before.
            settings.PushEnvironment(settings.RenderContext, envResource, irrResource);

            for (int i = 0; i < this.children.Count; i++)
            {
                this.children[i].Render(this, settings);
            }

            settings.PopEnvironment(settings.RenderContext);

        }
    }
}

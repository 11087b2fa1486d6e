/*
 * Passes a texture from the parent patch into the scene graph under a resource key.
 * SetSubPinFactory creates the "Input" data sink pin. Each Update copies the pin's current texture
 * into the node, and Resource returns that texture. Dispose removes the pin through the same
 * factory. Both Update and Dispose need SetSubPinFactory to have been called first, because they
 * use the pin it creates.
 */
using SeldaVik.Core;
using System.ComponentModel;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Newtonsoft.Json;


using SeldaVik.DX11.Interfaces;

using SeldaVik.API;
using SeldaVik.Runtime.Graph;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using FeralTic.DX11;
using FeralTic.DX11.Resources;


using SeldaVik.Core.DX11;

using SeldaVik.Core.IO;
using SeldaVik.Graph.Model;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Nodes.SceneGraph
{
    [SceneGraphNode(Name = "Inlet", SystemName = "flt.dx11.sg.res.inlet", Category = "Resources")]
    public class InletResourceNode : ISceneGraphNodeInstance, IResourceKeyObject, IInletNode<IRootPatchPinFactory>
    {
        INodeParameter<string> name;
        ISceneGraphNodeContainer container;
        IDxTexture2D texture;

        //Pins

        IRootPatchPinFactory rootfactory;
        /// <summary>
        /// Created by SetSubPinFactory; null until then.
        /// </summary>
        IDataSink<IDxTexture2D> texturein;




        #region ISceneGraphNodeInstance Members

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IResourceKeyObject>(this);

            name = this.container.CreateParameter<string>("Key", "texture");
        }

        public void Dispose()
        {
            // The pin is removed through the factory that created it. The texture itself is left
            // undisposed.
            this.rootfactory.DeletePin((IPinInstance)texturein);

            //release the reference, the texture is owned by the parent patch..
            if (texture != null)
                texture = null;
        }

        #endregion


        #region IResourceObject Members

        public IDxShaderResource Resource
        {
            get { return texture; }
        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            // Copied on every update, so Resource reflects whatever texture the input holds at the
            // latest update, including null.
            this.texture = texturein.Value;
        }

        #endregion

        #region IResourceKeyObject Members

        public string ResourceKey
        {
            get { return name.Value; }
        }

        #endregion

        #region IInletNode Members

        public void SetSubPinFactory(IRootPatchPinFactory pinfactory)
        {
            // The factory is stored so Dispose can later delete the pin it creates here.
            this.rootfactory = pinfactory;
            //CreatePins
            this.texturein = pinfactory.CreateDataSink<IDxTexture2D>(new PropertyMetadata("Input"));

        }

        #endregion
    }
}

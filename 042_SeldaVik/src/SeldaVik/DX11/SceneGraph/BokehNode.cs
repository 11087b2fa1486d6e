/*
 * A post-processing node that draws bokeh sprites over a depth-of-field image, using a texture
 * taken from another connected node. AssignContainer must run first: it binds the node as
 * IBokehObject, creates and initializes BokehSprites, exposes its properties as parameters, and
 * sets up the handler for the texture. Enabled refreshes the linked provider and is true only when
 * the toggle is on and a resource exists. Apply then feeds the DOF target, the bokeh texture and
 * the depth-blur texture into BokehSprites and returns its output.
 */
using SeldaVik.API.DX11;
using EvveTo.PostProcessing;
using Newtonsoft.Json;
using System;
using SeldaVik.Core.DX11;
using SeldaVik.DX11.Interfaces;
using SharpDX.D3DCompiler;
using FeralTic.DX11.Resources;
using FeralTic.DX11;
using SeldaVik.API;

namespace SeldaVik.DX11.SceneGraph
{
    [SceneGraphNode(Name = "Bokeh", Category = "Post", SubCategory = "Standard", SystemName = "flt.dx11.sg.post.bokeh")]
    public class BokehNode : ISceneGraphNodeInstance, IBokehObject
    {
        #region ISceneGraph Members


        ISceneGraphNodeContainer Container { get; set; }

        SeldaVik.API.INodeParameter<bool> enabled;

        EvveTo.PostProcessing.BokehSprites bokeh;
          
        /// <summary>
        /// Handler for a connected IResourceObject; the Resource of its interface becomes the
        /// sprite texture.
        /// </summary>
        GenericHandler<IResourceObject> bokehtexture;
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.Container = container;
            Container.BindInterface<IBokehObject>(this);

            bokeh = new EvveTo.PostProcessing.BokehSprites();
            bokeh.Initialize(container.RenderDevice, EffectManager.Instance);
            bokeh.Properties = new BokehSpritesProperties();

            this.enabled = SeldaVik.API.ParameterPresetExtensionMethods.PresetEnabledToggle(container, true);
            // Exposes the bokeh properties as node parameters, named by EvveToName.
            Container.RegisterProperties<BokehSpritesProperties>(bokeh.Properties, null, (pi) => pi.EvveToName());
            bokehtexture = new GenericHandler<IResourceObject>(container, null);
        }
        #endregion
        #region AbstractNodeInstance Members

        public bool Enabled
        {
            get
            {
                // With no provider connected, the getter returns false before it reads Interface.
                if (!bokehtexture.HasInterface) return false;
                // Refreshing the provider first lets the null check below see its current
                // resource.
                bokehtexture.Interface.Update(null,null);
                return enabled.Value && bokehtexture.Interface.Resource != null;
            }
        }

        #endregion 

        #region IPostProcessor Members


        public DX11RenderTarget2D Apply(PostProcessorSettings settings, IDxTexture2D depthblur, DX11RenderTarget2D doftexture)
        {
            bokeh.InputTexture = doftexture;
            // The cast throws if Resource is not an IDxTexture2D.
            bokeh.BokehTexture = (IDxTexture2D)bokehtexture.Interface.Resource;
            bokeh.DepthBlurTexture = depthblur;

            return bokeh.Process(settings.RenderContext);
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
           
        }
        #endregion
    }
}

/*
 * Draws a scene from a connected scene-explorer factory using a constant-color forward effect.
 * Non-selected items are drawn in Base Color and then selected items in Selection Color. A
 * connected resource switches the effect to its textured technique and binds the resource's shader
 * view. OnUpdate takes the scene from the factory and builds the input layout. OnRender draws only
 * once a scene is present, rebuilding the layout whenever the technique changes.
 */
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Interfaces;
using SeldaVik.DX11.Interfaces;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "DrawScene", Category = "Materials", SubCategory = "Forward", SystemName = "flt.dx11.sg.fmat.drawscene")]
    public class DrawSceneNode : SceneGraphRenderObjectNode, IDrawableObject
    {
        ISceneExplorerFactory sceneExplorerFactory;
        /// <summary>
        /// Scene taken from the factory in OnUpdate. While it is null, OnRender returns before
        /// touching any state.
        /// </summary>
        ISceneExplorer currentScene;
        IResourceObject resource;
        EffectInstance instance;
        protected SceneGraphSettingsBinder settingsBinder;
        /// <summary>
        /// Built from the selected technique's pass 0 signature and the scene's vertex layout. It
        /// is disposed and set to null whenever either side changes, and rebuilt before the next
        /// draw.
        /// </summary>
        InputLayout layout;
        INodeParameter<Color4> basecolor;
        INodeParameter<Color4> selectionColor;
        SceneGraphSettings settings;
        EffectShaderResourceVariable vartexture;
        /// <summary>
        /// Last technique passed to SelectTechnique. The technique switch and the layout rebuild
        /// happen only when the texture input appears or disappears.
        /// </summary>
        string oldtechnique;
        /// <summary>
        /// Starts on the Render technique, and oldtechnique is set to match so the first untextured
        /// frame does not switch again.
        /// </summary>
        protected override void Initialized()
        {
            this.Container.AddHandler<ISceneExplorerFactory>(false);
            this.Container.AddHandler<IResourceObject>(false);
            this.Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            var effect = EffectManager.Instance.GetEffect("forward.Constant");
            this.instance = new EffectInstance(base.RenderContext.Device, effect);
            this.instance.SelectTechnique("Render");
            this.settingsBinder = new SceneGraphSettingsBinder(instance);
            this.oldtechnique = "Render";

            this.basecolor = this.Container.CreateParameter("Base Color", (Color4)Color.White);
            this.selectionColor = this.Container.CreateParameter("Selection Color", (Color4)Color.Green);

            // Looked up once here; OnRender sets it to the resource's shader view or to null.
            this.vartexture = this.instance.Effect.GetVariableByName("texture2d").AsShaderResource();
            effect.Dispose();
        }

        public FeralTic.DX11.IDxGeometry CurrentGeometry
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// A newly connected factory drops the current scene and its layout, so the next OnUpdate
        /// takes a scene from the new factory and builds a fresh layout.
        /// </summary>
        void Sink_SubObjectConnected(object instance)
        {
            if (instance is ISceneExplorerFactory)
            {
                this.sceneExplorerFactory = instance as ISceneExplorerFactory;
                if (currentScene != null)
                {
                    currentScene = null;
                    this.layout.Dispose();
                    this.layout = null;
                }
            }
            if (instance is IResourceObject)
            {
                this.resource = instance as IResourceObject;
            }
        }

        /// <summary>
        /// With the factory gone, OnUpdate leaves currentScene null, so OnRender returns early
        /// until a factory is connected again.
        /// </summary>
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is ISceneExplorerFactory)
            {
                this.sceneExplorerFactory = null;
                if (currentScene != null)
                {
                    currentScene = null;
                    this.layout.Dispose();
                    this.layout = null;
                }
            }
            if (instance is IResourceObject)
            {
                this.resource = null;
            }
        }


        /// <summary>
        /// Draws the scene in two groups over one effect: non-selected items, then selected items.
        /// The scene calls back with each item's world matrix, and ApplyWorldTransform applies the
        /// pass once per item.
        /// </summary>
        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
            if (currentScene == null)
            {
                return;
            }

            this.settings = settings;

            base.RenderContext.ClearShaderStages();

            //Set the technique depending on texture input
            if (resource == null)
            {
                string technique = "Render";
                // Switching technique changes pass 0's input signature, so a held layout is
                // released here and rebuilt below.
                if (oldtechnique != technique)
                {
                    this.instance.SelectTechnique(technique);
                    this.oldtechnique = technique;
                    if (layout != null)
                    {
                        this.layout.Dispose();
                        this.layout = null;
                    }
                }
            }
            else
            {
                string technique = "RenderTextured";
                if (oldtechnique != technique)
                {
                    this.instance.SelectTechnique(technique);
                    this.oldtechnique = technique;
                    if (layout != null)
                    {
                        this.layout.Dispose();
                        this.layout = null;
                    }
                }

                // Reading Resource can do work in the provider; the cube-map node, for example,
                // renders its cube on the first read each frame. A provider that has no resource
                // yet leaves the texture slot empty.
                if (resource != null && resource.Resource != null)
                {
                    this.vartexture.SetResource(resource.Resource.ShaderView);
                }
                else
                {
                    this.vartexture.SetResource(null);
                }
            }


            // Rebuilds after a technique switch, using the current technique's pass 0 signature.
            if (layout == null)
            {
                layout = new InputLayout((Device)(base.RenderDevice as DxDevice), instance.GetPass(0).Description.Signature, currentScene.InputLayout);
            }


            // Globals are applied once per frame, color once per group, and world values per item
            // in ApplyWorldTransform.
            this.settingsBinder.ApplyGlobals(settings);

            this.instance.SetByName("color", this.basecolor.Value);
            this.currentScene.DrawNonSelected(base.RenderContext, layout, (m) =>
            {
                this.ApplyWorldTransform(m);
            });

            this.instance.SetByName("color", this.selectionColor.Value);
            this.currentScene.DrawSelected(base.RenderContext, layout, (m) =>
            {
                this.ApplyWorldTransform(m);
            });

            this.DrawGeometry(settings, Matrix.Identity, 0);
        }

        /// <summary>
        /// Writes the item matrix into the settings stored by OnRender, pushes the world variables,
        /// then applies the pass so the draw that follows uses them. It depends on OnRender having
        /// stored settings first.
        /// </summary>
        void ApplyWorldTransform(Matrix world)
        {
            this.settings.ApplyWorldMatrix(world);
            this.settingsBinder.ApplyWorld(settings);
            this.instance.ApplyPass(base.RenderContext);
        }

        /// <summary>
        /// Asks the factory for a scene on every update. A null result still replaces currentScene,
        /// which stops drawing until a scene comes back. A connected resource is updated as well.
        /// </summary>
        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            if (sceneExplorerFactory != null)
            {
                var retscene = this.sceneExplorerFactory.Create();
                // A layout is built here whenever the scene changes; any layout still held is
                // released and replaced.
                if (retscene != currentScene && retscene != null)
                {
                    if (layout != null)
                    {
                        this.layout.Dispose();
                    }
                    this.layout = new InputLayout((Device)(base.RenderDevice as DxDevice), this.instance.GetPass(0).Description.Signature, retscene.InputLayout);
                }
                currentScene = retscene;
            }
            if (resource != null)
            {
                resource.Update(this, settings);
            }
        }

        public void DrawGeometry(SceneGraphSettings settings, Matrix world, int index)
        {
            
        }
    }
}

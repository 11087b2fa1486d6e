/*
 * Draws a geometry object through an effect shader, with an optional extra resource and
 * caller-supplied hooks around the draw. The constructor builds the renderable from a named
 * effect, then a render-controller handler and a default pass selector. Update forwards the frame
 * to the connected geometry and resource objects. Render asks the pass selector for a pass and
 * input layout that fit them, binds the geometry and hands the draw to the controllers. The pass
 * selector is owned here and is disposed when replaced and in Dispose.
 */
using FeralTic.DX11;
using SeldaVik.API.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.SceneGraph.Nodes;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using System.Resources;

namespace SeldaVik.Core.DX11
    {
    public class GeometryEffectWithAttachments : IDisposable
    {
        ISceneGraphNodeContainer container;
        SimpleRenderableObject<IDxGeometry> renderable;
        GenericHandler<IGeometryObject> geometryHandler;
        GenericHandler<IResourceObject> optionalResource;
        private IEffectPassSelector layoutBuilder;
        /// <summary>
        /// Both hooks start as no-ops so Render can call them without checks; a null passed to the
        /// setters makes Render throw once a pass is found.
        /// </summary>
        private System.Action<SceneGraphSettings> preRenderAction = new Action<SceneGraphSettings>((ctx) => { });
        private System.Action<SceneGraphSettings> postRenderAction = new Action<SceneGraphSettings>((ctx) => { });
        /// <summary>
        /// Only ActivateRequiredResource sets this, and it creates optionalResource first, so
        /// Render can read optionalResource.HasInterface without a null check whenever this is
        /// true.
        /// </summary>
        bool isResourceRequired = false;
        RenderControllerHandler controllers;

        public void SetPreRenderAction(System.Action<SceneGraphSettings> preRenderAction)
            {
            this.preRenderAction = preRenderAction;
            }

        public void SetPostRenderAction(System.Action<SceneGraphSettings> postRenderAction)
            {
            this.postRenderAction = postRenderAction;
            }

        public void SetPassSelector(IEffectPassSelector passSelector)
            {
            // The previous selector is disposed before it is replaced, since this object owns
            // whichever selector it holds.
            if(layoutBuilder!=null)
                layoutBuilder.Dispose();
            this.layoutBuilder = passSelector;
            }

        public void ActivateOptionalResource()
            {
            if(optionalResource == null)
                optionalResource = new GenericHandler<IResourceObject>(container, null);
            }

        public void ActivateRequiredResource()
            {
            if (optionalResource == null)
                optionalResource = new GenericHandler<IResourceObject>(container, null);
            this.isResourceRequired = true;
            }

        
        public EffectInstance ShaderInstance => renderable.ShaderInstance;


        public GeometryEffectWithAttachments(
            ISceneGraphNodeContainer container, 
            string shaderName)
            {
            this.container = container;
            this.geometryHandler = new GenericHandler<IGeometryObject>(container, null);

            // The effect from the manager is disposed once FromEffect returns; the renderable
            // keeps its own ShaderInstance, which Dispose releases.
            using (var effect = SeldaVik.DX11.EffectManager.Instance.GetEffect(shaderName))
                {
                this.renderable = SimpleRenderableObject<IDxGeometry>.FromEffect(container.RenderDevice,
                   effect,
                (drawable, ctx) =>
                {
                    drawable.Draw(ctx);
                });
                }


            this.controllers = new RenderControllerHandler(container,renderable);
            this.layoutBuilder = new SeldaVik.Core.DX11.GeometryLayoutBuilder(renderable.ShaderInstance);

        }


        public void Update(IRenderObject parent,SceneGraphSettings settings)
            {
            if (geometryHandler.HasInterface)
                {
                geometryHandler.Interface.Update(parent, settings);
                }

            if (optionalResource!=null && optionalResource.HasInterface)
                {
                var res = optionalResource.Interface;
                res.Update(parent, settings);
                }
            }

        public void Render(IRenderObject parent,SceneGraphSettings settings)
            {
            // Shader stages are cleared before the early returns, so a frame with nothing to draw
            // still starts from cleared stages.
            settings.RenderContext.ClearShaderStages();
            if (!geometryHandler.HasInterface || geometryHandler.Interface.Geometry == null)
                return;

            // A required resource that is not connected skips the draw, while an optional one just
            // passes null to the selector.
            if(isResourceRequired && !optionalResource.HasInterface)
                return;

            var geom = geometryHandler.Interface.Geometry;
            InputLayout il;
            // The selector picks a pass for the geometry and, when connected, the resource, and
            // outputs the input layout to bind; a null pass means nothing is drawn this frame.
            EffectPass p = this.layoutBuilder.GetPass(geom,
                (optionalResource!=null && optionalResource.HasInterface)? optionalResource.Interface.Resource:null,
                out il);

            bool isnotnull = p != null;

            if (isnotnull)
                {
                // The pass is selected before the pre-render hook runs and the global parameters
                // are applied. The geometry is then bound with the chosen layout, and only after
                // that do the controllers issue the draw, followed by the post-render hook.
                renderable.SelectPass(p);
                
                preRenderAction(settings);
                
                renderable.ApplyGlobals(settings);

                geom.Bind(settings.RenderContext,il);

                renderable.SetDrawObject(geom);
                controllers.Draw(parent, settings);

                postRenderAction(settings);
                }
            }

        public void Dispose()
            {
            layoutBuilder.Dispose();
            renderable.ShaderInstance.Dispose();
            }
        }
}

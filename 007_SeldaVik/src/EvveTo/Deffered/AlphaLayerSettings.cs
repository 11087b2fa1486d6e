/*
 * Draws a list of child render objects as an extra layer over the current deferred result, reading
 * the scene depth instead of producing a new target. Apply puts the scene graph settings into a
 * depth-read mode, pushes the depth and last target with the supplied render state, renders each
 * child with Parent, then restores the settings and clears the shader stages.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.DX11.SceneGraph;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System.Collections.Generic;

namespace EvveTo.Deffered
{
    public class AlphaLayerSettings : BaseDefferedSetting
    {
        public AlphaLayerSettings()
        { 
            this.Children = new List<SeldaVik.DX11.Interfaces.IRenderObject>(); 
        }

        public override bool ApplyInPlace
        {
            get { return true; }
        }

        /// <summary>
        /// The pass is skipped when there are no children, in addition to whatever the base check
        /// requires.
        /// </summary>
        public override bool EnableForContext(RenderContext context)
        {
            return base.EnableForContext(context) && this.Children.Count > 0;
        }

        public FeralTic.DX11.RenderState State
        {
            get;
            set;
        }

        public List<SeldaVik.DX11.Interfaces.IRenderObject> Children
        {
            get;
            set;
        }

        public SeldaVik.DX11.Interfaces.IRenderObject Parent
        {
            get;
            set;
        }

        public override DX11RenderTarget2D Apply(SeldaVik.DX11.SceneGraph.PostProcessorSettings settings)
        { 
            var context = settings.RenderContext;

            var rsettings = settings.SceneGraphSettings;
            // The hint is saved so it can be restored after the children render, while
            // ReadOnlyDepth and CurrentTarget are reset to null instead, so later passes see no
            // leftover target.
            var prevhint = settings.SceneGraphSettings.RenderHint;
            rsettings.RenderHint = eRenderHint.DepthRead;
            rsettings.ReadOnlyDepth = settings.DepthTexture;
            rsettings.CurrentTarget = settings.LastTarget;
           
            context.RenderTargetStack.Push(settings.DepthTexture, true, settings.LastTarget);
           context.RenderStateStack.Push(State);
            foreach (var item in Children)
            {
                item.Render(this.Parent, settings.SceneGraphSettings);
            }
           context.RenderTargetStack.Pop();
           context.RenderStateStack.Pop();

           rsettings.RenderHint = prevhint;
           rsettings.ReadOnlyDepth = null;
           rsettings.CurrentTarget = null;

           context.CleanUpPS();
           context.CleanUpCS();
           context.ClearShaderStages(); 

            return null;
        }
 }
}

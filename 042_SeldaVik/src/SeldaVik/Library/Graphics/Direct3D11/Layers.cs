/*
 * Provides a layer operator that renders a parent layer under a replaced view and projection.
 * ViewProjection returns the same DX11Layer on every call and only swaps the stored matrices and
 * parent that its Render delegate reads. Render restores the previous camera settings after the
 * parent finishes, so the override stays confined to that subtree.
 */
using System;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.SpreadFlow.Direct3D11;
using FeralTic.DX11;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class Layers
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        private DX11Layer layer;
        private DX11Layer parentLayer;
        private Matrix view;
        private Matrix projection;


        /// <summary>
        /// A null device is rejected. The layer's Render delegate is wired once here and is not
        /// reassigned anywhere in this class.
        /// </summary>
        public Layers(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;

            layer = new DX11Layer();
            layer.Render = Render;
        }


        [MetadataAttribute("flt.library.graphics.direct3d11.layer.viewprojection", "ViewProjection", "Direct3D11", SubCategory = "Layer", Author = "jdoe", Help = "")]
        [OperatorAttribute(false)]
        [IfAnyChanged]
        public DX11Layer ViewProjection(DX11Layer parentLayer, Matrix view, Matrix projection)
        {
            this.view = view;
            this.projection = projection;

            this.parentLayer = parentLayer;
            return layer;
        }


        /// <summary>
        /// Snapshots six settings, applies the new transforms, renders the parent, then writes the
        /// snapshots back so later layers see the original camera. With no parent, the settings are
        /// changed and then restored with nothing drawn.
        /// </summary>
        private void Render(RenderContext context, DX11RenderSettings settings)
        {
            var old_view = settings.View;
            var old_pojection = settings.NormalizedProjection;
            var old_viewProjection = settings.ViewProjection;
            var old_crop = settings.Crop;
            var old_aspect = settings.Aspect;
            var old_depth = settings.DepthOnly;

            settings.ApplyTransforms(view, projection);

            if (parentLayer != null)
            {
                parentLayer.Render(context, settings);
            }

            settings.View = old_view;
            settings.NormalizedProjection = old_pojection;
            settings.ViewProjection = old_viewProjection;
            settings.Crop = old_crop;
            settings.Aspect = old_aspect;
            settings.DepthOnly = old_depth;
        }
    }
}

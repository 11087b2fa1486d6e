/*
 * Wraps a render delegate as a layer value that can flow between nodes, and adds helpers that
 * render a spread of layers and create a node's layer output pin holding such a value.
 */
using FeralTic.DX11;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.SpreadFlow.Direct3D11
{
    public class DX11BaseLayer<T>
    {
        public RenderDelegate<T> Render;

        public bool PostUpdate
        {
            get { return true; }
        }

        public void Dispose()
        {
           
        }
    }

    public class DX11Layer : DX11BaseLayer<DX11RenderSettings>
    {
        public static DX11Layer Default
        {
            get
            {
                // Each read builds a new layer whose render call does nothing.
                return new DX11Layer() { Render = new RenderDelegate<DX11RenderSettings>((ctx, s) => { }) };
            }
        }
    }

    public static class DX11LayerExtentionMethods
    {
        public static void RenderAll(this ISpreadReader<DX11Layer> layer, RenderContext renderContext, DX11RenderSettings renderSettings)
        {
            // Layers render in slice order with the same context and settings; null slices are
            // skipped.
            for (int i = 0; i < layer.SliceCount; i++)
            {
                if (layer[i] != null)
                {
                    layer[i].Render(renderContext, renderSettings);
                }
            }
        }

        public static IDataSource<DX11Layer> CreateLayerOutput(this IRootNodeContainer container, RenderDelegate<DX11RenderSettings> renderDelegate, string name = "Layer Output")
        {
            // The output starts with a fresh layer holding the given delegate, so rendering that
            // layer calls the owner's render method.
            var renderer = container.CreateDataSource<DX11Layer>(name, 0);
            renderer.Value = new DX11Layer();
            renderer.Value.Render = renderDelegate;
            return renderer;
        }

    }
}

using SeldaVik.Graphics.Direct3D11;
using SeldaVik.SpreadFlow.Direct3D11;
using FeralTic.DX11;
using System;

namespace SeldaVik.Core.DX11.Converters;

public class LayerToRenderFunctionConverter : ITypeConverterFactory
{

    /// <summary>
    /// Each converter keeps the last layer converted, and its returned function renders that layer.
    /// </summary>
    private class Converter : ITypeConverter
    {
        private DX11Layer? layer;
        private RenderContext renderContext;
        public bool Warning => false;

        public string WarnMessage => "";
        private DX11RenderSettings renderSettings = new();

        public Converter(DxDevice device)
        {
            // One render context per converter, created on the device given to the factory.
            renderContext = new RenderContext(device);
        }

        public object Convert(object source)
        {
            // Null converts to a function that draws nothing; a non-layer throws.
            layer = (DX11Layer)source;
            return new RenderFunction(Render);
        }

        private void Render(Direct3D11GraphicsContext graphicsContext)
        {
            // The graphics context is not used; rendering goes through this converter's own
            // context and default settings.
            if (layer != null)
            {
                layer.Render(renderContext, renderSettings);
            }
        }
    }

    

    private readonly DxDevice device;
    public LayerToRenderFunctionConverter(DxDevice device) {
        this.device = device;
    }

    public bool CanConvert(Type sourceType, Type targetType)
    {
        return (sourceType == typeof(DX11Layer)
            && targetType == typeof(RenderFunction));
    }

    public ITypeConverter CreateConverter(Type sourceType, Type targetType)
    {
        return new Converter(device);
    }
}

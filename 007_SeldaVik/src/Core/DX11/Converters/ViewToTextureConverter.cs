/*
 * Two factories convert between Texture2dReadView and IDxTexture2D, one in each direction. Each
 * factory matches only its exact type pair. Each converter passes a null source through as null
 * and otherwise casts it. It then rewraps the same underlying texture and shader view in the other
 * type, so no texture data is copied by this code.
 */
using SeldaVik.Graphics.Direct3D11;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using System;

namespace SeldaVik.Core.DX11.Converters;

public class ViewToTextureConverter : ITypeConverterFactory
{
    private class Converter : ITypeConverter
    {
        public object Convert(object from)
        {
            if (from == null)
            {
                return null;
            }

            var view = (Texture2dReadView)from;
            // The parent texture and the view's own shader view are combined into a DX11Texture2D,
            // so the result samples through the same view the read view exposed.
            return DX11Texture2D.FromReference(view.ParentTexture, view.View);
        }

        public bool Warning => false;

        public string WarnMessage => "Implicitly converting texture to view";
    }

    public bool CanConvert(Type from, Type to)
    {
        // The comparison is by exact Type, so a source declared as a class deriving from
        // Texture2dReadView does not match.
        return (from == typeof(Texture2dReadView)
            && to == typeof(IDxTexture2D));
    }

    public ITypeConverter CreateConverter(Type from, Type to)
    {
        return new Converter();
    }
}

public class TextureToViewConverter : ITypeConverterFactory
{
    private class Converter : ITypeConverter
    {
        public object Convert(object from)
        {
            if (from == null)
            {
                return null;
            }

            var texture2d = (IDxTexture2D)from;

            // A read view is built from the texture's resource and shader view, and every
            // conversion gets a fresh ResourceTracker.
            return Texture2dReadView.FromNative(
                              texture2d.Resource,
                              new ResourceTracker(),
                              texture2d.ShaderView);
        }

        public bool Warning => false;

        public string WarnMessage => "Implicitly converting texture to view";
    }

    public bool CanConvert(Type from, Type to)
    {
        // The source type must be the interface type itself; a concrete class that implements
        // IDxTexture2D does not match this test.
        return from == typeof(IDxTexture2D)
            && to == typeof(Texture2dReadView);
    }

    public ITypeConverter CreateConverter(Type from, Type to)
    {
        return new Converter();
    }
}

/*
 * Holds the two textures that INITIAL and PREVIOUS shader variables read during a pass chain.
 * SetInitial starts a chain by setting both textures to the input, with the device's white texture
 * standing in for null. SetLastTexture then moves PREVIOUS forward to each pass's output.
 */
using System;
using FeralTic.DX11;

namespace SeldaVik.Core.SpreadFlow.Direct3D11;

public class TextureShaderContext {
    private readonly RenderDevice renderDevice;

    private IDxTexture2D? initialTexture;
    private IDxTexture2D? previousTexture;


    public TextureShaderContext(RenderDevice renderDevice)
    {
        if (renderDevice == null)
        {
            throw new ArgumentNullException(nameof(renderDevice));
        }

        this.renderDevice = renderDevice;
    }

    public IDxTexture2D? InitialTexture => initialTexture;
    public IDxTexture2D? PreviousTexture => previousTexture;

    public void SetInitial(IDxTexture2D? texture)
    {
        // A null input is replaced by the device's white texture, so the first pass always has a
        // texture to sample.
        texture = texture != null ? texture : renderDevice.DefaultTextures.WhiteTexture;
        initialTexture = texture;
        previousTexture = texture;
    }

    public void SetLastTexture(IDxTexture2D? previous) {
        // No default is applied here, unlike SetInitial, so a null argument leaves PREVIOUS null.
        previousTexture = previous;
    }
}

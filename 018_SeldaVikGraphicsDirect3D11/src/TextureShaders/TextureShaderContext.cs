/*
 * Holds per-run state for a chain of 2D texture shader passes: the input texture, the latest pass
 * output, the current output size and an ordered list of pass results. A runner calls SetInitial
 * once per run, then SetLastTexture after each pass, so later passes can look up earlier outputs
 * by index.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Graphics.Direct3D11.TextureShaders;

public sealed class TextureShaderContext
{
    readonly Direct3D11GraphicsDevice graphicsDevice;
    Texture2dReadView initialTexture;
    Texture2dReadView previousTexture;
    Size2 currentOutputSize;
    public int PassIndex;
    public int RepeatIndex;

    List<Texture2dReadView> previousPassResults = new List<Texture2dReadView>();
    
    public TextureShaderContext(Direct3D11GraphicsDevice graphicsDevice)
    {
        if (graphicsDevice == null) throw new ArgumentNullException(nameof(graphicsDevice));
        this.graphicsDevice = graphicsDevice;
    }

    public Texture2dReadView InitialTexture => initialTexture;
    public Texture2dReadView PreviousTexture => previousTexture;
    public SharpDX.Size2 OutputSize => currentOutputSize;

    public Format PreviousTextureFormat
    {
        get
        {
            // With no previous texture, for example a null input, the fallback format is
            // R8G8B8A8_UNorm.
            if (previousTexture == null) return Format.R8G8B8A8_UNorm;
            return previousTexture.Format;
        }
    }


    public void SetInitial(Texture2dReadView texture)
    {
        this.initialTexture = texture;
        this.previousTexture = texture;

        previousPassResults.Clear();
    }

    public void SetLastTexture(Texture2dReadView previous)
    {
        this.previousTexture = previous;
        // The initial texture is not in this list, so index 0 is the first pass output.
        previousPassResults.Add(previous);
    }
    public void SetOutputSize(SharpDX.Size2 size)
    {
        this.currentOutputSize = size;
    }
    public ShaderResourceView GetPassResult(int index)
    {
        // Out-of-range indices, including one past the results recorded so far, return null
        // instead of throwing.
        if(index < 0 || index >= previousPassResults.Count)
        {
            return null;
        }
        
        return this.previousPassResults[index].View;
    }
}

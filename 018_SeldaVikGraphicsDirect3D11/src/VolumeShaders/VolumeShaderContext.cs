/*
 * Holds per-run state for a chain of 3D volume compute passes: the input volume, the latest pass
 * output, the current output size and every pass output in order. VolumeShaderRenderer calls
 * SetInitial at the start of a run, SetOutputSize before each dispatch and SetLastTexture after
 * it. VolumeEffectActionFactory closures read these values to bind shader variables.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Graphics.Direct3D11.VolumeShaders;

public sealed class VolumeShaderContext
{
    readonly Direct3D11GraphicsDevice graphicsDevice;
    Texture3dReadView initialTexture;
    Texture3dReadView previousTexture;
    Int3 currentOutputSize;

    List<Texture3dReadView> previousPassResults = new List<Texture3dReadView>();
    
    public VolumeShaderContext(Direct3D11GraphicsDevice graphicsDevice)
    {
        if (graphicsDevice == null) throw new ArgumentNullException(nameof(graphicsDevice));
        this.graphicsDevice = graphicsDevice;
    }

    public Texture3dReadView InitialTexture => initialTexture;
    public Texture3dReadView PreviousTexture => previousTexture;
    public Int3 OutputSize => currentOutputSize;
    public Format PreviousTextureFormat
    {
        get
        {
            if (previousTexture == null) return Format.R8G8B8A8_UNorm;
            return previousTexture.Format;
        }
    }


    public void SetInitial(Texture3dReadView texture)
    {
        this.initialTexture = texture;
        this.previousTexture = texture;

        // Clearing here makes PASSRESULT indices restart at 0 on each run.
        previousPassResults.Clear();
    }

    public void SetLastTexture(Texture3dReadView previous)
    {
        this.previousTexture = previous;
        previousPassResults.Add(previous);
    }
    public void SetOutputSize(Int3 size)
    {
        this.currentOutputSize = size;
    }
    public ShaderResourceView GetPassResult(int index)
    {
        // Out-of-range indices return null; with two recorded results, index 2 is null.
        if(index < 0 || index >= previousPassResults.Count)
        {
            return null;
        }
        
        return this.previousPassResults[index].View;
    }
}

using System.Collections.Generic;
using FeralTic.DX11;
using SeldaVik.SpreadFlow.Direct3D11;

namespace SeldaVik.SpreadFlow.Direct3D11;

public enum eRenderHint
{
    Forward,
    MRT,
    Shadow,
    Overlay,
    Collector,
    ApplyOnly
}

/// <summary>
/// Draws with the given context using frame-level render settings.
/// </summary>
public interface IDX11RenderFunction
{
    void Render(RenderContext context, DX11RenderSettings settings);
}


public delegate void RenderDelegate<T>(RenderContext context, T settings);

/// <summary>
/// Does Object Order for Rendering.. Used extensively in Transparents
/// </summary>
public interface IDX11LayerOrder
{
    bool Enabled { get; }
    /// <summary>
    /// Returns object indices in drawing order for the given per-object settings.
    /// </summary>
    List<int> Reorder(DX11RenderSettings settings,List<DX11ObjectRenderSettings> objectSettings);
}

/// <summary>
/// Validates an Object Render Setting.. Helper class used by SpreadFlow to decide whether to upload an object for rendering this frame
/// </summary>
public interface IDX11ObjectValidator
{
    /// <summary>
    /// Reset, then SetGlobalSettings, then Validate each object, for each frame.
    /// </summary>
    void Reset();
    void SetGlobalSettings(DX11RenderSettings settings);
    bool Validate(DX11ObjectRenderSettings obj);
    bool Enabled { get; }

}

using SeldaVik.API;
using SeldaVik.Graph.Interface;
using System;

namespace SeldaVik.Core.SpreadFlow.Direct3D11;

/// <summary>
/// Exposes a "Technique" choice parameter for an effect and calls techniqueChanged whenever the
/// selection changes or a new effect is attached.
/// </summary>
public class EffectTechniqueSelector:IDisposable
{

    private readonly IRootNodeContainer container;
    private INodeParameter<string> technique;
    private Action techniqueChanged;
    public EffectTechniqueSelector(IRootNodeContainer container, Action techniqueChanged)
    {
        this.container = container;
        this.techniqueChanged = techniqueChanged;
    }

    /// <summary>
    /// Empty until an effect with techniques has been attached.
    /// </summary>
    public string TechniqueName => technique?.Value ?? "";

    public void Attach(FeralTic.DX11.EffectInstance effect)
    {

        // A null effect leaves the current parameter and subscription untouched.
        if (effect == null)
        {
            return;
        }



        // Delete old
        if (technique != null)
            technique.ValueChanged -= Technique_ValueChanged;


        // Add new
        technique = container
            .CreateParameter("Technique", effect.Techniques[0])
            .SetAsChoice(() => effect.Techniques);

        technique.ValueChanged += Technique_ValueChanged;

        // Ensure Select Technique
        if (!effect.Techniques.Contains(technique.Value))
        {
            technique.Value = effect.Techniques[0];
        }

        // Fires even when the value did not change, so the owner rebuilds its technique for the
        // new effect.
        techniqueChanged.Invoke();
    }

    private void Technique_ValueChanged(object? sender, EventArgs e)
    {
        techniqueChanged.Invoke();
    }

    public void Dispose()
    {
        if (technique != null)
            technique.ValueChanged -= Technique_ValueChanged;
    }
}

/*
 * Runs a multi-pass full-screen shader chain over an input texture and publishes the last pass's
 * result on an Output pin. AttachEffect creates an effect instance, rebuilds the pins, and
 * collects the effect's parameter actions and the INITIAL/PREVIOUS texture bindings. The technique
 * selector then sets currentTechnique. Render draws each pass into a pooled render target and
 * feeds each result to the next pass as PREVIOUS. After the chain, every pass target except the
 * last is released. The last target stays locked until the next Render or Dispose.
 */
using SeldaVik.Graph.Interface;
using SharpDX.Direct3D11;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.SpreadFlow.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Core.SpreadFlow.Direct3D11.EffectReflector;
using SeldaVik.API;
using SeldaVik.Runtime.Graph;
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.SpreadFlow.Direct3D11;

public class TextureShaderRenderer : IDisposable
{
    private readonly RenderDevice renderDevice;
    private readonly IRootNodeContainer container;
    /// <summary>
    /// Its callback re-selects the technique on the current effect instance whenever the Technique
    /// parameter changes.
    /// </summary>
    private EffectTechniqueSelector? techniqueSelector;

    private IDataSink<IDxTexture2D?> textureInput;
    private IDataSink<bool> useDefaultSize;
    private IDataSink<SharpDX.Vector2> defaultSize;
    private IDataSink<bool> applyMipsOnLastPass;
    private IDataSink<bool> clearFirst;
    private IDataSink<SharpDX.Color4> clearFirstColor;
    private IDataSink<bool> enabled;
    public IDataSource<IDxTexture2D?> textureOutput;

    private DX11Effect? effect;
    private EffectInstance? effectInstance;
    private EffectActionAggregatorResult? effectActions;
    private List<Action<TextureShaderContext>>? textureActions;

    /// <summary>
    /// These targets back the published Output, and they stay locked from one Render to the start
    /// of the next.
    /// </summary>
    private List<ResourcePoolEntry<DX11RenderTarget2D>> frameTempTargets = new ();
    /// <summary>
    /// Every target used during one pass chain is recorded here and released as soon as the chain
    /// finishes.
    /// </summary>
    private List<ResourcePoolEntry<DX11RenderTarget2D>> sliceTempTargets = new ();

    private TextureShaderContext textureContext;

    private DX11RenderSettings globalSettings = new ();
    private DX11ObjectRenderSettings objSettings = new ();


    public TextureShaderRenderer(
        RenderDevice renderDevice,
        IRootNodeContainer container)
    {
        if (renderDevice == null)
        {
            throw new ArgumentNullException(nameof(renderDevice));
        }

        if (container == null)
        {
            throw new ArgumentNullException(nameof(container));
        }

        this.renderDevice = renderDevice;
        this.container = container;

        textureContext = new TextureShaderContext(renderDevice);
        // The lambda defers to TechniqueChanged, which does nothing until an effect instance
        // exists.
        techniqueSelector = new EffectTechniqueSelector(container, () => TechniqueChanged());

        // At construction the effect instance is still null, so the selector's Attach returns at
        // once and only the data pins are created.
        CreateDefaultPins();
    }



    private void CreateDefaultPins()
    {
        // When called from AttachEffect, this adds the Technique parameter and runs
        // TechniqueChanged, which sets currentTechnique before the effect actions are gathered.
        techniqueSelector?.Attach(effectInstance);
        textureInput = this.container.CreateDataSink<IDxTexture2D?>("Texture In", null);
        useDefaultSize = this.container.CreateDataSink<bool>("Use Default Size", false);
        defaultSize = this.container.CreateDataSink<SharpDX.Vector2>("Default Size", new SharpDX.Vector2(256));
        applyMipsOnLastPass = this.container.CreateDataSink<bool>("Mips On Last Pass", false);
        clearFirst = this.container.CreateDataSink<bool>("Clear First Pass", false);
        clearFirstColor = this.container.CreateDataSink<SharpDX.Color4>("Clear First Color", SharpDX.Color4.Black);
        enabled = this.container.CreateDataSink<bool>("Enabled", true);
        textureOutput = this.container.CreateDataSource<IDxTexture2D?>("Output");
    }

    /// <summary>
    /// This stays null until a technique is selected on a live effect instance, and Render draws
    /// nothing while it is null.
    /// </summary>
    private TextureShaderTechnique? currentTechnique = null;
    private void TechniqueChanged()
    {
        if (effectInstance != null)
        {
            effectInstance.SelectTechnique(techniqueSelector.TechniqueName);
            // The selected technique is wrapped so that each pass's mips and format annotations
            // are read once, not on every frame.
            currentTechnique = new TextureShaderTechnique(effectInstance.CurrentTechnique);
        }
    }


    public void AttachEffect(DX11Effect effect)
    {
        // An effect that is not compiled is ignored, so the previous effect, instance and pins
        // stay in use.
        if (effect.IsCompiled)
        {
            this.effect = effect;
            if (effectInstance != null)
            {
                // The old instance is disposed before the new one replaces it.
                effectInstance.Dispose();
                effectInstance = null;
            }

            effectInstance = new EffectInstance(renderDevice, this.effect);

            // Create Pins

            container.BeginBulkUpdate();
            CreateDefaultPins();
            // The effect actions are split into global-settings, input and object-settings groups,
            // plus the Orphans list. Orphans is the list passed next to
            // TextureShaderEffectActionFactory to build the texture bindings.
            effectActions = EffectActionFactory.ProcessEffect(renderDevice, container, effectInstance);

            // Process Input Semantics
            textureActions = TextureShaderEffectActionFactory.Process(effectActions.Orphans);

            container.EndBulkUpdate();
        }
    }


    public void Render(RenderContext renderContext)
    {
        // Ensure no sampler or other caches render targets
        renderContext.ClearPipelineStages();

        // Free old Frame Temp
        for (var i = 0; i < frameTempTargets.Count; i++)
        {
            // Releasing the previous frame's output targets here returns them to the pool before
            // new targets are requested.
            frameTempTargets[i].UnLock();
        }

        frameTempTargets.Clear();

        // Early Exist on invalid technique & passCount == 0
        if(currentTechnique==null || currentTechnique.Passes.Length == 0)
        {
            // With no selected technique or no passes, the method returns before setting any
            // pipeline state or drawing.
            return;
        }

        // This sets the full-screen triangle vertex shader that the three-vertex Draw call below
        // relies on.
        renderDevice.Primitives.ApplyFullTriVS(renderContext);

        // Get Actions
        var globalSettingActions = effectActions.GlobalSettingsActions;
        var inputActions = effectActions.InputActions;
        var objectActions = effectActions.ObjectSettingsActions;

        // Render Passes
        for (var k = 0; k < 1; k++)
        {
            // When the node is disabled, the input texture is passed straight through to Output
            // and no pass runs.
            if (enabled.Value)
            { 
                // Both INITIAL and PREVIOUS start as the input texture, or as the white texture
                // when there is no input.
                textureContext.SetInitial(textureInput.Value);
                int TargetWidth, TargetHeight;

                // The pin's default size is used when asked for or when there is no input; for
                // example (256,256) gives 256×256. Float components are truncated, so 300.7
                // becomes 300. Otherwise the input texture's own dimensions are used.
                if (useDefaultSize.Value || textureInput.Value == null) {
                    TargetWidth = (int)defaultSize.Value.X;
                    TargetHeight = (int)defaultSize.Value.Y;
                }
                else
                {
                    TargetWidth = textureContext.InitialTexture.Width;
                    TargetHeight = textureContext.InitialTexture.Height;
                }
            
                ResourcePoolEntry<DX11RenderTarget2D>? dstRt = null;

                globalSettings.RenderWidth = TargetWidth;
                globalSettings.RenderHeight = TargetHeight;

                for (var i = 0; i < currentTechnique.Passes.Length; i++)
                {
                    // A single-pass technique counts as its own last pass, so the mips toggle
                    // applies to it.
                    bool isLastPass = i == (currentTechnique.Passes.Length - 1);
                    var pass = currentTechnique.Passes[i];

                    // Mips are made when the pass annotation asks for them, or on the last pass
                    // when the Mips On Last Pass pin is set.
                    var mips = (isLastPass && applyMipsOnLastPass.Value) || pass.ApplyMips;
                    // An Unknown pass format falls back to the PREVIOUS texture's format. The
                    // first pass therefore inherits the input or white texture's format, and later
                    // passes inherit the previous pass output's format.
                    var format = pass.TextureFormat != SharpDX.DXGI.Format.Unknown ? pass.TextureFormat : textureContext.PreviousTexture.Format;

                    // Grab Temp Render Target
                    dstRt = renderDevice.ResourcePool.LockRenderTarget(
                        TargetWidth,
                        TargetHeight,
                        format,
                        new SharpDX.DXGI.SampleDescription(1, 0),
                        mips,
                        mips ? 0 : 1);

                    // Every pass target is tracked, including the final one, which is locked again
                    // after the chain.
                    sliceTempTargets.Add(dstRt);
                    var dstFx = dstRt.Element;

                    // Set Render Target
                    renderContext.RenderTargetStack.Push(dstFx);

                    // Clearing happens only before the first pass, so later passes draw over
                    // uncleared pooled targets.
                    if (i == 0 && clearFirst.Value)
                    {
                        dstFx.Clear(renderContext, clearFirstColor.Value);
                    }

                    // Bind RT
                    globalSettings.RenderWidth = TargetWidth;
                    globalSettings.RenderHeight = TargetHeight;

                    // Apply Resource Inputs
                    for (var j = 0; j < globalSettingActions.Count; j++)
                    {
                        // Global actions see the target size set just above, so size-dependent
                        // shader parameters match this pass's target.
                        globalSettingActions[j].Invoke(globalSettings);
                    }

                    // Apply ScreenParam
                    for (var j = 0; j < inputActions.Count; j++)
                    {
                        // The loop index k is always 0 here, because the outer loop runs exactly
                        // once.
                        inputActions[j].Invoke(k);
                    }

                    for (var j = 0; j < textureActions.Count; j++)
                    {
                        // These bind INITIAL and PREVIOUS, where PREVIOUS is the prior pass's
                        // target, because SetLastTexture runs after each pass.
                        textureActions[j].Invoke(textureContext);
                    }

                    // Apply Pass
                    pass.Apply(renderContext);

                    // Render Full View
                    renderContext.Context.Draw(3, 0);

                    // Pop Render Target Stack
                    renderContext.RenderTargetStack.Pop();

                    // Generate Mipmap
                    if (mips)
                    {
                        // Mips are generated only after the target is popped from the
                        // render-target stack, so it is no longer bound as an output.
                        renderContext.Context.GenerateMips(dstFx.ShaderView);
                    }

                    // Set Texture Context
                    textureContext.SetLastTexture(dstRt.Element);
                }

                // Free Slice Targets
                ClearSliceTempTargets();

                // Set Result  
                dstRt.Lock();
                // ClearSliceTempTargets has just unlocked every pass target, so the final one is
                // locked again and moved here to stay valid until the next Render. dstRt is
                // non-null because at least one pass ran.
                frameTempTargets.Add(dstRt);
                textureOutput.Value = dstRt.Element;
            }
            else
            {
                // Bypass hands the same texture object onward, with no copy.
                textureOutput.Value = textureInput.Value;
            }
        }
           
    }

    /// <summary>
    /// The targets are unlocked and the list is emptied, so the next chain starts with an empty
    /// list.
    /// </summary>
    private void ClearSliceTempTargets() {
        for (var i = 0; i < sliceTempTargets.Count;i++) {
            sliceTempTargets[i].UnLock();
        }
        sliceTempTargets.Clear();
    }

    public void Dispose()
    {
        // Disposal releases the output target still held from the last Render and then the effect
        // instance.
        for (var i = 0; i < frameTempTargets.Count; i++)
        {
            frameTempTargets[i].UnLock();
        }
        frameTempTargets.Clear();

        if(effectInstance != null)
        {
            effectInstance.Dispose();
            effectInstance = null;
        }
    }
}

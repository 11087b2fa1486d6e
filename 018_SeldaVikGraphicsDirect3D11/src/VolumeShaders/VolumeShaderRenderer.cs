/*
 * Runs a chain of compute passes over a 3D texture each time Apply is called, and publishes the
 * final volume on an output pin. The constructor loads the effect, reads the passes of the first
 * technique, and builds standard pin actions plus context actions that bind sizes and textures
 * from a VolumeShaderContext. For each dispatch, Apply sizes the output, locks a pooled volume,
 * runs both action lists, dispatches, and records the result so the next pass can read it.
 * Intermediate volumes stay locked until the chain ends, and the final one stays locked across
 * frames as lastFrameResult.
 */
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11.Effects;
using SeldaVik.Runtime.Graph;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Graphics.Direct3D11.VolumeShaders;

public class VolumeShaderRenderer : IRenderHost, IDisposable
{
    readonly Direct3D11GraphicsDevice graphicsDevice;
    readonly IRootNodeContainer container;

    EffectInstance effect;
    VolumeShaderTechniqueInfo techniqueInfo;
    VolumeShaderTechniqueInfo selectedTechnique;

    IDataSink<Texture3dReadView> textureInput;
    IDataSink<bool> useDefaultSize;
    IDataSink<bool> preserveIfDisabled;
    IDataSink<SharpDX.Vector3> defaultSize;
    IDataSink<bool> useFormat;
    IDataSink<Format> format;
    IDataSink<bool> applyMipsOnLastPass;

    IDataSink<bool> clearFirst;
    IDataSink<Color4> clearFirstColor;

    IDataSink<bool> enabled;

    /// <summary>
    /// Volumes locked for non-final dispatches in the current Apply; they are unlocked and cleared
    /// at its end.
    /// </summary>
    List<ResourcePoolEntry<WriteableVolumeTexturetWithReadView, RenderVolumeDesc>> intermediateTargets = new List<ResourcePoolEntry<WriteableVolumeTexturetWithReadView, RenderVolumeDesc>>();

    /// <summary>
    /// Pool entry of the final dispatch, kept locked after Apply so the published ReadView stays
    /// valid until the next enabled Apply or Dispose.
    /// </summary>
    ResourcePoolEntry<WriteableVolumeTexturetWithReadView, RenderVolumeDesc> lastFrameResult;

    VolumeShaderContext textureContext;

    List<Action> effectPinActions;
    List<Action<VolumeShaderContext>> contextActions;

    public IDataSource<Texture3dReadView> textureOutput;

    public VolumeShaderRenderer(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, byte[] bytecode)
    {
        this.graphicsDevice = graphicsDevice;
        this.container = container;

        this.textureContext = new VolumeShaderContext(this.graphicsDevice);

        this.effect = EffectInstance.FromMemory(graphicsDevice, bytecode);


        // Only technique 0 is read, and selectedTechnique starts as that technique.
        this.techniqueInfo = new VolumeShaderTechniqueInfo(effect.GetTechniqueByIndex(0));
        this.selectedTechnique = this.techniqueInfo;

        textureInput = container.CreateDataSink<Texture3dReadView>("Input", null);
        useDefaultSize = container.CreateDataSink<bool>("Use Default Size", false);
        defaultSize = container.CreateDataSink<SharpDX.Vector3>("Default Size", new SharpDX.Vector3(32));
        useFormat = container.CreateDataSink<bool>("Use Format", false);
        format = container.CreateDataSink<SharpDX.DXGI.Format>("Format", Format.R8G8B8A8_UNorm);
        applyMipsOnLastPass = container.CreateDataSink<bool>("Mips On Last Pass", false);

        clearFirst = container.CreateDataSink<bool>("Clear First Pass", false);
        clearFirstColor = container.CreateDataSink<Color4>("Clear First Color", Color4.Black);
        enabled = container.CreateDataSink<bool>("Enabled", true);
        preserveIfDisabled = container.CreateDataSink<bool>("PreserveIfDisabled", false);

        textureOutput = container.CreateDataSource<Texture3dReadView>("Output");

        this.effectPinActions = EffectActionFactory.ProcessStandardPinActions(this.graphicsDevice, container, this.effect);
        this.contextActions = VolumeEffectActionFactory.ProcessTextureShadersActions(this.graphicsDevice, container, this.effect);
    }

    public void Apply(Direct3D11GraphicsContext graphicsContext)
    {
        if (enabled.Value)
        {
            // Releasing the previous frame's output first lets the pool reuse it for this frame.
            if(lastFrameResult != null)
            {
                lastFrameResult.Unlock();
                lastFrameResult = null;
            }

            textureContext.SetInitial(textureInput.Value);
            int width;
            int height;
            int depth;

            // A null input forces the default size because there is no volume to measure; the
            // default is truncated, so 32.9 becomes 32.
            if (useDefaultSize.Value || textureInput.Value == null)
            {
                width = (int)defaultSize.Value.X;
                height = (int)defaultSize.Value.Y;
                depth = (int)defaultSize.Value.Z;
            }
            else
            {
                width = textureContext.InitialTexture.Size.X;
                height = textureContext.InitialTexture.Size.Y;
                depth = textureContext.InitialTexture.Size.Z;
            }

            var initialsize = new Int3(width, height, depth);
            textureContext.SetOutputSize(initialsize);

            ResourcePoolEntry<WriteableVolumeTexturetWithReadView, RenderVolumeDesc> tex = null;

            for(int i = 0; i < selectedTechnique.Passes.Length; i++)
            {
                VolumeShaderPassInfo pass = selectedTechnique.Passes[i];
                // A repeat annotation of 0 or 1 runs the pass once; 3 runs it three times, and
                // each repeat reads the output of the one before.
                int repeatCount = pass.RepeatCount > 0 ? pass.RepeatCount : 1;
                for (int r = 0; r < repeatCount; r++)
                {
                    bool renderTarget;
                    // Only the last repeat of the last pass becomes the kept result; with 2 passes
                    // and RepeatCount 3 on the second, only i=1, r=2 goes into lastFrameResult.
                    if(pass.RepeatCount > 1)
                    {
                        renderTarget = i == selectedTechnique.Passes.Length - 1 && r == pass.RepeatCount - 1;
                    }
                    else
                    {
                        renderTarget = i == selectedTechnique.Passes.Length - 1;
                    }

                    // The size carries over from the previous dispatch, so scales compound: 64³
                    // with scale 2 on two passes gives 32³ and then 16³, and a repeated scaled
                    // pass shrinks on each repeat.
                    var passSize = textureContext.OutputSize;


                    if (pass.SizeAsInitial)
                    {
                        passSize = initialsize;
                    }
                    else if(pass.TextureScale != null)
                    {
                        passSize.X = (int)(passSize.X / pass.TextureScale.Value.X);
                        passSize.Y = (int)(passSize.Y / pass.TextureScale.Value.Y);
                        passSize.Z = (int)(passSize.Z / pass.TextureScale.Value.Z);

                        // Clamping keeps every side at least 1; a side of 2 divided by a scale of
                        // 4 truncates to 0 and becomes 1.
                        passSize.X = Math.Max(1, passSize.X);
                        passSize.Y = Math.Max(1, passSize.Y);
                        passSize.Z = Math.Max(1, passSize.Z);
                    }

                    // Without a format annotation, the format of the previous result is inherited,
                    // or R8G8B8A8_UNorm when there is no input; the Use Format pin, when set,
                    // overrides every pass.
                    var desc = new RenderVolumeDesc()
                    {
                        Format = pass.TextureFormat == Format.Unknown ? textureContext.PreviousTextureFormat : pass.TextureFormat,
                        WriteMode = VolumeWriteMode.Both,
                        Size = passSize
                    };

                    if (useFormat.Value)
                    {
                        desc.Format = format.Value;
                    }

                    tex = graphicsDevice.ResourceCache.LockVolume(desc);

                    // This is set before the actions run, so TARGETSIZE and INVTARGETSIZE describe
                    // this dispatch's output, not its input.
                    textureContext.SetOutputSize(passSize);

                    if (renderTarget)
                    {
                        lastFrameResult = tex;
                    }
                    else
                    {
                        intermediateTargets.Add(tex);
                    }
        
                    // Both action lists run on every dispatch, after the size update and before
                    // the pass is applied, so the bound values match this dispatch.
                    for(int x = 0; x < effectPinActions.Count; x++)
                    {
                        effectPinActions[x].Invoke();
                    }
                    for (int x = 0; x < contextActions.Count; x++)
                    {
                        contextActions[x].Invoke(textureContext);
                    }

                    pass.Apply(graphicsContext);
                    graphicsContext.ResourceBindings.AttachComputeTextureWriteView(tex.Resource.UnorderedView, 0);
                    graphicsContext.DispatchXYZ(passSize, new Int3(8));

                    // The write view is detached before this volume is recorded as a read source,
                    // because Direct3D 11 cannot bind one resource for writing and reading at the
                    // same time.
                    graphicsContext.ResourceBindings.DetachWriteViewCompute(0);

                    // Recording the result advances PREVIOUS and appends to the PASSRESULT list;
                    // every repeat counts as its own entry.
                    textureContext.SetLastTexture(tex.Resource.ReadView);
                }

            }

            // Intermediates are unlocked only after all passes, so each earlier result stays valid
            // for PASSRESULT reads until the chain ends.
            for (int x = 0; x < intermediateTargets.Count; x++)
            {
                intermediateTargets[x].Unlock();
            }

            intermediateTargets.Clear();
            // tex is the last dispatch, which is the same entry held in lastFrameResult.
            textureOutput.Value = tex.Resource.ReadView;
        }
        else
        {
            // When disabled, the renderer either keeps holding and publishing the last result, or
            // releases it and passes the input straight through.
            if (preserveIfDisabled.Value)
            {
                if(lastFrameResult != null)
                {
                    textureOutput.Value = lastFrameResult.Resource.ReadView;
                }
                else
                {
                    textureOutput.Value = null;
                }
            }
            else {
                if (lastFrameResult != null)
                {
                    lastFrameResult.Unlock();
                    lastFrameResult = null;
                }

                textureOutput.Value = textureInput.Value;
            }
        }


    }

    public void Dispose()
    {
        // Every held pool entry is released before the effect is disposed.
        for (int x = 0; x < intermediateTargets.Count; x++)
        {
            intermediateTargets[x].Unlock();
        }
        intermediateTargets.Clear();

        if(lastFrameResult != null)
        {
            lastFrameResult.Unlock();
            lastFrameResult = null;
        }

        SeldaVik.Core.Utilities.SafeDispose(ref this.effect);

    }
}

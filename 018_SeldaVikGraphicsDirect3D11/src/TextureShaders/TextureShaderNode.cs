/*
 * Runs a multi-pass texture effect as a graph node. Each technique in the compiled effect is
 * offered by name on a Techniques choice pin, and Apply renders the chosen technique's passes into
 * render targets locked from the device's resource cache. Passes chain through a shared
 * TextureShaderContext that tracks the initial texture, the current output size, the pass and
 * repeat indices and the previous result. Each pass draws a full-screen triangle or dispatches a
 * compute shader into its target, optionally building mips. Intermediate targets are unlocked when
 * the frame ends, while the final one is held in lastFrameResult and published on Output.
 * TextureShaderTechniqueInfo caches each technique's name and pass wrappers.
 */
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SharpDX;
using SharpDX.DXGI;
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11.Effects;

namespace SeldaVik.Graphics.Direct3D11.TextureShaders
{
    public class TextureShaderRenderer : IRenderHost, IDisposable
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;
        readonly IRootNodeContainer container;
        FullScreenTriangleShaders triShaders;
        /// <summary>
        /// One entry per effect technique, filled in the constructor. Index 0 is both the starting
        /// selection and the fallback when a requested name is not found.
        /// </summary>
        Spread<TextureShaderTechniqueInfo> techniques = new Spread<TextureShaderTechniqueInfo>();
        EffectInstance effect;
        TextureShaderTechniqueInfo selectedTechnique;
        IDataSink<Texture2dReadView> textureInput;
        IDataSink<string> techniqueNames;
        IDataSink<bool> useDefaultSize;
        IDataSink<bool> preserveIfDisabled;
        IDataSink<Vector2> defaultSize;
        IDataSink<bool> format_override;
        IDataSink<Format> format;
        IDataSink<bool> applyMipsOnLastPass;
        IDataSink<bool> clearFirst;
        IDataSink<Color4> clearFirstColor;
        IDataSink<bool> enabled;
        /// <summary>
        /// The final pass's target, kept locked after Apply returns so the texture on Output stays
        /// valid. It is unlocked at the start of the next enabled frame, when the node is disabled
        /// without preservation, or in Dispose.
        /// </summary>
        ResourcePoolEntry<RenderTargetWithReadView, RenderTargetDesc> lastFrameResult = null;
        TextureShaderContext textureContext;

        List<Action> effectPinActions = null;
        List<Action<TextureShaderContext>> contextActions = null;
        /// <summary>
        /// Targets of every pass or repeat except the last one; they are all locked during a single
        /// Apply and all unlocked and cleared before it returns.
        /// </summary>
        List<ResourcePoolEntry<RenderTargetWithReadView, RenderTargetDesc>> intermediateTargets = new List<ResourcePoolEntry<RenderTargetWithReadView, RenderTargetDesc>>();
        public IDataSource<Texture2dReadView> textureOutput;
        string techniqueName = "";

        public TextureShaderRenderer (
            Direct3D11GraphicsDevice graphicsDevice, 
            IRootNodeContainer container, 
            byte[] bytecode
            )
        { 
            this.graphicsDevice = graphicsDevice;
            this.container = container;
            this.textureContext = new TextureShaderContext(graphicsDevice);

            this.effect= EffectInstance.FromMemory(graphicsDevice, bytecode);
            
            this.triShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();


            //
            // Collect techniques
            // 
            {
                // The constructor reads techniques[0] and techSelector[0] without a check, so the
                // effect must contain at least one technique.
                techniques.SliceCount = this.effect.TechniqueCount;

                for (int i = 0; i < techniques.SliceCount; i++)
                {
                    techniques[i] = new TextureShaderTechniqueInfo(
                        this.effect.GetTechniqueByIndex(i)
                        );
                }

                this.selectedTechnique = techniques[0];
            }

            this.textureInput = container.CreateDataSink<Texture2dReadView>("Input", null);

            {
                var techSelector = techniques.Select(t => new Tuple<string, string>(t.Name, t.Name)).ToArray();
                var so = new PropertyMetadata("Techniques", 0);
                // The choice list is a snapshot of the technique names taken at construction; each
                // tuple pairs a name with itself.
                so.SetOptionalAttribute(new StringOptions(() => techSelector));
                so.SetOptionalAttribute(StringType.Choice);
                this.techniqueNames = container.CreateDataSink(so, techSelector[0].Item1);
            }

            this.useDefaultSize = container.CreateDataSink("Use Default Size", false);

            this.defaultSize = container.CreateDataSink
                (
                "Default Size",
                new Vector2(256f)
                );

            this.format_override = container.CreateDataSink
                (
                "Use Format",
                false
                );

            this.format = container.CreateDataSink
                (
                "Format",
                Format.R8G8B8A8_UNorm
                    );

            this.applyMipsOnLastPass = container.CreateDataSink
                (
                "Mips On Last Pass",
                false
                    );

            this.clearFirst = container.CreateDataSink
                (
                "Clear First Pass",
                false
                    );

            this.clearFirstColor = container.CreateDataSink
                (
                "Clear First Color",
                Color4.Black
                    );

            this.enabled = container.CreateDataSink
                (
                "Enabled",
                true
                    );

            this.preserveIfDisabled = container.CreateDataSink
                (
                "PreserveIfDisabled",
                false
                    );

            this.textureOutput = container.CreateDataSource<Texture2dReadView>("Output");

            // Both action lists are built once; Apply replays them for every pass and repeat, pin
            // actions before context actions.
            this.effectPinActions = EffectActionFactory.ProcessStandardPinActions(this.graphicsDevice, container, effect);
            this.contextActions = TextureEffectActionFactory.ProcessTextureShadersActions(this.graphicsDevice, container, effect);

            this.selectedTechnique = techniques[0];

        }

        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {
            //
            // Apply only if enabled
            // 
            if (this.enabled.Value)
            {
                this.techniqueName = this.techniqueNames.Value;

                //
                // Select the correct technique
                // 
                if (this.techniqueName != this.selectedTechnique.Name)
                {
                    // The search runs only when the pin's name differs from the current selection.
                    // An unmatched name leaves selectedIndex at 0, so an unknown name falls back
                    // to the first technique.
                    int selectedIndex = 0;

                    for (int i = 0; i < this.techniques.SliceCount; i++)
                    {
                        if (this.techniqueName == this.techniques[i].Name)
                        {
                            selectedIndex = i;
                            break;
                        }
                    }

                    this.selectedTechnique = techniques[selectedIndex];
                }

                //
                // Remove previous render output
                // 
                if (lastFrameResult != null)
                {
                    // The previous frame's output is released only now, so a consumer of Output
                    // keeps a valid texture until the next enabled frame starts.
                    lastFrameResult.Unlock();
                    lastFrameResult = null;
                }

                //
                // Init input
                // 
                this.textureContext.SetInitial(this.textureInput.Value);

                //
                // Resolve initial size
                // 
                int width = 0, height = 0;
                
                // Default Size is used when requested or when there is no input. For example, the
                // default 256 by 256 gives a 256 by 256 start, while a 1920 by 1080 input without
                // Use Default Size gives 1920 by 1080. The int cast truncates fractional sizes.
                if (this.useDefaultSize.Value || this.textureInput.Value == null)
                {
                    width = (int)this.defaultSize.Value.X;
                    height = (int)this.defaultSize.Value.Y;
                }
                else
                {
                    width = this.textureContext.InitialTexture.Size.Width;
                    height = this.textureContext.InitialTexture.Size.Height;
                }

                var initialSize = new Size2(width, height);

                // 
                // Set initial texture size
                // 
                this.textureContext.SetOutputSize(initialSize);


                //
                // Set the full screen triangle shader
                // 
                graphicsContext.SetPipelineState(
                    PipelineState.VSPS(this.triShaders.VS_FullScreenTriangle_Position_UV, null));
                // No vertex layout or buffer is bound; the three vertices of each draw come from
                // the full-screen triangle vertex shader alone.
                graphicsContext.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.TriangleList);

                ResourcePoolEntry<
                    RenderTargetWithReadView,
                    RenderTargetDesc> outputPass = null;

                var passes = selectedTechnique.Passes;
                for (int i=0; i < passes.Length; i++)
                {
                    var passInfo = passes[i];
                    textureContext.PassIndex = i;
                    {
                        // A RepeatCount of zero or less still runs the pass once.
                        int rptCount = passInfo.RepeatCount > 0 ? passInfo.RepeatCount : 1;

                        for (int g = 0; g< rptCount; g++)
                        {
                            this.textureContext.RepeatIndex = g;
                            bool lastPass = false;

                            // Example: with 3 passes where the last repeats 4 times, only i = 2, g
                            // = 3 counts as last. With a RepeatCount of 0 or 1, the single run is
                            // last when i is the final index. A repeated pass that isn't the final
                            // pass never counts as last.
                            if (passInfo.RepeatCount > 1)
                            {
                                lastPass = i == passes.Length - 1 && g == passInfo.RepeatCount - 1;
                            }
                            else
                            {
                                lastPass = i == (passes.Length - 1);
                            }

                            // Sizes chain: each pass or repeat starts from the size the previous
                            // one stored through SetOutputSize, so TextureScale compounds. For
                            // example, a 256 start with scale 2 applied twice gives 128, then 64.
                            // SizeAsInitial resets to the resolved initial size, and the clamp
                            // keeps a 1-pixel side at 1 instead of 0.
                            var outputSize = this.textureContext.OutputSize;

                            if (passInfo.SizeAsInitial)
                            {
                                outputSize = initialSize;
                            }
                            else if (passInfo.TextureScale.HasValue)
                            {
                                outputSize.Width = (int)(outputSize.Width / passInfo.TextureScale.Value.X);
                                outputSize.Height = (int)(outputSize.Height / passInfo.TextureScale.Value.Y);

                                outputSize.Width = Math.Max(1, outputSize.Width);
                                outputSize.Height = Math.Max(1, outputSize.Height);
                            }

                            //
                            // Lock render target
                            // 
                            var targetDesc = new RenderTargetDesc()
                            {
                                Format = (passInfo.TextureFormat == Format.Unknown) ? textureContext.PreviousTextureFormat : passInfo.TextureFormat,
                                MipChain = lastPass && applyMipsOnLastPass.Value || passInfo.ApplyMips,
                                Size = outputSize,
                                IsComputeVisible = true,
                            };

                            // Format precedence: the Format pin when Use Format is on, else the
                            // pass's own format, else the previous texture's format when the pass
                            // leaves it Unknown. Since && binds tighter than ||, mips are built
                            // when the pass asks for them, or on the last pass when Mips On Last
                            // Pass is set.
                            if (this.format_override.Value)
                            {
                                targetDesc.Format = this.format.Value;
                            }

                            // Each locked target is handed below either to lastFrameResult or to
                            // intermediateTargets, so nothing locked here is left untracked.
                            outputPass = this.graphicsDevice.ResourceCache.LockRenderTarget(targetDesc);

                            this.textureContext.SetOutputSize(outputSize);
                            

                            if (lastPass)
                            {
                                this.lastFrameResult = outputPass;
                            }
                            else
                            {
                                this.intermediateTargets.Add(outputPass);
                            }

                            //
                            // Set the render target
                            // 
                            if ((passInfo.IsCompute == false))
                            {
                                // Pixel passes render into the target's frame buffer; compute
                                // passes skip this and bind the target's unordered view further
                                // down instead.
                                graphicsContext.PushFrameBuffer(outputPass.Resource.FrameBuffer);
                            }


                            //
                            // Apply standard unit properties
                            // 
                            for (int m = 0; m < this.effectPinActions.Count; m++)
                            {
                                // These actions run after the new output size is set but before
                                // SetLastTexture, so context actions still see the previous pass's
                                // result as the last texture.
                                var action = this.effectPinActions[m];
                                action();
                            }

                            for (int b = 0; b < this.contextActions.Count; b++)
                            {
                                var action = this.contextActions[b];
                                action(this.textureContext);
                            }

                            //
                            // Set the pipeline state
                            // 
                            passInfo.Apply(graphicsContext);

                            if ((passInfo.IsCompute == false))
                            {
                                // Three points form one full-screen triangle; PopFrameBuffer must
                                // pair with the push above so the caller's render target is
                                // restored.
                                graphicsContext.DrawPoints(3, 0);

                                //
                                // Restore the previous render target
                                // 
                                graphicsContext.PopFrameBuffer();
                            }
                            else
                            {
                                // The target is bound as a compute write view at slot 0 and
                                // detached right after the dispatch, since Direct3D 11 can't bind
                                // it as an input to a later pass while it is still bound as a
                                // write view.
                                graphicsContext.ResourceBindings.AttachComputeTextureWriteView(
                                    outputPass.Resource.UnorderedView, 0
                                    );
                                
                                // The thread-group count is derived from the target's size and the
                                // pass's group size.
                                graphicsContext.DispatchXY(
                                    outputPass.Resource.ReadView.Size, 
                                    passInfo.groupSize
                                    );

                                graphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
                            }

                            //
                            // Build mips
                            // 
                            if (targetDesc.MipChain)
                            {
                                graphicsContext.BuildMipChain(
                                    outputPass.Resource.ReadView
                                    );
                            }
                            
                            // The texture written here becomes the previous texture for the next
                            // pass or repeat.
                            this.textureContext.SetLastTexture(outputPass.Resource.ReadView);
                        }
                    }
                }

                //
                // Unlock unneccesary resources
                // 
                for (int i = 0; i < intermediateTargets.Count; i++)
                {
                    // Intermediate targets go back to the cache only after every pass has run,
                    // because later passes may still read them.
                    intermediateTargets[i].Unlock();
                }

                intermediateTargets.Clear();


                //
                // Set output
                // 
                this.textureOutput.Value = outputPass.Resource.ReadView;
            }
            else
            {
                //
                // Preserve if disabled
                // 
                if (this.preserveIfDisabled.Value)
                {
                    // Preserving republishes the last enabled result, or null if no frame has been
                    // rendered yet, without running any pass.
                    if (this.lastFrameResult != null)
                    {
                        this.textureOutput.Value = this.lastFrameResult.Resource.ReadView;
                    }
                    else
                    {
                        this.textureOutput.Value = null;
                    }
                }
                else
                {
                    //
                    // Remove if disabled
                    // 

                    if (this.lastFrameResult != null)
                    {
                        // Without preservation, the held result is released and the input texture
                        // passes through unchanged.
                        this.lastFrameResult.Unlock();
                        this.lastFrameResult = null;
                    }

                    this.textureOutput.Value = this.textureInput.Value;
                }
            }

        }

        /// <summary>
        /// Unlocks every target still held, then releases the effect and hands the full-screen
        /// triangle shaders back to their factory.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < intermediateTargets.Count; i++)
            {
                intermediateTargets[i].Unlock();
            }

            intermediateTargets.Clear();

            if (this.lastFrameResult != null)
            {
                this.lastFrameResult.Unlock();
                this.lastFrameResult = null;
            }

            SeldaVik.Core.Utilities.SafeDispose(ref this.effect);

            graphicsDevice.ShaderCollectionFactory.Release(triShaders);

        }
    }

    /// <summary>
    /// Wraps one technique's passes once at construction; Name reads through to the underlying
    /// technique on each call.
    /// </summary>
    public sealed class TextureShaderTechniqueInfo
    {
        EffectTechnique technique;
        TextureShaderPassInfo[] passes;

        public TextureShaderTechniqueInfo(EffectTechnique technique)
        {
            this.technique = technique;
            this.passes = new TextureShaderPassInfo[technique.PassCount];

            for (int i = 0; i < technique.PassCount; i++)
            {
                passes[i] = new TextureShaderPassInfo(technique.GetPassByIndex(i));
            }

        }

        public string Name => technique.Name;
        public TextureShaderPassInfo[] Passes => passes;
    }


}

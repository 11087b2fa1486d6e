/*
 * Applies one pixel-shader effect, picked by index from a connected function library, to an input
 * texture. When a library source connects or reports a change, each function in its module is
 * spliced into a fixed shader graph built from the base EffectLinkGraph library and linked into a
 * pixel shader. Evaluate then draws a full-screen triangle with the chosen shader into a pooled
 * render target sized like the input, passing strength and amount through a constant buffer. When
 * the node is disabled, has no shaders, or has no input, the input texture is passed straight
 * through.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core;
using SeldaVik.Core.DX11.ShaderGraph;
using SeldaVik.Core.DX11.ShaderGraph.Layouts;
using SeldaVik.Core.Graphics;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;
using System;
using System.Collections.Generic;

namespace SeldaVik.Nodes.RootPatch
{
    [RootPatchNode(Name = "EffectLibrary", Category = "DX11", SubCategory = "Texture", AlwaysRun = false, SystemName = "flt.root.dx11.effectLibrary", Tags = new string[] { "Rounting" }, Help = "")]
    [Content("Texture", ContentAttributeType.Texture)]
    public class EffectLibraryNode : IRootNodeInstance
    {
        private RenderDevice renderDevice;
        private FeralTic.DX11.RenderContext renderContext;
        private Direct3D11GraphicsDevice graphicsDevice;
        private IRootNodeContainer container;
        private IShaderByteCodeBuilder builder;
        private IEventSinkPin<IFunctionLibrarySource> librarySourcePin;

        ///-input-
        private IDataSink<IDxTexture2D> input;
        private IDataSink<bool> enabled;
        private IDataSink<int> index;
        private IDataSink<float> amount;
        private IDataSink<float> strength;
        private IDataSource<IDxTexture2D> output;

        private IFunctionLibrarySource librarySource;
        // Compiled base library that supplies GetEffectStrength, FetchTexture and ApplyAmount plus
        // the texture and sampler bindings; it is parsed again from these bytes on every rebuild.
        private byte[] libraryModuleBase;
        // Holds a Vector2 of (strength, amount) that is written on each Evaluate and bound to
        // pixel constant buffer slot 0.
        private DynamicConstantBuffer cbSettings;

        public IDxTexture2D Texture => this.output.Value;

        // Render target locked from the pool in the last Evaluate; it stays locked while Output
        // exposes it and is released at the start of the next Evaluate.
        private ResourcePoolEntry<DX11RenderTarget2D> renderTarget;
        // Linked shaders in library-function order; because failed compiles are skipped, a list
        // position can differ from the function's index in the module.
        private List<PixelShader> pixelShaders = new List<PixelShader>();

        public EffectLibraryNode(Direct3D11GraphicsDevice graphicsDevice, RenderDevice renderDevice, FeralTic.DX11.RenderContext renderContext, IShaderByteCodeBuilder builder)
        {
            this.graphicsDevice = graphicsDevice;
            this.renderContext = renderContext;
            this.renderDevice = renderDevice;
            this.builder = builder;
            var code = builder.GetByteCode(new Core.Graphics.ShaderDescriptor("/fx/mixmachine/EffectLinkGraph.fx", ShaderByteCodeType.Library, ""));
            this.libraryModuleBase = code.Data;
            this.cbSettings = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();

        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            // Enabled defaults to true, so the effect renders as soon as a shader and an input
            // exist.
            this.enabled = container.CreateDataSink<bool>("Enabled", true);
            this.index = container.CreateDataSink<int>("Index");
            this.input = container.CreateDataSink<IDxTexture2D>("Input Texture");
            this.amount = container.CreateDataSink<float>("Amount");
            this.strength = container.CreateDataSink<float>("Strength");
            this.output = container.CreateDataSource<IDxTexture2D>("Output");
            this.librarySourcePin = container.CreateEventSink<IFunctionLibrarySource>("Library Source");
            // Shader building is driven by this connection; nothing is compiled until a library
            // source connects.
            this.librarySourcePin.OnConnect += LibrarySourcePin_OnConnect;
            this.librarySourcePin.OnDisconnect += LibrarySourcePin_OnDisconnect;

        }
        private void LibrarySourcePin_OnConnect(IFunctionLibrarySource state)
        {
            this.librarySource = state;
            this.librarySource.LibraryChanged += LibrarySource_LibraryChanged;
            // Runs the rebuild at once, so a source that already holds a module gets shaders
            // without waiting for its next change event.
            this.LibrarySource_LibraryChanged(this, EventArgs.Empty);
        }
        private void LibrarySource_LibraryChanged(object sender, EventArgs e)
        {
            // A null module leaves the current shader list untouched instead of clearing it.
            if (this.librarySource.Module != null)
            {
                // The connected library is parsed here only to count its functions; TryCompile
                // parses it again for each function.
                using (var modBase = LibraryModuleWithReflection.FromByteCode(this.libraryModuleBase))
                using (var library = LibraryModuleWithReflection.FromByteCode(this.librarySource.Module))
                {
                    // Old shaders are disposed before the list is cleared, so each rebuild
                    // releases the previous set.
                    for (int i = 0; i < this.pixelShaders.Count; i++) this.pixelShaders[i]?.Dispose();
                    this.pixelShaders.Clear();
                    // One effect for each function of the connected library; a failed compile just
                    // skips that slot.
                    for (int i = 0; i < library.ReflectionData.Functions.Length; i++)
                    {
                        if (TryCompile(modBase, i, out var ps))
                        {
                            this.pixelShaders.Add(ps);
                        }
                    }
                }
            }
        }

        // Links a pixel shader for the function at index. The base library's FetchTexture reads
        // the input texture, its colour feeds the library function, and ApplyAmount combines that
        // result with the original colour before the output colour is written. Any exception
        // during parsing, graph building or linking returns false with ps set to null.
        private bool TryCompile(LibraryModuleWithReflection modBase, int index,out PixelShader ps)
        {
            try
            {
                using (var mod = LibraryModuleWithReflection.FromByteCode(this.librarySource.Module))
                {
                    var func = mod.ReflectionData.Functions[index];
                    var functionName = func.Description.Name;

                    var shNode0 = new ShaderNode(new PositionUVInputLayoutFactory());
                    var shNode1 = new ShaderNode(new PixelShaderColor4OutputLayoutFactory());
                    // GetEffectStrength is wired in only when the library function takes a second
                    // parameter.
                    var shNode2 = new ShaderNode(new ShaderFunction(modBase.Library, "GetEffectStrength"));
                    var shNode3 = new ShaderNode(new ShaderFunction(modBase.Library, "FetchTexture"));
                    var shNode4 = new ShaderNode(new ShaderFunction(modBase.Library, "ApplyAmount"));
                    var shNode5 = new ShaderNode(new ShaderFunction(mod.Library, functionName));


                    // Both bindings come from the base library: shader resource view slot 0 and
                    // sampler slot 0, which match the input texture bound at slot 0 in Evaluate.
                    var bdg0 = new LibraryModuleBinding(modBase.Library, LibraryModuleBindingType.ShaderResourceView, 0, 0, 0);
                    var bdg1 = new LibraryModuleBinding(modBase.Library, LibraryModuleBindingType.Sampler, 0, 0, 0);

                    var graph = new ShaderGraphBuilder(shNode0, shNode1);
                    // The first output of the position/UV layout node feeds FetchTexture's first
                    // parameter.
                    var l0 = new ShaderLink(ShaderOutputValue.Create<Vector4>(shNode0, 0), ShaderInputValue.Create<Vector4>(shNode3, 0));
                    var l1 = new ShaderLink(ShaderOutputValue.CreateReturnValue<Vector4>(shNode3), ShaderInputValue.Create<Vector4>(shNode5, 0));
                    var l2 = new ShaderLink(ShaderOutputValue.CreateReturnValue<Vector4>(shNode5), ShaderInputValue.Create<Vector4>(shNode4, 0));
                    // FetchTexture's result is used twice: as the effect's input and as
                    // ApplyAmount's second argument.
                    var l3 = new ShaderLink(ShaderOutputValue.CreateReturnValue<Vector4>(shNode3), ShaderInputValue.Create<Vector4>(shNode4, 1));
                    var l4 = new ShaderLink(ShaderOutputValue.CreateReturnValue<Vector4>(shNode4), ShaderInputValue.Create<Vector4>(shNode1, 0));

                    graph.AppendLinks(l0);

                    // Example: a function f(color, strength) has two parameters, so its second
                    // parameter receives GetEffectStrength's float; a function f(color) gets no
                    // such link.
                    if (func.Parameters.Length > 1)
                    {
                        var l5 = new ShaderLink(ShaderOutputValue.CreateReturnValue<float>(shNode2), ShaderInputValue.Create<float>(shNode5, 1));
                        graph.AppendLink(l5);
                    }

                    graph.AppendLinks(l1, l2, l3, l4);

                    using (var result = graph.BuildGraph())
                    {
                        var hlsl = result.LinkingGraph.GenerateHlsl();
                        // The graph is linked with the two bindings on renderDevice; the bytecode
                        // output is not kept.
                        ps = ShaderLinker.BuildPixelShader(result, new LibraryModuleBinding[] { bdg0, bdg1 }, this.renderDevice, out var bytecode);
                        return true;
                    }
                }

            }
            catch(Exception ex)
            {
                ps = null;
                return false;
            }
        }
        private void LibrarySourcePin_OnDisconnect(IFunctionLibrarySource state)
        {
            // Only the event subscription is dropped; the shaders built so far stay in the list
            // and Evaluate keeps using them.
            this.librarySource.LibraryChanged -= LibrarySource_LibraryChanged;
            this.librarySource = null;
        }

        public void Evaluate()
        {
            // Releases the previous frame's target before a new one may be locked.
            if (this.renderTarget != null)
            {
                this.renderTarget.UnLock();
                this.renderTarget = null;
            }
            if (this.enabled.Value && this.pixelShaders.Count > 0 && input.Value != null)
            {
                // Size and format follow the input, so the output matches the input texture.
                this.renderTarget = this.renderDevice.ResourcePool.LockRenderTarget(input.Value.Width, input.Value.Height, input.Value.Format, false, 1);
                this.renderContext.RenderTargetStack.Push(this.renderTarget.Element);
                // The Index pin is mapped into the range of built shaders by the shared utility
                // before it is used as a list index.
                var ind = SeldaVik.Core.Utilities.InfiniteModIndexer(index.Value, this.pixelShaders.Count);
                // Pipeline stages are cleared before the full-triangle vertex shader is applied,
                // so this pass starts from a cleared pipeline state.
                this.renderContext.ClearPipelineStages();
                renderDevice.Primitives.ApplyFullTriVS(this.renderContext);
                this.renderContext.Context.PixelShader.Set(this.pixelShaders[ind]);
                this.renderContext.Context.PixelShader.SetShaderResource(0, this.input.Value.ShaderView);
                // Example: Strength 0.5 and Amount 1 write (0.5, 1) into the buffer, with X as
                // strength and Y as amount.
                var value = new Vector2(strength.Value, amount.Value);
                this.graphicsDevice.GraphicsContext.WriteConstantBuffer(this.cbSettings, ref value);
                this.graphicsDevice.GraphicsContext.ResourceBindings.AttachConstantBuffer(this.cbSettings, 0, ResourceBindingStageFlags.Pixel);
                // Three vertices with the full-triangle vertex shader draw a single triangle that
                // covers the whole target.
                renderContext.Context.Draw(3, 0);
                this.renderContext.RenderTargetStack.Pop();
                // Output points at the pooled texture, which stays valid until the next Evaluate
                // unlocks it.
                this.output.Value = this.renderTarget.Element;
            }
            else
            {
                // Pass-through case: the node is disabled, no shaders are built, or there is no
                // input, in which case the output is null.
                this.output.Value = this.input.Value;
            }
        }
    }
}

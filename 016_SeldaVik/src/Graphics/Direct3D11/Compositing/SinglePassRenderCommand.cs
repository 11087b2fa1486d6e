/*
 * Graphics command that renders one full-screen triangle pass into a texture it owns and exposes
 * the result through ReadView. Callers set the pipeline state, an optional render state, the clear
 * color and the resource table entries, then call SetOutputProperties to create or resize the
 * target before Execute. Execute runs registered callbacks, binds pipeline, frame buffer and
 * resource table, draws three vertices, unbinds, and builds the mip chain when mips were
 * requested. The resource table is built once in the constructor and disposed with the command.
 */
using System;
using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D;
using SharpDX.Mathematics.Interop;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using Rendertarget2dExtensionMethods = SeldaVik.Graphics.Direct3D11.Rendertarget2dExtensionMethods;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using System.Collections.Generic;
using Utilities = SeldaVik.Core.Utilities;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public class SinglePassRenderCommand : IGraphicsCommand, IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private string name;

        private Texture2dRenderView renderView;

        private Texture2dReadView readView;

        private FrameBufferView frameBuffer;


        private RenderState defaultRenderState;

        private PipelineState pipelineState;
        private RenderState customRenderState;

        private Color4? clearColor;

        /// <summary>
        /// Defaults to R8G8B8A8_UNorm and, together with generateMips, records how the current
        /// target was made, so SetOutputProperties can tell when it must be rebuilt.
        /// </summary>
        private Format outputFormat = Format.R8G8B8A8_UNorm;

        private bool generateMips;

        private ResourceBindingTable resourceTable;

        /// <summary>
        /// Run in the order added at the start of every Execute; this class offers no way to remove
        /// them.
        /// </summary>
        private List<Action<Direct3D11GraphicsContext>> callbacks = new List<Action<Direct3D11GraphicsContext>>();

        public void AddCallback(Action<Direct3D11GraphicsContext> callback)
        {
            callbacks.Add(callback);
        }

        public SinglePassRenderCommand(Direct3D11GraphicsDevice graphicsDevice, ResourceBindingTableBuilder resourceTableBuilder, string name)
        {
            this.graphicsDevice = graphicsDevice;
            this.name = name;
            this.defaultRenderState = graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.Solid2d);
            this.resourceTable = resourceTableBuilder.Build();
        }

        /// <summary>
        /// Both setters only store the state that Execute binds next; the ref overload differs only
        /// in how the argument is passed.
        /// </summary>
        public void SetPipelineStateRef(ref PipelineState pipelineState)
        {
            this.pipelineState = pipelineState;
        }
        public void SetPipelineState(PipelineState pipelineState)
        {
            this.pipelineState = pipelineState;
        }

        public void SetRenderState(RenderState renderState)
        {
            this.customRenderState = renderState;
        }

        public Color4? ClearColor
        {
            set
            {
                clearColor = value;
            }
        }

        /// <summary>
        /// Returned by reference so callers update the very field that Execute attaches and
        /// detaches.
        /// </summary>
        public ref ResourceBindingTable ResourceTable => ref resourceTable;

        public Texture2dReadView ReadView
        {
            get { return readView; }
        }

        public void SetOutputProperties(Size2 outputSize, bool generateMips, Format outputFormat = Format.R8G8B8A8_UNorm)
        {
            if (renderView != null)
            {
                // Any change of size, mip flag or format discards both views; for example
                // switching generateMips from false to true at the same 256x256 size still
                // rebuilds the target.
                if (outputSize != renderView.Size || generateMips != this.generateMips || outputFormat != this.outputFormat)
                {
                    renderView.Dispose();
                    readView.Dispose();
                    readView = null;
                    renderView = null;
                }
            }

            if (renderView == null)
            {
                // Stored only on rebuild, so they describe the texture currently held.
                this.generateMips = generateMips;
                this.outputFormat = outputFormat;

                if (this.generateMips)
                {
                    // A full mip chain is created for BuildMipChain in Execute; otherwise a single
                    // level is created.
                    using (var rt = RenderTarget2d.WithFullMip(graphicsDevice, outputSize, outputFormat, false))
                    {
                        this.readView = rt.AcquireReadView();
                        this.renderView = rt.AcquireRenderView();
                        this.frameBuffer = new FrameBufferView(renderView);
                    }
                }
                else
                {
                    using (var rt = RenderTarget2d.SingleMip(graphicsDevice, outputSize, outputFormat, false))
                    {
                        this.readView = rt.AcquireReadView();
                        this.renderView = rt.AcquireRenderView();
                        this.frameBuffer = new FrameBufferView(renderView);
                    }
                }
            }
        }

        public string Name
        {
            get => name;
            set => name = value;
        }

        public void Execute(Direct3D11GraphicsContext graphicsContext)
        {
            // Callbacks see the context before this pass sets its pipeline state, frame buffer or
            // bindings.
            for (int i = 0; i < callbacks.Count; i++) callbacks[i].Invoke(graphicsContext);

            graphicsContext.SetPipelineState(pipelineState);
            graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);
            graphicsContext.PushFrameBuffer(frameBuffer);

            // Attached after the frame buffer is pushed and detached right after the draw, so the
            // table's bindings are in place only for this pass.
            graphicsContext.ResourceBindings.AttachTable(ref resourceTable);

            if (clearColor != null)
            {
                graphicsContext.ClearRenderTarget(renderView, clearColor.Value);
            }

            if (customRenderState != null)
            {
                graphicsContext.PushState(customRenderState);
            }
            else
            {
                graphicsContext.PushState(defaultRenderState);
            }

            graphicsContext.DrawPoints(3, 0);

            graphicsContext.ResourceBindings.DetachTable(ref resourceTable);
            graphicsContext.PopFrameBuffer();
            graphicsContext.PopState();

            // The mip chain is built from the freshly drawn top level once the frame buffer has
            // been popped.
            if (generateMips)
            {
                graphicsContext.BuildMipChain(readView);
            }
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref readView);
            Utilities.SafeDispose(ref renderView);
            // The table built in the constructor belongs to this command and is disposed here
            // along with the two views.
            this.resourceTable.Dispose();
        }
    }
}

// Stand-in for FeralTic's RenderTargetStack (the FeralTic DX11 layer, see README.md): the render
// targets, depth buffer and viewport a context draws into, pushed and popped in nesting order;
// the top is set on the output merger and the rasterizer when pushed, popped or applied.
using System.Collections.Generic;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;

namespace FeralTic.DX11
{
    public class RenderTargetStack
    {
        private class Entry
        {
            public DepthStencilView Depth;
            public RenderTargetView[] Targets;
            public RawViewportF Viewport;
        }

        private readonly RenderContext context;
        private readonly Stack<Entry> stack = new Stack<Entry>();

        public RenderTargetStack(RenderContext context)
        {
            this.context = context;
        }

        public void Push(params IDxRenderTarget[] targets)
        {
            Push(null, false, targets);
        }

        /// <summary>A read-only depth buffer is only tested; the viewport is the first target's (or the depth buffer's) size.</summary>
        public void Push(IDxDepthStencil depth, bool readOnly, params IDxRenderTarget[] targets)
        {
            targets = targets ?? new IDxRenderTarget[0];
            var views = new RenderTargetView[targets.Length];
            for (var i = 0; i < targets.Length; i++)
                views[i] = targets[i].RenderView;
            var viewport = new RawViewportF { MinDepth = 0, MaxDepth = 1 };
            if (targets.Length > 0)
            {
                viewport.Width = targets[0].Width;
                viewport.Height = targets[0].Height;
            }
            else if (depth != null)
            {
                var texture = depth.DepthView.Resource as Texture2D;
                if (texture != null)
                {
                    viewport.Width = texture.Description.Width;
                    viewport.Height = texture.Description.Height;
                }
            }
            stack.Push(new Entry
            {
                Depth = depth == null ? null : readOnly ? depth.ReadOnlyView : depth.DepthView,
                Targets = views,
                Viewport = viewport
            });
            Apply();
        }

        /// <summary>The top's targets again, with another viewport.</summary>
        public void PushViewport(RawViewportF viewport)
        {
            var top = stack.Count > 0 ? stack.Peek() : new Entry { Targets = new RenderTargetView[0] };
            stack.Push(new Entry { Depth = top.Depth, Targets = top.Targets, Viewport = viewport });
            Apply();
        }

        /// <summary>Pops what PushViewport pushed.</summary>
        public void PopViewport()
        {
            Pop();
        }

        public void Pop()
        {
            stack.Pop();
            Apply();
        }

        /// <summary>Sets the top on the device context; an empty stack unbinds every target.</summary>
        public void Apply()
        {
            var deviceContext = context.Context;
            if (stack.Count == 0)
            {
                deviceContext.OutputMerger.SetTargets((DepthStencilView)null, new RenderTargetView[0]);
                return;
            }
            var top = stack.Peek();
            deviceContext.OutputMerger.SetTargets(top.Depth, top.Targets);
            deviceContext.Rasterizer.SetViewport(top.Viewport);
        }
    }
}

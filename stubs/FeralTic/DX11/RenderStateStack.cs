// Stand-in for FeralTic's RenderStateStack (the FeralTic DX11 layer, see README.md): the render
// states a context draws with, pushed and popped in nesting order; the top is set on the device
// context when pushed or popped.
using System.Collections.Generic;

namespace FeralTic.DX11
{
    public class RenderStateStack
    {
        private readonly RenderContext context;
        private readonly Stack<RenderState> stack = new Stack<RenderState>();

        public RenderStateStack(RenderContext context)
        {
            this.context = context;
        }


        public void Push(RenderState state)
        {
            stack.Push(state);
            Apply();
        }

        public void PushDefault()
        {
            Push(new RenderState());
        }

        public void Pop()
        {
            stack.Pop();
            Apply();
        }

        private void Apply()
        {
            var state = stack.Count > 0 ? stack.Peek() : new RenderState();
            var deviceContext = context.Context;
            deviceContext.OutputMerger.SetBlendState(state.Blend);
            deviceContext.OutputMerger.SetDepthStencilState(state.DepthStencil, state.DepthStencilReference);
            deviceContext.Rasterizer.State = state.Rasterizer;
        }
    }
}

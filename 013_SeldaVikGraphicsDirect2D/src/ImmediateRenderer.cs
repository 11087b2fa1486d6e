using System;
using System.Collections.Generic;
using SeldaVik.Core.Maths;
using SharpDX;
using SharpDX.Direct2D1;

namespace SeldaVik.Graphics.Direct2D
{
    /// <summary>
    /// Runs render items straight on a Direct2D device context, between Begin and End. Render
    /// items push and pop transforms and slice ranges; each push needs its matching pop.
    /// </summary>
    public class ImmediateRenderer
    {
        private readonly Direct2DRenderContext renderContext;
        private readonly Stack<Matrix3x2> transforms = new Stack<Matrix3x2>();
        private readonly Stack<Range<int>> ranges = new Stack<Range<int>>();

        public ImmediateRenderer(Direct2DRenderContext renderContext)
        {
            if (renderContext == null)
            {
                throw new ArgumentNullException("renderContext");
            }
            this.renderContext = renderContext;
        }

        public SharpDX.Direct2D1.DeviceContext RenderTarget
        {
            get { return this.renderContext.DeviceContext; }
        }

        /// <summary>
        /// Targets the bitmap and starts drawing from the identity transform, with no range.
        /// </summary>
        public void Begin(SharpDX.Direct2D1.Image target)
        {
            this.transforms.Clear();
            this.ranges.Clear();
            this.RenderTarget.Target = target;
            this.RenderTarget.Transform = Matrix3x2.Identity;
            this.RenderTarget.BeginDraw();
        }

        public void End()
        {
            this.RenderTarget.EndDraw();
            this.RenderTarget.Target = null;
        }

        /// <summary>
        /// A new brush from the factory, for the caller to dispose.
        /// </summary>
        public Brush AcquireBrush(BrushFactoryDelegate brushFactory)
        {
            return brushFactory(this);
        }

        public void PushTransform(Matrix3x2 transform, TransformMode mode)
        {
            Matrix3x2 current = this.RenderTarget.Transform;
            this.transforms.Push(current);
            switch (mode)
            {
                case TransformMode.PostAbsolute:
                    transform = transform * current;
                    break;
                case TransformMode.PreAbsolute:
                    transform = current * transform;
                    break;
            }
            this.RenderTarget.Transform = transform;
        }

        public void PopTransform()
        {
            this.RenderTarget.Transform = this.transforms.Pop();
        }

        /// <summary>
        /// Narrows the slices that RenderAll draws to [MinimumValue, MaximumValue), until the pop.
        /// </summary>
        public void PushRange(Range<int> range)
        {
            this.ranges.Push(range);
        }

        public void PopRange()
        {
            this.ranges.Pop();
        }

        internal bool TryGetRange(out Range<int> range)
        {
            range = this.ranges.Count > 0 ? this.ranges.Peek() : default(Range<int>);
            return this.ranges.Count > 0;
        }
    }
}

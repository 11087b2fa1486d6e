/*
 * Render object that passes Update, Render and AfterRender to every render object on its children
 * pin, and can limit Render to a scissor rectangle. The rectangle comes from four parameters given
 * as fractions of the render target, scaled by TargetWidth and TargetHeight. AssignContainer
 * creates the parameters and pins and places the node itself on its parent pin, so it can be
 * attached as a child elsewhere.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Graph.Interface;
using System;

namespace SeldaVik.Nodes.DX11
{
    [SceneGraphNode(Name = "Scissor", Category = "RenderObjects", SubCategory = "", SystemName = "flt.dx11.sg.scissor")]
    public class ScissorNode : ISceneGraphNodeInstance, IRenderObject
    {
        protected INodeParameter<bool> enabled;

        INodeParameter<bool> apply;

        INodeParameter<float> minx;
        INodeParameter<float> maxx;
        INodeParameter<float> miny;
        INodeParameter<float> maxy;

        RenderObjectSinkPin childrenpin;
        RenderObjectSourcePin parentpin;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            enabled = container.CreateParameter("Enabled", true);
            apply = container.CreateParameter("Apply", false);
            minx = container.CreateParameter("Min X", 0.0f);
            maxx = container.CreateParameter("Max X", 1.0f);
            miny = container.CreateParameter("Min Y", 0.0f);
            maxy = container.CreateParameter("Max Y", 1.0f);
            childrenpin = container.PinFactory.CreateRenderObjectSink();
            parentpin = container.PinFactory.CreateRenderObjectSource();
            parentpin.Value = this;
        }

        public void Dispose()
        {

        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            foreach (var childitem in childrenpin.Value)
            {
                childitem.Update(this, settings);
            }
        }

        public void Render(IRenderObject parent, SceneGraphSettings settings)
        {
            // Enabled gates only Render; Update and AfterRender still reach the children when it
            // is off.
            if (!enabled.Value)
                return;

            if (apply.Value)
            {
                SharpDX.Rectangle selection = new SharpDX.Rectangle();
                // Example: Min Y 0.25 and Max Y 0.75 on a 1080-pixel target give Top 270 and
                // Bottom 810. Convert.ToInt32 rounds to the nearest integer, with halves going to
                // even.
                selection.Top = Convert.ToInt32(this.miny.Value * settings.TargetHeight);
                selection.Bottom = Convert.ToInt32(this.maxy.Value * settings.TargetHeight);
                selection.Left = Convert.ToInt32(this.minx.Value * settings.TargetWidth);
                selection.Right = Convert.ToInt32(this.maxx.Value * settings.TargetWidth);

                // A single rectangle replaces any scissor rectangles set before. It clips only if
                // the bound rasterizer state has scissor testing enabled.
                settings.RenderContext.Context.Rasterizer.SetScissorRectangles(new SharpDX.Rectangle[] { selection });
            }

            foreach (var childitem in childrenpin.Value)
            {
                childitem.Render(this, settings);
            }

            if (apply.Value)
            {
                // Passing an empty array clears the scissor rectangles once the children have
                // rendered, so the clip does not carry over into later draws.
                settings.RenderContext.Context.Rasterizer.SetScissorRectangles(new SharpDX.Rectangle[] { });
            }
        }

        public void AfterRender(IRenderObject parent, SceneGraphSettings settings)
        {
            foreach (var childitem in childrenpin.Value)
            {
                childitem.AfterRender(this, settings);
            }
        }
    }
}

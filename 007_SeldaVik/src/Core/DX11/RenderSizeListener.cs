/*
 * Follows the render size suggestion that a node's state pin may carry. It registers the
 * suggestion type, caches the state when one connects and clears it on disconnect. GetRenderSize
 * asks the cached suggestion for the given screen and falls back to the caller's default while
 * none is connected. Dispose unsubscribes both handlers.
 */
using SharpDX;
using System;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.API.DX11;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Core.DX11
{
    public class RenderSizeListener : IDisposable
    {
        readonly ISceneGraphNodeContainer container;
        IRenderSizeSuggestion renderSize;

        public RenderSizeListener(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.StatePin.RegisterType<IRenderSizeSuggestion>();
            this.container.StatePin.StateConnected += this.StateConnected;
            this.container.StatePin.StateDisconnected += this.StateDisconnected;
        }

        /// <summary>
        /// With nothing connected, GetRenderSize(0, 1920x1080) returns 1920x1080 as passed in.
        /// </summary>
        public Size2 GetRenderSize(int ScreenIndex, Size2 defaultSize) { return this.renderSize != null ? this.renderSize.GetRenderSize(ScreenIndex) : defaultSize; }

        void StateDisconnected(IEventPinInstance source)
        {
            // Clearing the cache sends later GetRenderSize calls back to the caller's default.
            this.renderSize = null;

        }

        void StateConnected(IEventPinInstance source)
        {
            this.renderSize = container.StatePin.GetState<IRenderSizeSuggestion>();
        }

        public void Dispose()
        {
            this.container.StatePin.StateConnected -= this.StateConnected;
            this.container.StatePin.StateDisconnected -= this.StateDisconnected;
        }
    }
}

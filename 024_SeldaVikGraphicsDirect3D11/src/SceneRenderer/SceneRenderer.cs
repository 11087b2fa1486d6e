/*
 * Dispatches scene rendering to a forward or a deferred renderer, both built in the constructor.
 * PrepareScene and RenderScene each pick one from renderOptions.PrefferedRenderPath. Deferred
 * selects the deferred renderer and any other value selects the forward one. GetTexture forwards
 * to whichever renderer was picked last.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    /// <summary>
    /// Direct3D11 场景渲染程序
    /// </summary>
    public class SceneRenderer : ISceneRenderer, IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        private SceneForwardRenderer forwardRenderer;

        private SceneDefferedRenderer defferedRenderer;

        /// <summary>
        /// Null until PrepareScene or RenderScene has run, so calling GetTexture first throws
        /// NullReferenceException.
        /// </summary>
        private ISceneRenderer currentRenderer;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public SceneRenderer(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice ?? throw new ArgumentNullException(nameof(graphicsDevice));

            this.forwardRenderer = new SceneForwardRenderer(this.graphicsDevice);

            this.defferedRenderer = new SceneDefferedRenderer(graphicsDevice);
        }

        public void PrepareScene(SceneRenderData renderData)
        {
            // Forward is the default; only RenderPath.Deferred switches away from it.
            this.currentRenderer = this.forwardRenderer;

            if (renderData.renderOptions.PrefferedRenderPath == RenderPath.Deferred)
            {
                this.currentRenderer = this.defferedRenderer;
            }

            this.currentRenderer.PrepareScene(renderData);
        }

        /// <summary>
        /// 渲染场景
        /// </summary>
        public Texture2dReadView RenderScene(SceneRenderData renderData)
        {
            // Chosen again here, so RenderScene follows the path in its own renderData even if
            // PrepareScene was given a different one.
            this.currentRenderer = this.forwardRenderer;

            if (renderData.renderOptions.PrefferedRenderPath == RenderPath.Deferred)
            {
                this.currentRenderer = this.defferedRenderer;
            }

            return this.currentRenderer.RenderScene(renderData);
        }

        public Texture2dReadView GetTexture(SceneTextureKind kind)
        {
            return this.currentRenderer.GetTexture(kind);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // currentRenderer only refers to one of these two, so it is not disposed separately.
            Utilities.SafeDispose(ref this.forwardRenderer);

            Utilities.SafeDispose(ref this.defferedRenderer);
        }
    }
}

using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SharpDX;
using System.Collections.Generic;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    /// <summary>
    /// 场景渲染数据
    /// </summary>
    public struct SceneRenderData
    {
        /// <summary>
        /// RenderTargets的大小
        /// </summary>
        public Size2 RenderSize;

        /// <summary>
        /// MSAA的过采样设置
        /// </summary>
        public MsaaSampleCount SampleCount;

        /// <summary>
        /// 渲染选项
        /// </summary>
        public SceneRenderOptions renderOptions;

        /// <summary>
        /// 清除场景的颜色
        /// </summary>
        public Color4 clearColor;

        /// <summary>
        /// 覆盖层的MSAA设置
        /// </summary>
        public MsaaSampleCount overlaySampleCount;

        /// <summary>
        /// 渲染摄像机
        /// </summary>
        public Camera Camera;

        /// <summary>
        /// 不透明层
        /// </summary>
        public Spread<RenderLayerItem> opaqueLayers;

        /// <summary>
        /// 透明遮罩层
        /// </summary>
        public Spread<RenderLayerItem> alphaMaskLayers;

        /// <summary>
        /// 透明层
        /// </summary>
        public Spread<RenderLayerItem> transparentLayers;

        /// <summary>
        /// 覆盖层 
        /// </summary>
        public Spread<RenderLayerItem> overlayLayers;

        /// <summary>
        /// Tells how the overlay layers are positioned.
        /// </summary>
        public RenderSpace overlayLayerRenderSpace;

        /// <summary>
        /// 编辑层
        /// </summary>
        public Spread<RenderLayerItem> editorLayers;

        /// <summary>
        /// 灯光
        /// </summary>
        public IReadOnlyList<Spread<Light>> lights;

        /// <summary>
        /// 环境贴图
        /// </summary>
        public Texture2dReadView environmentMap;

        /// <summary>
        /// 辐照度贴图
        /// </summary>
        public Texture2dReadView irradianceMap;

        /// <summary>
        /// 体积贴图
        /// </summary>
        public Spread<Texture3dReadView> densityVolumes;

        /// <summary>
        /// 光照贴图
        /// </summary>
        public Spread<Texture2dReadView> lightMaps;

        /// <summary>
        /// 后期处理
        /// </summary>
        public IReadOnlyList<ScenePostProcessorDelegate> postProcessors;

        /// <summary>
        /// 编辑层是否有效
        /// </summary>
        public bool IsEditorLayerEnabled =>
            this.renderOptions.DisableEditorLayers == false && this.editorLayers.HasValidElement();
    }
}

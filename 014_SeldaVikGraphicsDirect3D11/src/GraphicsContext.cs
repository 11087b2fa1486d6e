/*
 * Declares a listener interface with paired added and removed callbacks for resources, resource
 * views and shaders. It also declares two rendering delegates that take the graphics context, one
 * of them with an extra settings value.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11.LowLevel;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System.Collections.Concurrent;


namespace SeldaVik.Graphics.Direct3D11
{
    public interface IResourceTrackerListener
    {
        void ResourceAdded(SharpDX.Direct3D11.Resource resource);
        void ResourceRemoved(SharpDX.Direct3D11.Resource resource);

        void ResourceViewAdded(SharpDX.Direct3D11.ResourceView resource);
        void ResourceViewRemoved(SharpDX.Direct3D11.ResourceView resource);

        /// <summary>
        /// Shaders are typed as DeviceChild, the common Direct3D 11 base of shader objects, because
        /// they are neither resources nor views.
        /// </summary>
        void ShaderAdded(SharpDX.Direct3D11.DeviceChild resource);
        void ShaderRemoved(SharpDX.Direct3D11.DeviceChild resource);
    }

    public delegate void RenderFunction(Direct3D11GraphicsContext graphicsContext);
    public delegate void RenderFunction<TSettings>(Direct3D11GraphicsContext graphicsContext, TSettings settings);
}

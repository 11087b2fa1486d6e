using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.Graphics.Interop;
using SeldaVik.DX11;
using SharpDX;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Core.DX11
{
    public static class CameraSettingsExtensionMethods
    {
        public static void Copy(this CameraSettings camera, RenderContext context, ConstantBuffer<CameraConstantBuffer> cameraConstantBuffer)
        {
            var data = new CameraConstantBuffer();
            // Transposed because SharpDX matrices are row-major and HLSL constant buffers pack
            // column-major by default.
            data.View = Matrix.Transpose(camera.View);
            data.Projection = Matrix.Transpose(camera.Projection);
            data.ViewProjection = Matrix.Transpose(camera.ViewProjection);

            // Inverses are computed on the CPU on every Copy, so shaders do not invert per pixel.
            data.InverseView = Matrix.Transpose(Matrix.Invert(camera.View));
            data.InverseProjection = Matrix.Transpose(Matrix.Invert(camera.Projection));
            data.InverseViewProjection = Matrix.Transpose(Matrix.Invert(camera.ViewProjection));

            data.CameraPosition = camera.Position;
            data.NearPlane = camera.Near;
            data.FarPlane = camera.Far;

            cameraConstantBuffer.Update(context.Context, ref data);
        }

        /// <summary>
        /// Slot 13 holds the main camera. Shaders must declare this cbuffer at register b13 in
        /// every stage that reads it.
        /// </summary>
        public static void AttachMainCamera(this ConstantBuffer<CameraConstantBuffer> cameraConstantBuffer, RenderContext context)
        {
            var cbuffer = cameraConstantBuffer.Buffer;
            context.BindConstantBufferToAllStages(cbuffer, 13);
        }

        /// <summary>
        /// Slot 12 holds the active camera, at register b12.
        /// </summary>
        public static void AttachActiveCamera(this ConstantBuffer<CameraConstantBuffer> cameraConstantBuffer, RenderContext context)
        {
            var cbuffer = cameraConstantBuffer.Buffer;
            context.BindConstantBufferToAllStages(cbuffer, 12);
        }

        public static void AttachMainAndActiveCamera(this ConstantBuffer<CameraConstantBuffer> cameraConstantBuffer, RenderContext context)
        {
            // The same buffer fills both slots, so main and active camera read identical data.
            cameraConstantBuffer.AttachActiveCamera(context);
            cameraConstantBuffer.AttachMainCamera(context);
        }
    }
}

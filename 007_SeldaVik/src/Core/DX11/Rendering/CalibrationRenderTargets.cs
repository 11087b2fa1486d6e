namespace SeldaVik.Core.DX11.Rendering
{
	using FeralTic.DX11;
	using FeralTic.DX11.Resources;
	using SharpDX;
	using SharpDX.DXGI;

	/// <summary>
	/// The color target and depth buffer a calibration render draws into, taken from the device's
	/// resource pool for one frame between Lock and Unlock.
	/// </summary>
	public class CalibrationRenderTargets
	{
		private readonly RenderDevice device;
		private DX11DepthStencil depth;

		public CalibrationRenderTargets(RenderDevice device)
		{
			this.device = device;
		}

		public DX11RenderTarget2D RenderTarget { get; private set; }

		public void Lock(int width, int height)
		{
			RenderTarget = device.ResourcePool.LockRenderTarget(width, height, Format.R8G8B8A8_UNorm).Element;
			depth = device.ResourcePool.LockDepth(width, height, new SampleDescription(1, 0), eDepthFormat.D32_Float).Element;
		}

		/// <summary>
		/// Pushes the locked targets, cleared; the caller pops them.
		/// </summary>
		public void BindForEditor(RenderContext context)
		{
			context.RenderTargetStack.Push(depth, false, RenderTarget);
			RenderTarget.Clear(context, Color.Black);
			depth.Clear(context);
		}

		public void Unlock()
		{
			if (RenderTarget != null)
			{
				device.ResourcePool.Unlock(RenderTarget);
				device.ResourcePool.Unlock(depth);
				RenderTarget = null;
				depth = null;
			}
		}
	}
}

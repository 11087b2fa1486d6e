/*
 * Keeps a CPU array of colors mirrored in a dynamic GPU structured buffer and uploads only when
 * something changed since the last Copy. SetColorCount must run before SetColor or Copy, because
 * it creates both the array and the buffer.
 */
namespace SeldaVik.Core.DX11.Rendering
{
	using FeralTic.DX11;
	using FeralTic.DX11.Resources;
	using SharpDX;
	using SharpDX.Direct3D11;
	using System;
	
	public class ColorPalette:IDisposable, IColorPalette
	{
		private readonly FeralTic.DX11.RenderDevice device;
		private DX11StructuredBuffer buffer;
		private bool dirty;
		private Color4[] colors;
		public ColorPalette(FeralTic.DX11.RenderDevice device)
		{
			this.device = device;
		}
		public DX11StructuredBuffer Buffer
		{
			get { return buffer; }
		}
		public void SetColorCount(int count)
		{
			if (this.buffer != null)
			{
				// An unchanged count keeps the buffer and the current colors; a new count
				// recreates both and loses the old colors.
				if (this.buffer.ElementCount != count)
				{
					this.buffer.Dispose();
					this.buffer = null;
				}
			}
			
			if (this.buffer == null)
			{
				// Elements are declared as Vector4 while Copy writes Color4; both are four floats,
				// 16 bytes.
				this.buffer = DX11StructuredBuffer.CreateDynamic<Vector4>(this.device, count);
				this.colors = new Color4[count];
			}
			this.dirty = true;
		}
		public void SetColor(int index, Color4 color)
		{
			this.colors[index] = color;
			this.dirty = true;
		}
		public void Copy(RenderContext context)
		{
			// Skips the upload when no setter ran since the last Copy.
			if (!this.dirty)
				return;
			this.buffer.WriteData<Color4>(context, this.colors);
			this.dirty = false;
		}
		public void Dispose()
		{
			if (this.buffer != null)
			{
				this.buffer.Dispose();
				this.buffer = null;
			}
		}
	}
}

/*
 * Mirrors a CPU Spread into a dynamic structured buffer. SetSpread only stores the reference, and
 * Update copies its slices to the GPU, growing the buffer when the spread outgrows it.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11.Particles {
	public class SpreadDynamicBuffer<TStruct> : IDisposable where TStruct : struct {
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		private Spread<TStruct> spread;
		private DynamicStructuredBuffer buffer;
		private StructuredBufferReadView readView;

		public StructuredBufferReadView ReadView {
			get { return readView; }
		}
		public Spread<TStruct> InnerSpread {
			get { return spread; }
		}

		public SpreadDynamicBuffer(Direct3D11GraphicsDevice graphicsDevice, int initialCount = 32) {
			this.graphicsDevice = graphicsDevice;
			this.buffer = graphicsDevice.ResourceFactory.CreateDynamicStructuredBuffer<TStruct>(initialCount);
			this.readView = buffer.AcquireReadView();
		}

		public void SetSpread(Spread<TStruct> spread) {
			this.spread = spread;
		}

		public int ElementCount {
			get { return spread == null ? 0 : spread.SliceCount; }
		}

		/// <summary>
		/// The buffer only grows: at 32 elements, a 40-slice spread recreates it with 40, while a
		/// later 10-slice spread keeps the 40 and writes 10. Recreation replaces ReadView, so
		/// callers must read it again after Update. A null spread writes nothing.
		/// </summary>
		public void Update(Direct3D11GraphicsContext graphicsContext) {
			if(spread != null) {
				if(spread.SliceCount > buffer.ElementCount) {
					Dispose();
					buffer = graphicsDevice.ResourceFactory.CreateDynamicStructuredBuffer<TStruct>(spread.SliceCount);
					readView = buffer.AcquireReadView();
				}
				graphicsContext.WriteStructuredBuffer(buffer, spread.Buffer, spread.SliceCount);
			}
		}
		#region IDisposable
		public void Dispose() {
			Utilities.SafeDispose(ref readView);
			Utilities.SafeDispose(ref buffer);
		}
		#endregion
	}
}

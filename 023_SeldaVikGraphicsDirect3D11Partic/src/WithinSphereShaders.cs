/*
 * Holds the WithinSphere.fx compute shader in two variants, one without and one with an existing
 * selection, and returns the one the flag asks for.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX.Mathematics.Interop;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11.Particles {
	[ShaderCollection("Particles : within spehre", SchaderCollectionStorage.Default)]
	public class WithinSphereShaders : IDisposable {
		
		[ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderDescriptor("/fx/particles/selectors//WithinSphere.fx", "CS", ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource[] cs;
		
		/// <summary>
		/// Slot 1 for an existing selection, slot 0 otherwise.
		/// </summary>
		public ComputeShaderResource GetShader(bool useSelection) {
			int outSlot = 0;
			outSlot = useSelection == true ? 1 : 0;
			return cs[outSlot];
		}
		#region IDisposable
		public void Dispose() {
			SeldaVik.Core.Utilities.SafeDisposeAll(cs);
		}
		#endregion
	}
}

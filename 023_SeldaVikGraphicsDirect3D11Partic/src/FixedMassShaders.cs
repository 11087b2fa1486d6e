/*
 * Holds the selection and non-selection variants of the MassCompare.fx compute shader and returns
 * the one matching the selection flag.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX.Mathematics.Interop;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11.Particles {
	[ShaderCollection("Particles : mass compare", SchaderCollectionStorage.Default)]
	public class FixedMassShaders : IDisposable {
		
		[ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderDescriptor("/fx/particles/selectors//MassCompare.fx", "CS", ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource[] cs_fixedmass;
		
		/// <summary>
		/// Returns slot 1 when a selection exists and slot 0 otherwise.
		/// </summary>
		public ComputeShaderResource GetShader(bool useSelection) {
			int outSlot = 0;
			outSlot = useSelection == true ? 1 : 0;
			return cs_fixedmass[outSlot];
		}
		#region IDisposable
		public void Dispose() {
			SeldaVik.Core.Utilities.SafeDisposeAll(cs_fixedmass);
		}
		#endregion
	}
}

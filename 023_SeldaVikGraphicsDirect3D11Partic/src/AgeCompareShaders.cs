/*
 * Holds the two-variant compute shader arrays for the age test and maps a selection flag to an
 * array index. Both arrays use the same AgeCompare.fx entry point. cs_older is declared with
 * OPERATOR set to ">", while cs_younger declares no OPERATOR macro.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX.Mathematics.Interop;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11.Particles {
	[ShaderCollection("Particles : age compare", SchaderCollectionStorage.Default)]
	public class AgeCompareShaders : IDisposable {
		
		[ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderDescriptor("/fx/particles/selectors//AgeCompare.fx", "CS", ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource[] cs_younger;
		[ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderMacro("OPERATOR", ">")]
		[ShaderDescriptor("/fx/particles/selectors//AgeCompare.fx", "CS", ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource[] cs_older;
		
		/// <summary>
		/// Slot 1 is the variant for an existing selection and slot 0 the one without, so each
		/// array needs at least two entries.
		/// </summary>
		public ComputeShaderResource GetShaderYounder(bool useSelection) {
			int outSlot = 0;
			outSlot = useSelection == true ? 1 : 0;
			return cs_younger[outSlot];
		}
		public ComputeShaderResource GetShaderOlder(bool useSelection) {
			int outSlot = 0;
			outSlot = useSelection == true ? 1 : 0;
			return cs_older[outSlot];
		}
		#region IDisposable
		public void Dispose() {
			SeldaVik.Core.Utilities.SafeDisposeAll(cs_younger);
			SeldaVik.Core.Utilities.SafeDisposeAll(cs_older);
		}
		#endregion
	}
}

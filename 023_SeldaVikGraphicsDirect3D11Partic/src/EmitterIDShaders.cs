/*
 * Holds the two compute variant arrays for the emitter id test and maps the selection flag to an
 * index. cs_notequal sets OPERATOR to "!=" while cs_equal sets no OPERATOR macro; both use the
 * same EmitterID.fx entry point.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX.Mathematics.Interop;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11.Particles {
	[ShaderCollection("Particles : emittedid", SchaderCollectionStorage.Default)]
	public class EmitterIDShaders : IDisposable {
		
		[ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderDescriptor("/fx/particles/selectors//EmitterID.fx", "CS", ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource[] cs_equal;
		[ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderMacro("OPERATOR", "!=")]
		[ShaderDescriptor("/fx/particles/selectors//EmitterID.fx", "CS", ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource[] cs_notequal;
		
		/// <summary>
		/// Index 1 with a selection, 0 without; the same mapping serves both getters.
		/// </summary>
		public ComputeShaderResource GetShaderEqual(bool useSelection) {
			int outSlot = 0;
			outSlot = useSelection == true ? 1 : 0;
			return cs_equal[outSlot];
		}
		public ComputeShaderResource GetShaderNotEqual(bool useSelection) {
			int outSlot = 0;
			outSlot = useSelection == true ? 1 : 0;
			return cs_notequal[outSlot];
		}
		#region IDisposable
		public void Dispose() {
			SeldaVik.Core.Utilities.SafeDisposeAll(cs_equal);
			SeldaVik.Core.Utilities.SafeDisposeAll(cs_notequal);
		}
		#endregion
	}
}

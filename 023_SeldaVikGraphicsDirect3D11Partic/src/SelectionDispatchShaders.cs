/*
 * Holds the single compute shader that builds selection dispatch arguments. With no macros there
 * is one variant, so it is a single resource rather than an array, exposed read-only and released
 * on Dispose.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX.Mathematics.Interop;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11.Particles {
	[ShaderCollection("Particles : build selection dispatchers", SchaderCollectionStorage.Default)]
	public class SelectionDispatchShaders : IDisposable {
		
		[ShaderDescriptor("/fx/particles/selectors//SelectionDispatchBuilder.fx", "CS", ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource cs_builddispatchArgs;
		
		public ComputeShaderResource BuildDispatchAguments {
			get { return cs_builddispatchArgs; }
		}
		#region IDisposable
		public void Dispose() {
			SeldaVik.Core.Utilities.SafeDispose(ref cs_builddispatchArgs);
		}
		#endregion
	}
}

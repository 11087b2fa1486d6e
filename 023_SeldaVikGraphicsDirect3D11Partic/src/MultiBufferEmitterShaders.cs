/*
 * Collects MultiBufferEmitter.fx compute shader variants in two arrays that differ only in
 * LOCATION_AS_MATRIX being 0 or 1. Both getters build the same four-bit index from color, initial
 * position, size and emitter id, then read from their own array; Dispose releases both.
 */
using SeldaVik.Core.Graphics ;
using SeldaVik.Core ;
using SeldaVik.Graphics.Direct3D11 ;
using SharpDX.Direct3D11 ;
using SharpDX.Mathematics ;
using SharpDX ;
using SharpDX.DXGI ;
using Utilities = SeldaVik.Core.Utilities ;

namespace SeldaVik.Graphics.Direct3D11.Particles {
   
	[ ShaderCollection("Particles : multi buffer emitter", SchaderCollectionStorage.Default) ]
	public class MultiBufferEmitterShaders : System.IDisposable {
		[ ShaderDescriptor( "/fx/particles/emitters//MultiBufferEmitter.fx" , "CS" , ShaderByteCodeType.ComputeShader ) 
		, ShaderBoolMacro( "PARTICLE_ENABLE_COLOR" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "PARTICLE_ENABLE_INITIALPOSITION" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "PARTICLE_ENABLE_SIZE" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "PARTICLE_ENABLE_EMITTERID" , ShaderBoolMacro.Mode.Define )
		, ShaderMacro( "LOCATION_AS_MATRIX" , "0" )
		] ComputeShaderResource[] cs_pos;


		[ ShaderDescriptor( "/fx/particles/emitters//MultiBufferEmitter.fx" , "CS" , ShaderByteCodeType.ComputeShader ) 
		, ShaderBoolMacro( "PARTICLE_ENABLE_COLOR" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "PARTICLE_ENABLE_INITIALPOSITION" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "PARTICLE_ENABLE_SIZE" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "PARTICLE_ENABLE_EMITTERID" , ShaderBoolMacro.Mode.Define )
		, ShaderMacro( "LOCATION_AS_MATRIX" , "1" )
		] ComputeShaderResource[] cs_mat;

		/// <summary>
		/// Bit weights follow the bool macro order: color 8, initialPosition 4, size 2, emitterId
		/// 1. Color with size gives 8 + 2 = 10.
		/// </summary>
		public ComputeShaderResource GetPositionEmitter( bool color, bool initialPosition , bool size , bool emitterId ) {
			int idx = ( color ? 8 : 0 );

			if ( initialPosition )
				idx += 4;
			if ( size )
				idx += 2;
			if ( emitterId )
				idx += 1;

			return this.cs_pos[ idx ];
		}

		/// <summary>
		/// Uses the same index as GetPositionEmitter, so a given flag set lands in the same slot of
		/// cs_mat as of cs_pos.
		/// </summary>
		public ComputeShaderResource GetMatrixEmitter( bool color , bool initialPosition , bool size , bool emitterId ) {
			int idx = ( color ? 8 : 0 );

			if ( initialPosition )
				idx += 4;
			if ( size )
				idx += 2;
			if ( emitterId )
				idx += 1;

			return this.cs_mat[ idx ];
		}

		public void Dispose() {
			Utilities.SafeDisposeAll( cs_pos );
			Utilities.SafeDisposeAll( cs_mat );
		}
	}

}

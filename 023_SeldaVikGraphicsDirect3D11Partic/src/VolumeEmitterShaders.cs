/*
 * Holds the compute shaders for volume emitters. These are filter variants keyed by a Comparer
 * mode and a color flag, a shader that sets the emit count, UniformBufferEmitter variants, and
 * direct emitter variants. Each getter turns its arguments into an index into the matching array,
 * and Dispose releases everything.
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
   
	[ ShaderCollection("Particles : volume emitter", SchaderCollectionStorage.Default) ]
	public class VolumeEmitterShaders : System.IDisposable {

		#region "Shader Stuff"
			/// <summary>
			/// GetFilter multiplies the numeric value by 2, so the values must stay consecutive
			/// from 0; inserting a member shifts every later filter index.
			/// </summary>
			public enum Comparer {
				Near = 0,
				Inside,
				Outside
			}

			[ ShaderDescriptor( "/fx/particles/emitters//VolumeEmitter.fx" , "CS" , ShaderByteCodeType.ComputeShader )  
			, ShaderBoolMacro( "PARTICLE_ENABLE_EMITTERID" , ShaderBoolMacro.Mode.Define )
			, ShaderBoolMacro( "PARTICLE_ENABLE_INITIALPOSITION" , ShaderBoolMacro.Mode.Define )
			, ShaderBoolMacro( "PARTICLE_ENABLE_COLOR" , ShaderBoolMacro.Mode.Define )
			] ComputeShaderResource[] directEmitter;

			/// <summary>
			/// Entries come in pairs for each Comparer value, and GetFilter adds 1 to reach the
			/// second of a pair when color is enabled.
			/// </summary>
			[ ShaderDescriptor( "/fx/particles/emitters//VolumeFilter.fx" , "CS" , ShaderByteCodeType.ComputeShader ) 
			, ShaderEnumMacroRange( "FILTER_MODE" , typeof( Comparer ) )
			, ShaderBoolMacro( "ENABLE_COLOR_TEXTURE" , ShaderBoolMacro.Mode.Define )
			] ComputeShaderResource[] filter;

			/// <summary>
			/// A single shader with no variants, released by Dispose.
			/// </summary>
			[ ShaderDescriptor( "/fx/particles/emitters//SetEmitterCount.fx" , "CS" , ShaderByteCodeType.ComputeShader )  ] ComputeShaderResource setemittercount;

			[ ShaderDescriptor( "/fx/particles/emitters//UniformBufferEmitter.fx" , "CS" , ShaderByteCodeType.ComputeShader ) 
			, ShaderBoolMacro( "PARTICLE_ENABLE_EMITTERID" , ShaderBoolMacro.Mode.Define )
			, ShaderBoolMacro( "PARTICLE_ENABLE_INITIALPOSITION" , ShaderBoolMacro.Mode.Define )
			, ShaderMacro( "PARTICLE_ENABLE_COLOR" , "1" )
			, ShaderMacro( "COUNT_MODE_RAW" , "1" )
			, ShaderMacro( "EMIT_COLOR_BUFFER" , "1" )
			, ShaderMacro( "USE_RANDOM_INDEX" , "1" )
			] ComputeShaderResource[] emitter;
		#endregion


		/// <summary>
		/// The comparer picks a pair and enableColor the second of it. Inside with color gives 1 *
		/// 2 + 1 = 3, while Outside without color gives 2 * 2 = 4.
		/// </summary>
		public ComputeShaderResource GetFilter( Comparer comparer , bool enableColor ) {
			int idx = ( (int)comparer ) * 2;
			if ( enableColor ) idx += 1;

			return this.filter[ idx ];
		}
		public ComputeShaderResource GetEmitCountBuilder() => setemittercount;
		public ComputeShaderResource GetEmitter( bool allowInitial , bool emitterID ) {
			int idx = 0;
			if ( emitterID ) idx += 2;
			if ( allowInitial ) idx += 1;

			return this.emitter[ idx ];
		}	

		/// <summary>
		/// emitterID adds 4, allowInitial 2 and color 1, in the order of the bool macros on
		/// directEmitter, so emitterID with color gives 5.
		/// </summary>
		public ComputeShaderResource GetDirectEmitter( bool allowInitial , bool emitterID , bool color ) {
			int idx = 0;
			if ( emitterID ) idx += 4;
			if ( allowInitial ) idx += 2;
			if ( color ) idx += 1;

			return this.directEmitter[ idx ];
		}	

		public void Dispose() {
			Utilities.SafeDisposeAll( emitter );
			Utilities.SafeDisposeAll( filter );
			Utilities.SafeDisposeAll( directEmitter );
			Utilities.SafeDispose( ref setemittercount );
		}
	}

}

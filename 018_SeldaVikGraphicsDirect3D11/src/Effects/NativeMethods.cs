/*
 * Declares P/Invoke entry points into the native effects library flt.dx11.dll and exposes them as
 * raw handles for managed wrappers to build on. An effect is created from a compiled blob on a
 * device and yields an IntPtr. Techniques and variables are reached from the effect, passes from a
 * technique, and annotations from a pass or a variable, each by first asking for a count and then
 * fetching by index. No state is kept here, so callers own every handle's lifetime, including
 * releasing the effect.
 */
using System;
using SharpDX;
using System.Security;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Effects
{
	/// <summary>
	/// Skips the runtime's unmanaged-code permission stack walk on every call into these entries,
	/// which matters for per-frame calls such as pass apply and variable setters.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	public static class NativeMethods
	{
		/// <summary>
		/// Every entry below binds to this one module name, resolved by the normal DLL search when
		/// the first call is made; changing it retargets all of them.
		/// </summary>
		const String flt_dx11_x64 = @"flt.dx11.dll";

		/// <summary>
		/// pData and DataLength describe the effect bytecode, which the caller must keep pinned for
		/// the duration of the call. On success, ppEffect receives the handle that every other
		/// effect-level call expects. The returned Result carries the native HRESULT, so a failure
		/// is seen only by checking it.
		/// </summary>
		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_create_effect")]
		public static extern SharpDX.Result flt_fx11_create_effect( IntPtr pData, 
																	int DataLength, 
																	int FXFlags, 
																	IntPtr pDevice, 
																	out IntPtr ppEffect );

		/// <summary>
		/// Releases the effect handle from create; technique, pass and variable handles taken from
		/// it should be treated as invalid afterwards.
		/// </summary>
		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_release_effect")]
		public static extern void flt_fx11_release_effect( IntPtr pEffect );

		/// <summary>
		/// Counts give the valid index range for the matching by-index calls: with a count of 3,
		/// indices 0 through 2 are valid.
		/// </summary>
		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_get_techniques_count")]
		public static extern int flt_fx11_get_techniques_count( IntPtr pEffect );

		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_get_variables_count")]
		public static extern int flt_fx11_get_variables_count( IntPtr pEffect );

		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_get_pass_count")]
		public static extern int flt_fx11_get_pass_count( IntPtr pTechnique );

		/// <summary>
		/// Returns a raw handle rather than a Result, so a failed lookup can only show up in the
		/// pointer value itself.
		/// </summary>
		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_get_variable_by_index")]
		public static extern IntPtr flt_fx11_get_variable_by_index( IntPtr pEffect, int index );

		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_get_technique_by_index")]
		public static extern IntPtr flt_fx11_get_technique_by_index( IntPtr pEffect, int index );

		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_get_pass_by_index")]
		public static extern IntPtr flt_fx11_get_pass_by_index( IntPtr pTechnique, int index  );

		/// <summary>
		/// Pass annotations use the same count-then-index pattern as techniques and variables, but
		/// are keyed on a pass handle, not an effect.
		/// </summary>
		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_get_pass_annotation_count")]
		public static extern int flt_fx11_get_pass_annotation_count (IntPtr pPass);

		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_get_pass_annotation_by_index")]
		public static extern IntPtr flt_fx11_get_pass_annotation_by_index( IntPtr pPass, int index );

		/// <summary>
		/// Names, semantics and type names come back as unmanaged string pointers, not marshaled
		/// strings, so callers must convert them and must not free them.
		/// </summary>
		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_get_variable_name")]
		public static extern IntPtr flt_fx11_get_variable_name( IntPtr pVariable );
		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_get_technique_name")]
		public static extern IntPtr flt_fx11_get_technique_name( IntPtr pTechnique );
		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_get_pass_name")]
		public static extern IntPtr flt_fx11_get_pass_name( IntPtr pPass );
		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_get_variable_semantic")]
		public static extern IntPtr flt_fx11_get_variable_semantic( IntPtr pVariable );
		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_get_variable_typename")]
		public static extern IntPtr flt_fx11_get_variable_typename( IntPtr pVariable );

		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_get_variable_annotation_count")]
		public static extern int flt_fx11_get_variable_annotation_count( IntPtr pVariable );
		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_get_variable_annotation_by_index")]
		public static extern IntPtr flt_fx11_get_variable_annotation_by_index( IntPtr pVariable, int index );

		/// <summary>
		/// Binds the pass's state and shaders to the given native device context, so it must come
		/// after every variable set meant to affect the following draw or dispatch.
		/// </summary>
		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_pass_apply")]
		public static extern void flt_fx11_pass_apply( IntPtr pPass, IntPtr context );


		/// <summary>
		/// Native booleans travel as int in both directions, so a getter result must be compared
		/// with zero and setters should pass 0 or 1.
		/// </summary>
		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_variable_try_get_bool")]
		public static extern SharpDX.Result flt_fx11_variable_try_get_bool( IntPtr pVariable, out int result );

		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_variable_try_get_int")]
		public static extern SharpDX.Result flt_fx11_variable_try_get_int( IntPtr pVariable, out int result );

		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_variable_try_get_uint")]
		public static extern SharpDX.Result flt_fx11_variable_try_get_uint( IntPtr pVariable, out uint result );

		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_variable_try_get_float")]
		public static extern SharpDX.Result flt_fx11_variable_try_get_float( IntPtr pVariable, out float result );

		/// <summary>
		/// Like the name getters, the string value is returned as a pointer that the caller
		/// converts.
		/// </summary>
		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_variable_try_get_string")]
		public static extern SharpDX.Result flt_fx11_variable_try_get_string( IntPtr pVariable, out IntPtr result );

		/// <summary>
		/// The destination is an untyped pointer whose size the signature does not fix; the caller
		/// supplies pinned storage large enough for the variable's vector or matrix.
		/// </summary>
		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_variable_try_get_float_vector")]
    	public static unsafe extern SharpDX.Result flt_fx11_variable_try_get_float_vector( IntPtr pVariable, void * result );

		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_variable_try_get_matrix")]
		public static unsafe extern SharpDX.Result flt_fx11_variable_try_get_matrix( IntPtr pVariable, void * result );

		/// <summary>
		/// Each setter reports through Result, so a variable that does not accept the given type
		/// shows up as a failed result, not an exception.
		/// </summary>
		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_variable_try_set_bool")]
		public static extern SharpDX.Result flt_fx11_variable_try_set_bool( IntPtr pVariable, int result );

		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_variable_try_set_int")]
		public static extern SharpDX.Result flt_fx11_variable_try_set_int( IntPtr pVariable, int result );

		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_variable_try_set_uint")]
		public static extern SharpDX.Result flt_fx11_variable_try_set_uint( IntPtr pVariable, uint result );

		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_variable_try_set_float")]
		public static extern SharpDX.Result flt_fx11_variable_try_set_float( IntPtr pVariable, float result );

		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_variable_try_set_float_vector")]
    	public static unsafe extern SharpDX.Result flt_fx11_variable_try_set_float_vector( IntPtr pVariable, void * result );

		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_variable_try_set_matrix")]
		public static unsafe extern SharpDX.Result flt_fx11_variable_try_set_matrix( IntPtr pVariable, void * result );

		/// <summary>
		/// Sampler and view setters take native interface pointers, typically the NativePointer of
		/// a SharpDX object, which must stay alive while the effect uses them.
		/// </summary>
		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_variable_try_set_sampler")]
		public static extern SharpDX.Result flt_fx11_variable_try_set_sampler( IntPtr pVariable, IntPtr sampler );

		/// <summary>
		/// Shader resource views and unordered access views go through separate entries, so the
		/// view type must match the variable's kind.
		/// </summary>
		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_variable_try_set_shader_view")]
		public static extern SharpDX.Result flt_fx11_variable_try_set_shader_view( IntPtr pVariable, IntPtr viewPtr );

		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_variable_try_set_unordered_view")]
		public static extern SharpDX.Result flt_fx11_variable_try_set_unordered_view( IntPtr pVariable, IntPtr viewPtr );

		/// <summary>
		/// Gives the byte length of the pass's input signature; call this before
		/// copy_signature_data to size the buffer.
		/// </summary>
		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_get_pass_signature_size")]
		public static extern int flt_fx11_get_pass_signature_size( IntPtr pass );

		/// <summary>
		/// Writes exactly the number of bytes reported by get_pass_signature_size into pdata, so a
		/// smaller buffer would be overrun.
		/// </summary>
		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_copy_signature_data")]
    	public static unsafe extern void flt_fx11_copy_signature_data( IntPtr pass, Byte* pdata );
		
		/// <summary>
		/// Returns an int rather than a marshaled bool; callers interpret zero and nonzero
		/// themselves to choose between a dispatch and a draw path.
		/// </summary>
		[DllImport(flt_dx11_x64, CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "flt_fx11_pass_is_compute")]
    	public static unsafe extern int flt_fx11_pass_is_compute( IntPtr pass );
	}
}

/*
 * Thin value-type wrappers over a native effect library, each holding one native pointer and
 * forwarding every call to NativeMethods. FromMemory builds an effect from compiled byte code on a
 * device. Techniques and variables are then fetched from the effect by index, techniques yield
 * passes, and both passes and variables yield annotations, which are themselves EffectVariable
 * values. Values are read and written through TryGet and TrySet methods that report the native
 * success flag as a bool. EffectInstance is the only type here with Dispose; the technique, pass
 * and variable wrappers hold pointers obtained from it and release nothing.
 */
using SharpDX;
using System;

namespace SeldaVik.Graphics.Direct3D11.Effects {

    /// <summary>
    /// Represents an abstracted D3D11 Effect Pointer.
    /// </summary>
    public struct EffectInstance : IDisposable {
        /// <summary>
        /// Zero means there is no effect; Dispose checks for zero and resets the pointer to it, so
        /// a second Dispose on the same copy does nothing.
        /// </summary>
        public IntPtr NativePointer;

        /// <summary>
        /// The byte code array must have at least one element, because the address of its first
        /// element is taken to pin it. The pinned pointer and the length go to the native create
        /// call along with the device's native pointer, and the returned status is passed to
        /// CheckError before the effect is returned.
        /// </summary>
        public static unsafe EffectInstance FromMemory(Direct3D11GraphicsDevice device, byte[] shaderByteCode) {
            EffectInstance result = new EffectInstance();
            fixed (byte* pShaderByteCode = &shaderByteCode[0]) {
                NativeMethods.flt_fx11_create_effect(
                    new IntPtr(pShaderByteCode),
                    shaderByteCode.Length,
                    0,
                    device.NativeDevicePointer,
                    out result.NativePointer).CheckError();
                return result;
            }
        }

        /// <summary>
        /// The index getters below pass the index to native code unchecked, so loops over them
        /// should take their bound from these counts.
        /// </summary>
        public int VariableCount => NativeMethods.flt_fx11_get_variables_count(this.NativePointer);

        public int TechniqueCount => NativeMethods.flt_fx11_get_techniques_count(this.NativePointer);

        public EffectTechnique GetTechniqueByIndex(int index) {
            EffectTechnique result = new EffectTechnique();
            result.NativePointer = NativeMethods.flt_fx11_get_technique_by_index(this.NativePointer, index);
            return result;
        }

        public EffectVariable GetVariableByIndex(int index) {
            EffectVariable result = new EffectVariable();
            result.NativePointer = NativeMethods.flt_fx11_get_variable_by_index(this.NativePointer, index);
            return result;
        }

        /// <summary>
        /// Because EffectInstance is a struct, resetting NativePointer affects only the copy this
        /// is called on; other copies keep their old pointer value.
        /// </summary>
        public void Dispose() {
            if (NativePointer != IntPtr.Zero) {
                NativeMethods.flt_fx11_release_effect(NativePointer);
                this.NativePointer = IntPtr.Zero;
            }
        }
    }

    /// <summary>
    /// Represents an abstracted D3D11 Effect Technique Pointer.
    /// </summary>
    public struct EffectTechnique {
        public IntPtr NativePointer;

        /// <summary>
        /// Gets the amount of passes this technique has.
        /// </summary>
        public int PassCount => NativeMethods.flt_fx11_get_pass_count(NativePointer);

        public EffectPass GetPassByIndex(int index) {
            EffectPass result = new EffectPass();
            result.NativePointer = NativeMethods.flt_fx11_get_pass_by_index(NativePointer, index);
            return result;
        }

        /// <summary>
        /// The native name pointer is copied into a managed string as ANSI text.
        /// </summary>
        public String Name => System.Runtime.InteropServices.Marshal.PtrToStringAnsi(NativeMethods.flt_fx11_get_technique_name(NativePointer));
    }

    /// <summary>
    /// Represents an abstracted D3D11 Effect Pass Pointer.
    /// </summary>
    public struct EffectPass {
        public IntPtr NativePointer;

        public int AnnotationCount => NativeMethods.flt_fx11_get_pass_annotation_count(NativePointer);

        public String Name => System.Runtime.InteropServices.Marshal.PtrToStringAnsi(NativeMethods.flt_fx11_get_pass_name(NativePointer));

        public EffectVariable GetAnnotationByIndex(int index) {
            EffectVariable result = new EffectVariable();
            result.NativePointer = NativeMethods.flt_fx11_get_pass_annotation_by_index(NativePointer, index);
            return result;
        }

        public void Apply(Direct3D11GraphicsContext ctx) {
            NativeMethods.flt_fx11_pass_apply(NativePointer, ctx.NativePointer);
        }

        /// <summary>
        /// Linear search that compares each annotation's Name using ordinal, case-sensitive string
        /// equality, and the first match wins if names repeat. On a miss, result is a default
        /// EffectVariable whose pointer is zero.
        /// </summary>
        public bool TryGetAnnotationByName(String name, out EffectVariable result) {
            var count = AnnotationCount;
            for (int i = 0; i < count; i++) {
                var annotation = GetAnnotationByIndex(i);
                if (annotation.Name == name) {
                    result = annotation;
                    return true;
                }
            }
            result = new EffectVariable();
            return false;
        }

        /// <summary>
        /// Asks native code for the signature's byte size, allocates a managed array of that size,
        /// pins it and has native code copy the data into it, so every read returns a fresh array.
        /// </summary>
        public unsafe byte[] Signature {
            get {
                var size = NativeMethods.flt_fx11_get_pass_signature_size(NativePointer);
                var data = new byte[size];
                fixed(byte* pByteCode = &data[0]) {
                    NativeMethods.flt_fx11_copy_signature_data(NativePointer, pByteCode);
                }
                return data;
            }
        }

        /// <summary>
        /// The native call returns an int, and any non-zero value counts as compute.
        /// </summary>
        public bool IsCompute => NativeMethods.flt_fx11_pass_is_compute(NativePointer) != 0;
    }

    /// <summary>
    /// Represents an abstracted D3D11 Effect Variable Pointer.
    /// </summary>
    public struct EffectVariable {
        public IntPtr NativePointer;

        /// <summary>
        /// Name, Semantic and TypeName each copy a native ANSI string into a new managed string on
        /// every read.
        /// </summary>
        public String Name => System.Runtime.InteropServices.Marshal.PtrToStringAnsi(NativeMethods.flt_fx11_get_variable_name(NativePointer));
        public String Semantic => System.Runtime.InteropServices.Marshal.PtrToStringAnsi(NativeMethods.flt_fx11_get_variable_semantic(NativePointer));
        public String TypeName => System.Runtime.InteropServices.Marshal.PtrToStringAnsi(NativeMethods.flt_fx11_get_variable_typename(NativePointer));

        public int AnnotationCount => NativeMethods.flt_fx11_get_variable_annotation_count(NativePointer);

        public EffectVariable GetAnnotationByIndex(int index) {
            EffectVariable result = new EffectVariable();
            result.NativePointer = NativeMethods.flt_fx11_get_variable_annotation_by_index(NativePointer, index);
            return result;
        }

        /// <summary>
        /// Same search as the pass version, run over this variable's annotations: it returns the
        /// first exact-name match, or a zero-pointer default and false.
        /// </summary>
        public bool TryGetAnnotationByName(String name, out EffectVariable result) {
            var count = AnnotationCount;
            for (int i = 0; i < count; i++) {
                var annotation = GetAnnotationByIndex(i);
                if (annotation.Name == name) {
                    result = annotation;
                    return true;
                }
            }
            result = new EffectVariable();
            return false;
        }

        /// <summary>
        /// The native side reports the bool as an int, and non-zero maps to true. result is
        /// assigned from that int whether or not the read succeeded, so only the return value says
        /// whether it is meaningful.
        /// </summary>
        public bool TryGetBool(out bool result) {
            int rvalue;
            var success = NativeMethods.flt_fx11_variable_try_get_bool(NativePointer, out rvalue);
            result = rvalue != 0;
            return success.Success;
        }

        public bool TryGetInt(out int result) {
            return NativeMethods.flt_fx11_variable_try_get_int(NativePointer, out result).Success;
        }

        public bool TryGetUInt(out uint result) {
            return NativeMethods.flt_fx11_variable_try_get_uint(NativePointer, out result).Success;
        }

        public bool TryGetFloat(out float result) {
            return NativeMethods.flt_fx11_variable_try_get_float(NativePointer, out result).Success;
        }

        /// <summary>
        /// The native read always fills a four-float Vector4, and the explicit conversion keeps X
        /// and Y, so an annotation such as (1, 2, 3, 4) gives (1, 2).
        /// </summary>
        public unsafe bool TryGetVector2(out Vector2 result) {
            Vector4 rvalue;
            var success = NativeMethods.flt_fx11_variable_try_get_float_vector(NativePointer, &rvalue);
            result = (Vector2)rvalue;
            return success.Success;
        }

        public unsafe bool TryGetVector3(out Vector3 result) {
            // Like the Vector2 form, the read goes into a full Vector4, then is narrowed to three.
            Vector4 rvalue;
            var success = NativeMethods.flt_fx11_variable_try_get_float_vector(NativePointer, &rvalue);
            result = new Vector3(rvalue.X, rvalue.Y, rvalue.Z);
            return success.Success;
        }

        /// <summary>
        /// No narrowing happens here: the Vector4 filled by native code is returned as is.
        /// </summary>
        public unsafe bool TryGetVector4(out Vector4 result) {
            Vector4 rvalue;
            var success = NativeMethods.flt_fx11_variable_try_get_float_vector(NativePointer, &rvalue);
            result = rvalue;
            return success.Success;
        }

        public unsafe bool TryGetMatrix(out Matrix result) {
            Matrix rvalue;
            var success = NativeMethods.flt_fx11_variable_try_get_matrix(NativePointer, &rvalue);
            result = rvalue;
            return success.Success;
        }

        /// <summary>
        /// result is null on failure; on success the native ANSI string is copied into a managed
        /// string.
        /// </summary>
        public bool TryGetString(out string result) {
            IntPtr rvalue;
            var success = NativeMethods.flt_fx11_variable_try_get_string(NativePointer, out rvalue);
            result = null;
            if (success.Success) {
                result = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(rvalue);
            }
            return success.Success;
        }

        public bool TrySetBool(bool value) {
            // Native code takes the bool as an int, 1 for true and 0 for false.
            int rvalue = value ? 1 : 0;
            return NativeMethods.flt_fx11_variable_try_set_bool(
                this.NativePointer,
                rvalue
                ).Success;
        }

        public bool TrySetInt(int value) {
            return NativeMethods.flt_fx11_variable_try_set_int(
                this.NativePointer,
                value
                ).Success;
        }

        public bool TrySetUInt(uint value) {
            return NativeMethods.flt_fx11_variable_try_set_uint(
                this.NativePointer,
                value
                ).Success;
        }

        public bool TrySetFloat(float value) {
            return NativeMethods.flt_fx11_variable_try_set_float(
                this.NativePointer,
                value
                ).Success;
        }

        /// <summary>
        /// The Vector2, Vector3 and Vector4 setters share one native entry point and pass the
        /// address of their by-value parameter, which stays valid only for the duration of the
        /// call.
        /// </summary>
        public unsafe bool TrySetVector2(Vector2 value) {
            return NativeMethods.flt_fx11_variable_try_set_float_vector(
                this.NativePointer,
                &value
                ).Success;
        }

        public unsafe bool TrySetVector3(Vector3 value) {
            return NativeMethods.flt_fx11_variable_try_set_float_vector(
                this.NativePointer,
                &value
                ).Success;
        }

        public unsafe bool TrySetVector4(Vector4 value) {
            return NativeMethods.flt_fx11_variable_try_set_float_vector(
                this.NativePointer,
                &value
                ).Success;
        }

        public unsafe bool TrySetMatrix(Matrix value) {
            return NativeMethods.flt_fx11_variable_try_set_matrix(
                this.NativePointer,
                &value
                ).Success;
        }

        /// <summary>
        /// The sampler, shader resource and unordered view setters take raw native pointers and
        /// pass them on unchanged.
        /// </summary>
        public bool TrySetSampler(IntPtr value) {
            return NativeMethods.flt_fx11_variable_try_set_sampler(
                this.NativePointer,
                value
                ).Success;
        }

        public bool TrySetShaderResource(IntPtr value) {
            return NativeMethods.flt_fx11_variable_try_set_shader_view(
                this.NativePointer,
                value
                ).Success;
        }

        public bool TrySetUnorderedView(IntPtr value) {
            return NativeMethods.flt_fx11_variable_try_set_unordered_view(
                this.NativePointer,
                value
                ).Success;
        }
    }
}

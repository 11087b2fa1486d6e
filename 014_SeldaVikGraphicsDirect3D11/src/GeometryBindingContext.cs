/*
 * Creates and caches one Direct3D 11 input layout per binding id of a GeometryBindingCache, each
 * checked against a single shader input signature. Layouts for the ids present at construction are
 * built eagerly, and ids the cache adds later are built on the next TryGetLayout call. A binding
 * whose creation fails is stored as invalid and is not retried while its entry remains. Dispose
 * releases every layout that was created.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Graphics.Direct3D11.NativeInterop;

namespace SeldaVik.Graphics.Direct3D11
{
    public class GeometryBindingContext : IDisposable
    {
        /// <summary>
        /// Outcome of one creation attempt; IsValid false means the native call failed and
        /// InputLayout is null.
        /// </summary>
        struct BindingResult
        {
            public bool IsValid;
            public InputLayout InputLayout;

            public static BindingResult Invalid => new BindingResult() { InputLayout = null, IsValid = false };

            public static BindingResult Layout(InputLayout inputLayout)
            {
                return new BindingResult { InputLayout = inputLayout, IsValid = true };
            }
        }

        Device device;
        GeometryBindingCache bindingCache;
        byte[] inputSignature;
        BindingResult[] bindingResult;
        public GeometryBindingContext(Device device, byte[] inputSignature, GeometryBindingCache bindingCache)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));
            if (bindingCache == null)
                throw new ArgumentNullException(nameof(bindingCache));

            this.device = device;
            this.bindingCache = bindingCache;
            this.inputSignature = inputSignature;

            // Sized to the cache's current count; TryGetLayout grows it when the cache has added
            // bindings since.
            bindingResult = new BindingResult[this.bindingCache.BindingCount];
            for (int i = 0; i < this.bindingCache.BindingCount; i++)
            {
                TryGetLayout(i);
            }


        }

        /// <summary>
        /// Marshals the managed elements to native form, calls the native creation function with
        /// the byte code, then frees the marshalled elements. shaderByteCode must be non-empty,
        /// because its first element is pinned.
        /// </summary>
        public unsafe bool TryCreateInputLayout(InputElement[] inputElements, byte[] shaderByteCode, out InputLayout result)
        {
            IntPtr resultPtr = IntPtr.Zero;
            SharpDX.Result resultCode;
            // Pinning element 0 of an empty array would throw, so an empty layout passes the
            // address of an uninitialised stack element together with a count of 0.
            if(inputElements.Length == 0)
            {
                fixed (void* byteCodePtr = &shaderByteCode[0])
                {
                    NativeInputElement ptr;
                    resultCode = Direct3D11GraphicsContext.NativeMethods.flt_dx11_try_create_input_layout(device.NativePointer, (IntPtr)(&ptr), inputElements.Length, (IntPtr)byteCodePtr, shaderByteCode.Length, out resultPtr);
                }
            }
            else
            {
                var nativeInputElements = new NativeInputElement[inputElements.Length];
                for (int i = 0; i < inputElements.Length; i++)
                {
                    nativeInputElements[i] = NativeInputElement.MarshalTo(inputElements[i]);
                }
                fixed (void* inputElementsPtr = &nativeInputElements[0])
                {
                    fixed (void* byteCodePtr = &shaderByteCode[0])
                    {
                        resultCode = Direct3D11GraphicsContext.NativeMethods.flt_dx11_try_create_input_layout(device.NativePointer, (IntPtr)inputElementsPtr, inputElements.Length, (IntPtr)byteCodePtr, shaderByteCode.Length, out resultPtr);
                    }
                }

                // Releases what MarshalTo set up for each element, once the native call no longer
                // needs it.
                for (int i = 0; i < inputElements.Length; i++)
                {
                    nativeInputElements[i].__MarshalFree();
                }
            }


            if (resultCode.Success)
            {
                // On success the returned native pointer is wrapped, and this object holds it
                // until Dispose.
                result = new InputLayout(resultPtr);
                return true;
            }
            else
            {
                result = null;
                return false;
            }
        }

        void TryGetLayout(int index)
        {
            if (TryCreateInputLayout(bindingCache.GetInputElement(index), inputSignature, out var inputLayout))
            {
                this.bindingResult[index] = BindingResult.Layout(inputLayout);
            }
            else
                bindingResult[index] = BindingResult.Invalid;
        }

        /// <summary>
        /// Grows the result table first and builds only the new entries; for example, with 10
        /// bindings at construction and 12 now, entries 10 and 11 are created here. Returns false
        /// with a null layout for failed bindings, and throws for a slotId at or beyond the cache's
        /// count.
        /// </summary>
        public bool TryGetLayout(int slotId, out InputLayout inputLayout)
        {
            if(bindingCache.BindingCount > bindingResult.Length)
            {
                int oldStart = bindingResult.Length;
                Array.Resize(ref bindingResult, bindingCache.BindingCount);
                for (int i = oldStart; i < bindingCache.BindingCount; i++)
                {
                    TryGetLayout(i);
                }
            }

            if (slotId < bindingResult.Length)
            {
                inputLayout = bindingResult[slotId].InputLayout;
                return bindingResult[slotId].IsValid;
            }
            else
                throw new InvalidOperationException("Binding cache size is different from binding result table, this means table was not rebuilt properly");
        }

        /// <summary>
        /// Afterwards the table is empty, so a later TryGetLayout recreates layouts for every
        /// binding.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < bindingResult.Length; i++)
            {
                if(bindingResult[i].InputLayout != null)
                    bindingResult[i].InputLayout.Dispose();
            }
            bindingResult = new BindingResult[0];
        }
    }

}

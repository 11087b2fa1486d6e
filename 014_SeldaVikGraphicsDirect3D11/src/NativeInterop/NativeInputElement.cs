/*
 * Mirrors an input element in a sequential, 4-byte-packed layout for native calls. MarshalTo
 * copies a managed InputElement and allocates its semantic name in unmanaged memory, which
 * __MarshalFree must later release.
 */
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Mathematics.Interop;
using SharpDX.DXGI;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.NativeInterop;

/// <summary>
/// Describes a single element for the input-assembler stage. Corresponds to <see cref="SharpDX.Direct3D11.InputElement"/>.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
internal struct NativeInputElement
{
    /// <summary>
    /// Points to an unmanaged ANSI copy of the name, or is IntPtr.Zero when the managed semantic
    /// name was null.
    /// </summary>
    public System.IntPtr SemanticName;

    public int SemanticIndex;

    public Format Format;

    public int Slot;

    public int AlignedByteOffset;

    public InputClassification Classification;

    public int InstanceDataStepRate;

    /// <summary>
    /// Frees the string allocated by MarshalTo and skips a zero pointer, so elements without a name
    /// need nothing freed.
    /// </summary>
    public void __MarshalFree()
    {
        if (SemanticName != System.IntPtr.Zero)
        {
            System.Runtime.InteropServices.Marshal.FreeHGlobal(SemanticName);
        }
    }
    /// <summary>
    /// Each call allocates a new unmanaged copy of the name, and the returned value owns it.
    /// </summary>
    public static NativeInputElement MarshalTo(InputElement inputElement)
    {
        return new NativeInputElement()
        {
            AlignedByteOffset = inputElement.AlignedByteOffset,
            Classification = inputElement.Classification,
            Format = inputElement.Format,
            InstanceDataStepRate = inputElement.InstanceDataStepRate,
            SemanticIndex = inputElement.SemanticIndex,
            SemanticName = (inputElement.SemanticName == null) ? System.IntPtr.Zero : SharpDX.Utilities.StringToHGlobalAnsi(inputElement.SemanticName),
            Slot = inputElement.Slot,
        };
    }
}

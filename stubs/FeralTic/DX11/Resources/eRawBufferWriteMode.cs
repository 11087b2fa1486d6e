// Stand-in for FeralTic's eRawBufferWriteMode (the FeralTic DX11 layer, see README.md): whether a
// raw buffer gets an unordered view, and whether it also holds indirect arguments (a count that
// CopyStructureCount writes and DispatchIndirect/Draw*Indirect read).
namespace FeralTic.DX11.Resources
{
    public enum eRawBufferWriteMode
    {
        /// <summary>No unordered view.</summary>
        None,
        /// <summary>A raw unordered view.</summary>
        Default,
        /// <summary>A raw unordered view, and the buffer may hold indirect arguments.</summary>
        Counter
    }
}

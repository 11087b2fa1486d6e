// Stand-in for FeralTic's eDxBufferMode (the FeralTic DX11 layer, see README.md): how a writeable
// structured buffer's unordered view is made.
namespace FeralTic.DX11.Resources
{
    public enum eDxBufferMode
    {
        /// <summary>A plain read/write view.</summary>
        Default,
        /// <summary>An append/consume view.</summary>
        Append,
        /// <summary>A view with a hidden counter.</summary>
        Counter
    }
}

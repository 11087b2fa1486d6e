/*
 * Disposable pair of index buffers, one for reading and one for writing, plus a Swap call.
 */
using FeralTic.DX11.Resources;

namespace SeldaVik.Core.DX11.Rendering
{

    public interface IIndexBufferDataStore : System.IDisposable
    {
        DX11StructuredBuffer IndexReadBuffer { get; }
        DX11StructuredBuffer IndexWriteBuffer { get; }

        void Swap();
    }


}

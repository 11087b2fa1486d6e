// Stand-in for FeralTic's RawBufferBindings (the FeralTic DX11 layer, see README.md): what a raw
// buffer may be bound as besides a shader resource.
namespace FeralTic.DX11.Resources
{
    public class RawBufferBindings
    {
        public RawBufferBindings() { }

        public RawBufferBindings(bool allowVertexBuffer, bool allowIndexBuffer, eRawBufferWriteMode writeMode)
        {
            AllowVertexBuffer = allowVertexBuffer;
            AllowIndexBuffer = allowIndexBuffer;
            WriteMode = writeMode;
        }

        public bool AllowVertexBuffer { get; set; }

        public bool AllowIndexBuffer { get; set; }

        public eRawBufferWriteMode WriteMode { get; set; }
    }
}

// Stand-in for SharpDX.DirectWrite (see README.md): only the types the program names; the
// factory and text layout hold nothing, as no text is laid out here.
namespace SharpDX.DirectWrite
{
    public class Factory : SharpDX.DXGI.StandInObject { }

    public class TextLayout : SharpDX.DXGI.StandInObject { }
}

// Stand-in for FeralTic's DX11NullDispatcher (the FeralTic DX11 layer, see README.md): the thread
// group counts a compute pass is dispatched with.
namespace FeralTic.DX11.Resources
{
    public class DX11NullDispatcher
    {
        public DX11NullDispatcher()
        {
            X = 1;
            Y = 1;
            Z = 1;
        }

        public int X { get; set; }

        public int Y { get; set; }

        public int Z { get; set; }
    }
}

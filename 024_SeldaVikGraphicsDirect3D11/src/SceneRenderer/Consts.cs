/*
 * Holds the render path ids as ints plus strings of the same digits. The ids are not contiguous
 * (1, 2, 19, 20), and each int and string pair must change together.
 */
namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public static class Consts
    {
        public const int ForwardPbr_RenderPath = 1;
        public const int Deffered_RenderPath = 2;
        public const int ForwardSimple_RenderPath = 20;
        public const int Unlit_RenderPath = 19;

        public const string ForwardPbr_RenderPathS = "1";
        public const string Deffered_RenderPathS = "2";
        public const string ForwardSimple_RenderPathS = "20";
        public const string Unlit_RenderPathS = "19";
    }
}

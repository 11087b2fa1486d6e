using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
}

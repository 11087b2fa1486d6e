using SeldaVik.Core;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Core.Graphics.Lights
{
}

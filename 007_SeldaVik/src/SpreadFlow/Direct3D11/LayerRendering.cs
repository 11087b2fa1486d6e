/*
 * Declares the delegate a layer's render method must match: a render context plus settings of the
 * layer's type.
 */
using FeralTic.DX11;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SharpDX;

namespace SeldaVik.SpreadFlow.Direct3D11
{
    public delegate void RenderDelegate<T>(RenderContext ctx, T renderSettings);
}

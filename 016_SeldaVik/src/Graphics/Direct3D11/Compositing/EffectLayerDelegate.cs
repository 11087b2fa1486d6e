/*
 * Callback type that receives an effect layer context, through which it registers effect units and
 * attaches commands.
 */
using SharpDX;
using SeldaVik.Core.Graphics;
using SharpDX.DXGI;
using System.Runtime.CompilerServices;
using SeldaVik.Core;
using DXGI = SharpDX.DXGI;
using SharpDX.Direct3D;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public delegate void EffectLayerDelegate(IEffectLayerContext context);
}

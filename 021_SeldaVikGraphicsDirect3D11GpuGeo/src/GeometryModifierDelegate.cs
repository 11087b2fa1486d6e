/*
 * Declares the callback signature for a modifier that receives a GeometryModifierContext.
 */
namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public delegate void GeometryModifierDelegate(GeometryModifierContext modifierContext);


}

/*
 * Exposes a single axis-angle data store through a read-only property.
 */
using SeldaVik.Core.DX11.Rendering;

namespace SeldaVik.Core.DX11
{
    public interface IEdgeRotationFactory
    {
        AxisAngleDataStore AxisAngle { get; }
    }
}

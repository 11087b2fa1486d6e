/*
 * Builds GPU index data from a host's triangle list. CreateIndexBuffer uploads three indices per
 * triangle. CreateIndexOnlyGeometry wraps that buffer in a TriangleList geometry and hands the
 * buffer back through its out parameter, so the caller can dispose it.
 */
using System.Runtime.CompilerServices;
using SeldaVik.Core;
using SharpDX.Direct3D;

namespace SeldaVik.Graphics.Direct3D11.Flex;

public static class FlexEnvironmentHostExtensions
    {
        public static ImmutableIndexBuffer CreateIndexBuffer(this FlexEnvironmentHost host, Direct3D11GraphicsDevice graphicsDevice)
        {
            // The count is TriangleCount * 3, so 10 triangles upload 30 indices from the internal
            // array.
            return graphicsDevice.ResourceFactory.CreateImmutableIndexBuffer(host.triangleHost.indices.InternalArray,
                host.triangleHost.TriangleCount * 3);
        }

        public static Geometry CreateIndexOnlyGeometry(this FlexEnvironmentHost host,
            Direct3D11GraphicsDevice graphicsDevice, out ImmutableIndexBuffer indexBuffer)
        {
            indexBuffer = host.CreateIndexBuffer(graphicsDevice);

            var geometryLayout =
                GeometryLayout.AsPreset(VertexLayoutPreset.Position3_Normal3_UV2);
            var geoBinding = graphicsDevice.GeometryBindingCache.GetBindingId(geometryLayout);
            var geometry = new Geometry(
                PrimitiveTopology.TriangleList,
                geometryLayout,
                geoBinding,
                indexBuffer, null);

            return geometry;
        }
    }

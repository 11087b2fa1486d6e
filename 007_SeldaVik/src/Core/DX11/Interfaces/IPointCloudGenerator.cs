/*
 * Two small contracts: a generator that fills a supplied PointCloud, and an object exposing its
 * cloud.
 */
using SeldaVik.Core.DX11.Rendering.PointClouds;

namespace SeldaVik.Core.DX11.Interfaces
{
    public interface IPointCloudGenerator
    {
        void Generate(PointCloud pointcloud);
    }

    public interface IPointCloudObject
    {
        PointCloud Cloud { get; }
    }
}

/*
 * Describes skinned mesh data split into subsets. It exposes the bone count and bone names, its
 * input elements, and shader views for the bind pose and a bone lookup table.
 */
using FeralTic.DX11;
namespace SeldaVik.Core.DX11.Interfaces
{
    using FeralTic.DX11.Resources;
    using SharpDX;
    using SharpDX.Direct3D;
    using SharpDX.Direct3D11;

    public interface ISkinnedGeometry
    {
        InputElement[] InputElements { get; }

        int SubsetCount { get; }

        int BoneCount { get; }

        string[] BoneNames { get; }

        /// <summary>
        /// Counts are per subset, so subsetIndex is expected to lie between 0 and SubsetCount minus
        /// 1.
        /// </summary>
        int GetVertexCount(int subsetIndex);

        /// <summary>
        /// Topology is optional; leaving it out passes Undefined to the implementation.
        /// </summary>
        void AttachAndDraw(RenderContext context, InputLayout layout, int subsetIndex, PrimitiveTopology topology = PrimitiveTopology.Undefined);

        /// <summary>
        /// Attaches the and draw.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="layout">The layout.</param>
        void AttachAndDrawPerVertex(RenderContext context, InputLayout layout, int subsetIndex, PrimitiveTopology topology = PrimitiveTopology.Undefined);

        ShaderResourceView BindPose { get; }

        ShaderResourceView BoneLookupTable { get; }


    }
}

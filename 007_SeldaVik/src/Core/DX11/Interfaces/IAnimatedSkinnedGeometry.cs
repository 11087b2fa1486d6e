/*
 * Pairs a skinned geometry with a view of its animation transforms and a call that updates its
 * bone-matrix buffer.
 */
namespace SeldaVik.Core.DX11.Interfaces
{
    using FeralTic.DX11;
    using SharpDX.Direct3D11;

    public interface IAnimatedSkinnedGeometry
    {
        ISkinnedGeometry Geometry { get; }
        ShaderResourceView AnimationTransforms { get; }

        void UpdateBoneMatrixBuffer(RenderContext context);
    }
}

/*
 * Describes a scene explorer that exposes its vertex input layout, one selected subset index and
 * per-index vertex positions, and draws selected and non-selected parts separately, each draw
 * taking a callback that receives a world matrix.
 */
namespace SeldaVik.Core.DX11.Interfaces
{
    using FeralTic.DX11;
    using SharpDX;
    using SharpDX.Direct3D11;
    using System;

    public interface ISceneExplorer
    {
        InputElement[] InputLayout { get; }

        /// <summary>
        /// Gets or sets the selected subset.
        /// </summary>
        int SelectedSubset { get; set; }

        Vector3 GetVertex(int index);

        void DrawNonSelected(RenderContext context, InputLayout layout, Action<Matrix> worldTransformaction);

        void DrawSelected(RenderContext context, InputLayout layout, Action<Matrix> worldTransformaction);

    }
}

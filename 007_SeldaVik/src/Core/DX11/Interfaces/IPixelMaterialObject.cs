using FeralTic.DX11;
using System;

namespace SeldaVik.Core.DX11.Interfaces
{
    /// <summary>
    /// Interface for Materials that require an update tick and Bind event
    /// Avoids Usage of EventHandler wrapper functions
    /// </summary>
    public interface IPixelMaterialObject
    {
        /// <summary>
        /// Update each tick, then Bind when drawing.
        /// </summary>
        void Update();

        void Bind(RenderContext context);
    }
}

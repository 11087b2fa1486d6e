namespace SeldaVik.Core.DX11.Interfaces
{
    using SharpDX;
    using System.Collections.Generic;

    public interface ISceneAnimation
    {
        /// <summary>
        /// Update the animation and provides all transform data
        /// </summary>
        /// <returns></returns>
        Dictionary<string, Matrix> Traverse();
    }
}

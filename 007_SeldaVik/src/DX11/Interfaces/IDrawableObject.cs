namespace SeldaVik.DX11.Interfaces
{
    using SeldaVik.DX11.SceneGraph;
    using SharpDX;

    /// <summary>
    /// Defines an drawable object.
    /// </summary>
    public interface IDrawableObject
    {
        /// <summary>
        /// The index identifies which instance or element of the object is being drawn.
        /// </summary>
        void DrawGeometry(SceneGraphSettings sceneSettings, Matrix world, int index);
    }
    
    /// <summary>
    /// Defines an drawable object.
    /// </summary>
    public interface IDrawableObject<TData> : IDrawableObject
    {
        TData Data { get; }
    }
}

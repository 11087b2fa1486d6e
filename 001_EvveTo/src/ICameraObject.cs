using SharpDX;

namespace EvveTo
{
    /// <summary>
    /// The camera a post processor reads: its planes, matrices and their inverses.
    /// </summary>
    public interface ICameraObject
    {
        float NearPlane { get; }
        float FarPlane { get; }

        Matrix View { get; }
        Matrix Projection { get; }
        Matrix ViewProjection { get; }

        Matrix InverseView { get; }
    }
}

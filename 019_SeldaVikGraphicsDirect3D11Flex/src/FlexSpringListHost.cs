using SeldaVik.Core.Collections;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    /// <summary>
    /// Host-side spring staging: two particle indices, a rest length and a stiffness per spring.
    /// The rest length is the distance between the two particles when the spring is appended.
    /// </summary>
    public class FlexSpringListHost
    {
        StructList<int> indices;
        StructList<float> restLengths;
        StructList<float> stiffness;

        public int SpringCount => restLengths.Count;

        public FlexSpringListHost(int capacity)
        {
            indices = new StructList<int>(capacity * 2);
            restLengths = new StructList<float>(capacity);
            stiffness = new StructList<float>(capacity);
        }

        public void Append(StructList<Vector4> positions, int from, int to, float stiffness)
        {
            indices.Add(from);
            indices.Add(to);
            restLengths.Add(Vector3.Distance((Vector3)positions[from], (Vector3)positions[to]));
            this.stiffness.Add(stiffness);
        }

        public void Update(Solver solver)
        {
            if (SpringCount > 0)
            {
                solver.SetSprings(indices.InternalArray, restLengths.InternalArray, stiffness.InternalArray, SpringCount);
            }
        }

        public void Reset()
        {
            indices.Clear();
            restLengths.Clear();
            stiffness.Clear();
        }
    }
}

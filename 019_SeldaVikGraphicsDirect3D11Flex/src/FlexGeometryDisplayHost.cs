/*
 * Holds the index list that display geometry draws from and the descriptions that split it into
 * regions. Each description's StartIndex and IndexCount refer to positions in geometryIndices.
 * Reset clears both lists, while SetCapacity resizes only the index list.
 */
using SeldaVik.Core.Collections;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public class FlexGeometryDisplayHost
    {
        public StructList<int> geometryIndices;
        public StructList<GeometryDisplayDescription> geometryDescriptions;

        public FlexGeometryDisplayHost(int capacity)
        {
            geometryIndices = new StructList<int>(capacity);
            geometryDescriptions = new StructList<GeometryDisplayDescription>();
        }

        public void SetCapacity(int newCapacity)
        {
            geometryIndices.SetCapacity(newCapacity);
        }

        public void AddGeometry(GeometryDisplayDescription desc)
        {
            geometryDescriptions.Add(desc);
        }

        public void Append(int index)
        {
            geometryIndices.Add(index);
        }

        public void Reset()
        {
            geometryIndices.Clear();
            geometryDescriptions.Clear();
        }
    }
}

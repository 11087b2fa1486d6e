using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Indices accumulate in call order; Data exposes the live list, so outside changes affect
    /// later appends.
    /// </summary>
    public class IntListIndexAppender
    {
        /// <summary>
        /// Список индексов.
        /// </summary>
        private StructList<int> data;
        public StructList<int> Data { get { return data; } }

        public IntListIndexAppender()
        {
            this.data = new StructList<int>();
        }

        /// <summary>
        /// Создается новый экземпляр IntListIndexAppender.
        /// </summary>
        /// <param name="initialCapacity">количество индексов</param>
        public IntListIndexAppender(int initialCapacity)
        {
            this.data = new StructList<int>(initialCapacity);
        }

        /// <summary>
        /// Adds one index pair, so a list filled only by this method always holds an even count of
        /// indices.
        /// </summary>
        public void Append(int index1, int index2)
        {
            this.data.Add(index1);
            this.data.Add(index2);
        }

        /// <summary>
        /// Временно создан для того, чтобы на экран можно было выводить многоугольники с дырками. Работает корректно лишь с треугольниками, по контуру образующие многогранник
        /// </summary>
        public void AddRangeAndRestartFlag(int[] elements)
        {
            this.data.AddRange(elements);
            // int.MinValue marks the end of the run as a restart flag; callers reading Data must
            // treat it as a separator, not a vertex index.
            this.data.Add(int.MinValue);
        }

        public void Append(Int3 indices)
        {
            this.data.Add(indices.X);
            this.data.Add(indices.Y);
            this.data.Add(indices.Z);
        }
    }
}

/*
 * Stores inflatable entries as five parallel lists: offset, count, volume, pressure and scale.
 * Each Append adds one item to every list, so index k in each list describes the same inflatable,
 * and Reset clears all five together.
 */
using System;
using SeldaVik.Core.Collections;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public class FlexInflatableHost
    {
        private StructList<int> offset;
        private StructList<int> count;
        private StructList<float> volume;
        private StructList<float> pressure;
        private StructList<float> scale;

        public FlexInflatableHost(int capacity)
        {
            offset = new StructList<int>(capacity);
            count = new StructList<int>(capacity);
            volume = new StructList<float>(capacity);
            pressure = new StructList<float>(capacity);
            scale = new StructList<float>(capacity);
        }

        public void Append(int offset, int count, float volume, float pressure, float scale)
        {
            this.offset.Add(offset);
            this.count.Add(count);
            this.volume.Add(volume);
            this.pressure.Add(pressure);
            this.scale.Add(scale);
        }

        public void SetPressure(int index, float pressure)
        {
            // An index at or past the number of appended entries is ignored rather than added.
            if(index < this.pressure.Count)
            {
                this.pressure[index] = pressure;
            }
        }

        public void Update(Solver solver)
        {
        }
        public void Reset()
        {
            offset.Clear();
            count.Clear();
            volume.Clear();
            pressure.Clear();
            scale.Clear();
        }
    }
}

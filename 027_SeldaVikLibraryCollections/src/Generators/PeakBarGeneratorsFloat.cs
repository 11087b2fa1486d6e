/*
 * Float counterpart of the boolean peak and bar generators. An integer position is wrapped by
 * MathUtils.InfiniteModIndexer into count slots. Peak sets 1 only at that slot, Bar sets 1 at that
 * slot and every earlier slot, and all other slots are 0.
 */
using SharpDX;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Runtime.Attributes;
using MathUtils = SeldaVik.Core.Maths.MathUtils;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Collections.Generators
{
    [ServiceImporter]
    public class PeakBarGeneratorsFloat
    {
        /// <summary>
        /// Written by both Peak and Bar, so a spread returned by one is overwritten by the next
        /// call to either.
        /// </summary>
        Spread<float> data = new Spread<float>();

        [Metadata("flt.library.collections.generators.peakfloat", "Peak", "Generators", SubCategory = "Float", Author = "nodesmith", HeaderKey = "")]
        [Operator(false)]
        [IfAnyChanged]
        public Spread<float> Peak(int input, [Default(1)] int count)
        {
            data.SliceCount = count;
            int index = MathUtils.InfiniteModIndexer(input, count);

            for (int i = 0; i < count; i++)
            {
                data[i] = (index == i) ? 1f : 0f;
            }
            return data;
        }

        [Metadata("flt.library.collections.generators.barfloat", "Bar", "Generators", SubCategory = "Float", Author = "nodesmith", HeaderKey = "")]
        [Operator(false)]
        public Spread<float> Bar(int input, [Default(1)] int count)
        {
            data.SliceCount = count;
            int index = MathUtils.InfiniteModIndexer(input, count);

            for (int i = 0; i < count; i++)
            {
                // For index 1 and count 4, Bar gives 1, 1, 0, 0.
                data[i] = (index >= i) ? 1f : 0f;
            }
            return data;
        }

        public enum Mode
        {
            Peak,
            Bar,
            PeakInclusive,
            BarInclusive
        }
    }
}

/*
 * Turns an integer position into a boolean spread of count slots. Peak marks only the slot at that
 * position, Bar marks it and every slot before it, and Histo chooses one of these or an inclusive
 * variant by mode. The position is wrapped into range by MathUtils.InfiniteModIndexer. Peak and
 * Bar both write into the shared data spread and return it, so a spread they return is rewritten
 * by the next call.
 */
using SharpDX;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using MathUtils = SeldaVik.Core.Maths.MathUtils;

namespace SeldaVik.Library.Collections.Generators
{
    [Stateful]
    public class PeakBarGenerators
    {
        Spread<bool> data = new Spread<bool>();
        /// <summary>
        /// Holds the inclusive variants' results, which are copied out of data after data has been
        /// computed one slot larger.
        /// </summary>
        Spread<bool> dataExpand = new Spread<bool>();

        [Metadata("flt.library.collections.generators.peak", "Peak", "Generators", Author = "nodesmith", HeaderKey = "")]
        [Operator(false)]
        [IfAnyChanged]
        public Spread<bool> Peak(int input, [Default(1)] int count)
        {
            data.SliceCount = count;
            int index = MathUtils.InfiniteModIndexer(input, count);

            for (int i = 0; i < count; i++)
            {
                data[i] = (index == i) ? true : false;
            }
            return data;
        }

        [Metadata("flt.library.collections.generators.bar", "Bar", "Generators", Author = "nodesmith", HeaderKey = "")]
        [Operator(false)]
        public Spread<bool> Bar(int input, [Default(1)] int count)
        {
            data.SliceCount = count;
            int index = MathUtils.InfiniteModIndexer(input, count);

            for (int i = 0; i < count; i++)
            {
                // For index 2 and count 5 this gives true, true, true, false, false.
                data[i] = (index >= i) ? true : false;
            }
            return data;
        }

        [Metadata("flt.library.collections.generators.histo", "Histo", "Generators", Author = "nodesmith", HeaderKey = "")]
        [Operator(false)]
        public Spread<bool> Histo(int input, [Default(1)] int count, Mode mode)
        {
            if (mode == Mode.Peak)
            {
                return Peak(input, count);
            }
            else if (mode == Mode.Bar)
            {
                return Bar(input, count);
            }
            else if (mode == Mode.PeakInclusive)
            {
                // Peak or Bar is run over count+1 slots and slot 0 is dropped, so the output is
                // that larger result shifted down by one position.
                Peak(input, count + 1);

                dataExpand.SliceCount = count;
                for (int i = 0; i < count; i++)
                {
                    dataExpand[i] = data[i + 1];
                }
                return dataExpand;
            }
            else // barinclusive
            {
                Bar(input, count + 1);

                dataExpand.SliceCount = count;
                for (int i = 0; i < count; i++)
                {
                    dataExpand[i] = data[i + 1];
                }
                return dataExpand;
            }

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

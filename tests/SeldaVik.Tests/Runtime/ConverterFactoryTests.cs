/*
 * Checks converter factories that turn pin values from one type into another. They cover scalar
 * widenings, packing float spreads into vectors and colours, wrapping a scalar in a spread or list
 * and the reverse, formatting ints as strings, and an element-type cast between spreads. Each
 * factory is first asked CanConvert for a type pair, then builds a converter that is applied to
 * one value. The string parameter converter that saves and loads array pin values is checked
 * alongside.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime.Converters;
using SeldaVik.Runtime.Converters.Spreads;
using SharpDX;
using Xunit;

namespace SeldaVik.Tests.Runtime
{
    public class ConverterFactoryTests
    {
        /// <summary>
        /// The pair must be accepted before a converter is built, so an unsupported pair fails here
        /// rather than inside CreateConverter.
        /// </summary>
        private static object Convert(ITypeConverterFactory factory, Type from, Type to, object value)
        {
            Assert.True(factory.CanConvert(from, to));
            return factory.CreateConverter(from, to).Convert(value);
        }

        [Fact]
        public void WideningFactoriesConvertAndMatchOnlyTheirExactPair()
        {
            Assert.Equal(3f, Convert(new IntToFloatConverterFactory(), typeof(int), typeof(float), 3));
            Assert.Equal(0.5d, Convert(new FloatToDoubleConverterFactory(), typeof(float), typeof(double), 0.5f));
            // A short source is rejected even though short widens to double, so matching is on the
            // exact type pair only.
            Assert.False(new IntToDoubleConverterFactory().CanConvert(typeof(short), typeof(double)));
        }

        [Fact]
        public void SpreadOfFloatsPacksIntoVectorsWrappingThePartialLastGroup()
        {
            // Four floats, with a slice count of 4.
            var floats = new Spread<float>(new[] { 1f, 2f, 3f, 4f }, 4);
            var vectors = (Spread<Vector3>)Convert(new SpreadFloatToVector3ConverterFactory(),
                typeof(Spread<float>), typeof(Spread<Vector3>), floats);

            Assert.Equal(2, vectors.SliceCount);
            // Four floats make ceil(4 / 3) = 2 vectors; the second begins at the fourth float and
            // wraps to the start for its missing parts, giving (4, 1, 2).
            Assert.Equal(new Vector3(4f, 1f, 2f), vectors[1]);
        }

        [Fact]
        public void AnEmptyFloatSpreadGivesNoColours()
        {
            // An empty spread gives an empty spread rather than a single default colour.
            var colours = (Spread<Color4>)Convert(new SpreadFloatToColor4ConverterFactory(), typeof(Spread<float>), typeof(Spread<Color4>), new Spread<float>());
            Assert.Equal(0, colours.SliceCount);
        }

        [Fact]
        public void SpreadAndScalarConvertBothWays()
        {
            var spread = (Spread<int>)Convert(new ScalarToSpreadConverterFactory(), typeof(int), typeof(Spread<int>), 7);
            Assert.Equal(new[] { 7 }, spread);
            // A scalar asked for as a read-only list comes back as a List<int> holding that one
            // value.
            Assert.Equal(new[] { 7 }, Assert.IsType<List<int>>(Convert(new ScalarToReadOnlyListConverterFactory(), typeof(int), typeof(List<int>), 7)));
            // An empty spread turns into the element type's default, 0 for int.
            Assert.Equal(0, Convert(new SpreadToScalarConverterFactory(), typeof(Spread<int>), typeof(int), new Spread<int>()));
            // The int is read as seconds: 90 gives one and a half minutes.
            Assert.Equal(TimeSpan.FromSeconds(90), Convert(new SecondsToTimeSpanConverterFactory(), typeof(int), typeof(TimeSpan), 90));
        }

        [Fact]
        public void ArrayPinValuesSaveEveryFloatAndLoadWithoutTheirOwnSerializer()
        {
            var converter = new SeldaVik.Runtime.Serialization.StringParameterConverter();
            // Each float is kept, joined by semicolons; a whole value is written without a decimal
            // part.
            Assert.Equal("1;2.5", converter.Serialize(new[] { 1f, 2.5f }));
            // A single value with no separator loads as a one-element int array.
            Assert.Equal(new[] { 4 }, converter.Deserialize(typeof(int[]), "4"));
        }

        [Fact]
        public void IntListFormatsToStringsWhenItIsNoArray()
        {
            // The source is a List<int> seen through IReadOnlyList<int>, so the factory handles
            // lists that are not arrays.
            var strings = Convert(new IntArrayToStringArrayFormatConverterFactory(), typeof(IReadOnlyList<int>),
                typeof(IReadOnlyList<string>), new List<int> { 4, 2 });
            Assert.Equal(new[] { "4", "2" }, strings);
        }

        [Fact]
        public void InnerTypeCastIsWeakAndOnlyWidensReferenceElements()
        {
            var factory = new SpreadInnerTypeAssignConverterFactory();
            var priority = (ConverterFactoryPriorityAttribute)Attribute.GetCustomAttribute(factory.GetType(), typeof(ConverterFactoryPriorityAttribute));
            // Its priority must compare above Default, which the test name treats as weak.
            Assert.True(priority.Priority.CompareTo(TypeConverterFactoryPriority.Default) > 0);
            // Int elements are value types, so widening to object is refused, and narrowing object
            // elements to string is refused too.
            Assert.False(factory.CanConvert(typeof(Spread<int>), typeof(Spread<object>)));
            Assert.False(factory.CanConvert(typeof(Spread<object>), typeof(Spread<string>)));

            var items = new Spread<string>(new[] { "a", "b" }, 2);
            // String elements come through as object elements in the same order.
            var objects = (Spread<object>)Convert(factory, typeof(Spread<string>), typeof(Spread<object>), items);
            Assert.Equal(new object[] { "a", "b" }, objects);
        }
    }
}

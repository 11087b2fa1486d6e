using System.Reflection;
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime.Reflection;
using Xunit;

namespace SeldaVik.Tests.Runtime
{
    public class ReflectionUtilitiesTests
    {
        private static void Operator(int sliceCount, float rawHTMLValue, [Name("Given")] int other, int input2Mode = 3) { }

        [Fact]
        public void PinNamesComeFromTheNameAttributeOrTheSpacedParameterName()
        {
            var p = typeof(ReflectionUtilitiesTests).GetMethod(nameof(Operator), BindingFlags.NonPublic | BindingFlags.Static).GetParameters();

            Assert.Equal("Slice Count", p[0].ParameterName());
            Assert.Equal("Raw HTML Value", p[1].ParameterName());
            Assert.Equal("Given", p[2].ParameterName());
            Assert.Equal("Input2 Mode", p[3].ParameterName());
            Assert.True(p[3].TryParameterDefaultValue(out object value));
            Assert.Equal(3, value);
        }
    }
}

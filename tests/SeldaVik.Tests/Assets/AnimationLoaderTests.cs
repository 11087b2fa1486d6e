using Assimp;
using SeldaVik.Nodes.Rigging;
using Xunit;

namespace SeldaVik.Tests.Assets
{
    public class AnimationLoaderTests
    {
        /// <summary>
        /// A node's translation keys become a curve in the animation's ticks: linear between keys,
        /// holding the first and last key outside them.
        /// </summary>
        [Fact]
        public void TranslationCurveInterpolatesBetweenKeysAndHoldsOutside()
        {
            var channel = new NodeAnimationChannel { NodeName = "arm" };
            channel.PositionKeys.Add(new VectorKey { Time = 1, Value = new Vector3D(0, 0, 0) });
            channel.PositionKeys.Add(new VectorKey { Time = 3, Value = new Vector3D(4, 2, 0) });
            var animation = new Animation { DurationInTicks = 3 };
            animation.NodeAnimationChannels.Add(channel);

            var curve = AnimationLoader.LoadTranslation(animation)["arm"];

            Assert.Equal(new SharpDX.Vector3(1, 0.5f, 0), curve.GetValue(1.5f));
            Assert.Equal(SharpDX.Vector3.Zero, curve.GetValue(0));
            Assert.Equal(new SharpDX.Vector3(4, 2, 0), curve.GetValue(5));
        }
    }
}

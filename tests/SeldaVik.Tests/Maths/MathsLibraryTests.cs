/*
 * Tests mathematics library code: arithmetic operators, an octree point query, one-euro, linear
 * and spherical filters, transforms, 2D and 3D helpers, a packed animation curve and a B-spline
 * patch. Each test calls the library directly and checks its result against values worked out by
 * hand. Two tests find an operator through the system name in its MetadataAttribute and call it by
 * reflection. Floating-point results are compared to a fixed number of decimals or within a small
 * tolerance.
 */
using System;
using System.Reflection;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Maths.Filters;
using SeldaVik.Library.Animation;
using SeldaVik.Library.Maths;
using SeldaVik.Library.Maths.Spatial;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using Xunit;

namespace SeldaVik.Tests.Maths
{
    public class MathsLibraryTests
    {
        [Fact]
        public void OperatorsFoundByTheirMetadataRunAsBound()
        {
            // The program finds an operator by the system name on its [Metadata].
            MethodInfo add = Array.Find(typeof(Arithmetic).GetMethods(), m =>
                m.GetCustomAttribute<MetadataAttribute>()?.SystemName == "flt.library.base.arithmetic.addfloat");
            // Invoke returns the sum boxed as an object; 2 + 3 gives 5.
            Assert.Equal(5f, add.Invoke(null, new object[] { 2f, 3f }));

            // The test expects sine of 90 to be 1 to five decimals, so this Sin takes degrees.
            Assert.Equal(1f, Trigonometry.Sin(90), 5);
            // A slice index of -1 over a count of 3 is expected to give 2, the last index.
            Assert.Equal(2f, Arithmetic.SliceIndex(-1, 3));
        }

        [Fact]
        public void OctTreeConnectFindsPointsNearAPositionOffTheZeroPlane()
        {
            // One point lies at z = 1 and the other at z = -1, so neither is on the z = 0 plane.
            var tree = NTrees.FromPoints(new[] { new Vector3(0, 0, 1), new Vector3(1, 1, -1) }, 1);
            MethodInfo connect = Array.Find(typeof(NTrees).GetMethods(), m =>
                m.GetCustomAttribute<MetadataAttribute>()?.SystemName == "flt.automaton.generators.octtree.connectpoints");

            // From the query point (0, 0, 0.9), the first point is 0.1 away and the second about
            // 2.37 away (the square root of 1 + 1 + 3.61), so only the first falls within 0.5.
            var segments = (System.Collections.Generic.List<Segment3>)connect.Invoke(null, new object[] { tree, new[] { new Vector3(0, 0, 0.9f) }, 0.5f });

            // Assert.Single requires exactly one segment, and its To end must be the near tree
            // point.
            Assert.Equal(new Vector3(0, 0, 1), Assert.Single(segments).To);
        }

        [Fact]
        public void OneEuroFilterPassesFirstSampleThenSmoothsJitterAndFollowsMoves()
        {
            var node = new OneEuroFilterLibrary();
            var t = TimeSpan.Zero;
            // With no earlier value to blend with, the first sample comes out unchanged.
            Assert.Equal(5f, node.Filter(t, 5f));

            // A still signal with jitter: the output stays far closer to 0 than the samples.
            var filter = new OneEuroFilter(new OneEuroFilterProperties { MinimumCutoff = 1, SlopeCutoff = 0 });
            // This step primes the filter at 0 before the jitter starts.
            filter.Step(0, 60);
            for (int i = 0; i < 60; i++)
                filter.Step(i % 2 == 0 ? 1f : -1f, 60);
            // With a minimum cutoff of 1 and no slope term, the output stays within ±0.2 though
            // every sample is ±1.
            Assert.InRange(filter.CurrentValue, -0.2f, 0.2f);

            // A larger slope opens the cutoff on a fast move, so there is less lag.
            var slow = new OneEuroFilter(new OneEuroFilterProperties { SlopeCutoff = 0 });
            var fast = new OneEuroFilter(new OneEuroFilterProperties { SlopeCutoff = 1 });
            for (int i = 0; i < 10; i++)
            {
                // Both filters get the same ramp, 0, 10, ... 90; with SlopeCutoff 0, the slow
                // filter's cutoff never opens.
                slow.Step(i * 10f, 60);
                fast.Step(i * 10f, 60);
            }
            // Both outputs lag behind a rising input, so the larger value is the one closer to the
            // latest sample, 90.
            Assert.True(fast.CurrentValue > slow.CurrentValue);

            // On a move along one axis the vector form gives the scalar filter's values.
            var vector = new OneEuroFilter3(new OneEuroFilterProperties());
            var scalar = new OneEuroFilter(new OneEuroFilterProperties());
            for (int i = 0; i < 10; i++)
            {
                // Only X moves, as i squared, so the move speeds up; Y and Z stay 0.
                vector.Step(new Vector3(i * i, 0, 0), 30);
                scalar.Step(i * i, 30);
            }
            // The vector filter's X must match the scalar filter to four decimals.
            Assert.Equal(scalar.CurrentValue, vector.CurrentValue.X, 4);
        }

        [Fact]
        public void LinearAndSphericalFiltersReachTheTargetInTheFilterTime()
        {
            var node = new LinearFilterLibrary();
            // The same node is fed elapsed times of 0, 0.5, 1 and 2 seconds toward a target of 10,
            // with a filter time of 1. At time zero it is still at 0.
            Assert.Equal(0f, node.Filter(TimeSpan.Zero, 0f, 1f));
            // Half the filter time gives half the way: 5 of 10.
            Assert.Equal(5f, node.Filter(TimeSpan.FromSeconds(0.5), 10f, 1f), 4);
            Assert.Equal(10f, node.Filter(TimeSpan.FromSeconds(1.0), 10f, 1f), 4);
            // Past the filter time, the output stays at the target instead of overshooting.
            Assert.Equal(10f, node.Filter(TimeSpan.FromSeconds(2.0), 10f, 1f), 4);

            var target = Quaternion.RotationAxis(Vector3.UnitY, MathUtil.PiOverTwo);
            var spherical = new SphericalFilter(Quaternion.Identity, 1f) { Target = target };
            // Half of a 1-second filter time covers half of the 90-degree turn, leaving the
            // current rotation at 45 degrees (π/4).
            spherical.Step(0.5f);
            Assert.Equal(MathUtil.PiOverFour, spherical.Current.Angle, 3);
            spherical.Step(0.5f);
            // The second half step arrives exactly at the target.
            Assert.Equal(target, spherical.Current);
        }

        [Fact]
        public void PowerWithANegativeExponentGivesTheReciprocal()
        {
            // 2 to the power -1 is 1/2 and 4 to the power -1 is 1/4.
            Assert.Equal(0.5f, Arithmetic.Pow(2f, -1f));
            Assert.Equal(0.25f, Arithmetic.Pow(4f, -1f));
        }

        [Fact]
        public void CenterTurnsTheTransformAroundTheGivenPoint()
        {
            // A quarter turn about z around (1,0,0) takes (2,0,0) to (1,1,0).
            Matrix m = Transforms.Center(Matrix.RotationZ(MathUtil.PiOverTwo), new Vector3(1, 0, 0));
            // The pivot moves to the origin first: (2,0,0) becomes (1,0,0), turns to (0,1,0), then
            // moves back to (1,1,0).
            Vector3 p = Vector3.TransformCoordinate(new Vector3(2, 0, 0), m);
            Assert.Equal(1f, p.X, 4);
            Assert.Equal(1f, p.Y, 4);
        }

        [Fact]
        public void PerspectiveOffCenterWithItsDefaultsProjectsAPointInFrontOfIt()
        {
            // The window spans -1..1 at distance 1, so (0.5,0.5,5) lands at (0.1,0.1) inside the depth range.
            Vector3 p = Vector3.TransformCoordinate(new Vector3(0.5f, 0.5f, 5), Transforms.PerpectiveOffCenter());
            // After the perspective divide by the depth 5, 0.5 becomes 0.1 on both axes.
            Assert.Equal(0.1f, p.X, 4);
            Assert.Equal(0.1f, p.Y, 4);
            // A Z between 0 and 1 lies inside the Direct3D depth range.
            Assert.InRange(p.Z, 0f, 1f);
        }

        [Fact]
        public void SegmentsPolarAndEulerKeepTheirGeometry()
        {
            // The segment runs straight up from (1,1) to (1,4), 3 units long.
            var segment = Segments2d.Join(new Vector2(1, 1), new Vector2(1, 4));
            // Direction is normalised: a length of 3 along y becomes (0,1).
            Assert.Equal(new Vector2(0, 1), Segments2d.Direction(segment));
            // The segment's matrix takes unit Y to the segment's end point (1,4,0).
            Vector3 top = Vector3.TransformCoordinate(Vector3.UnitY, Segments2d.AxisAngle(segment));
            Assert.True(Vector3.NearEqual(new Vector3(1, 4, 0), top, new Vector3(1e-4f)));

            Vector2 crossing;
            // The diagonals of the square from 0 to 2 cross at its centre (1,1).
            Assert.True(MathUtils.IntersectLine(new Vector2(0, 0), new Vector2(2, 2), new Vector2(0, 2), new Vector2(2, 0), out crossing));
            Assert.Equal(new Vector2(1, 1), crossing);
            // These two lines, y = 0 and y = 1, are parallel, so no crossing is found.
            Assert.False(MathUtils.IntersectLine(Vector2.Zero, Vector2.UnitX, Vector2.UnitY, new Vector2(1, 1), out crossing));

            var direction = new Vector3(1, 2, -3);
            Vector3 polar = MathUtils.Polar(direction);
            // Converting to polar and back must give the direction again within 1e-4.
            Assert.True(Vector3.NearEqual(direction, MathUtils.Cartesian(polar.X, polar.Y, polar.Z), new Vector3(1e-4f)));

            Vector3 euler = MathUtils.ToEuler(Quaternion.RotationYawPitchRoll(0.3f, -0.4f, 0.5f));
            // Yaw 0.3, pitch -0.4, roll 0.5 come back ordered as (pitch, yaw, roll) in X, Y and Z.
            Assert.True(Vector3.NearEqual(new Vector3(-0.4f, 0.3f, 0.5f), euler, new Vector3(1e-4f)));

            // In x, 0.05 and 0.95 are 0.9 apart, which wraps to 0.1 on the unit torus; y differs
            // by 0.1; so the result is 0.01 + 0.01 = 0.02.
            Assert.Equal(0.02f, MathUtils.ToroidalDistanceSquared(new Vector2(0.05f, 0.5f), new Vector2(0.95f, 0.4f)), 4);
        }

        [Fact]
        public void PackedCurveFindsTheSameKeyByScanAndBySearch()
        {
            // Keys at times 0, 1 and 3, with values 0, 2 and 6 on each axis.
            var steps = new SeldaVik.Core.Maths.Animation.Curves.AnimationSteps<Vector3>(
                new[] { 0f, 1f, 3f }, new[] { Vector3.Zero, new Vector3(2), new Vector3(6) });
            var scanned = new SeldaVik.Core.Maths.Animation.Vector3PackedAnimationCurve(steps);
            // The same steps with an extra 0 argument; the test expects both curves to give the
            // same value.
            var searched = new SeldaVik.Core.Maths.Animation.Vector3PackedAnimationCurve(steps, 0);
            // At 1.5, a quarter of the way from key 1 to key 3: 2 + 0.25 × 4 = 3.
            Assert.Equal(new Vector3(3), scanned.GetValue(1.5f));
            Assert.Equal(new Vector3(3), searched.GetValue(1.5f));
            Assert.Equal(1, steps.FindIndexLinear(1f));
            // A time past the last key gives the last index, 2.
            Assert.Equal(2, steps.FindIndexLinear(5f));
        }

        [Fact]
        public void BSplinePatchPassesThroughClampedCorners()
        {
            var points = new Vector3[9];
            for (int j = 0; j < 3; j++)
                for (int i = 0; i < 3; i++)
                    points[j * 3 + i] = new Vector3(i, j, i == 1 && j == 1 ? 3 : 0);
            var patch = new BSplinePatch(3, 3, points, 2, 2, false, true);
            Assert.Equal(new Vector3(0, 0, 0), patch.GetPosition(0, 0));
            // At the far corner (1,1), the patch lands on the last control point (2,2,0).
            Assert.Equal(new Vector3(2, 2, 0), patch.GetPosition(1, 1));
            // Centre of a quadratic Bezier patch: the middle point weighs (1/2)^2.
            Assert.Equal(new Vector3(1, 1, 0.75f), patch.GetPosition(0.5f, 0.5f));
        }
    }
}

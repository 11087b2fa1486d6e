/*
 * Tests Direct2D render delegates on a hardware Direct3D device with BGRA support: nested
 * transforms and brush creation, transform push modes, slice range selection and path geometry
 * building. Each test draws through an ImmediateRenderer begun on a fresh bitmap. Probe delegates
 * record where the current transform sends the origin, so the order and composition of transforms
 * can be checked.
 */
using System.Collections.Generic;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct2D;
using SeldaVik.Library.Graphics.Direct2D;
using SeldaVik.Library.Graphics.Direct2D.RenderItems;
using SharpDX;
using SharpDX.Direct2D1;
using Xunit;

namespace SeldaVik.Tests.Graphics
{
    public class Direct2DTests
    {
        // As DX11Module builds the context and Direct2DRenderer the renderer.
        private static ImmediateRenderer NewRenderer()
        {
            var device = new SharpDX.Direct3D11.Device(SharpDX.Direct3D.DriverType.Hardware, SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport);
            var context = new Direct2DRenderContext(device.QueryInterface<SharpDX.DXGI.Device>());
            var renderer = new ImmediateRenderer(context);
            // Returned already begun, so tests can draw at once; only the first test calls End.
            renderer.Begin(context.CreateBitmap(null, SharpDX.DXGI.Format.B8G8R8A8_UNorm, false));
            return renderer;
        }

        private static RenderDelegate Probe(List<Vector2> seen)
        {
            // Maps the origin through the current transform, so a pure translation shows up as its
            // offset: translate 10 under a scale of 2 records (20, 0).
            return r => seen.Add(Matrix3x2.TransformPoint(r.RenderTarget.Transform, Vector2.Zero));
        }

        [Fact]
        public void NestedTransformsComposeInnerFirstAndDrawWithTheFactoryBrush()
        {
            var seen = new List<Vector2>();
            var brushes = new List<Brush>();
            BrushFactoryDelegate solid = SolidBrush.MakeSolid(new Color4(1, 0, 0, 1));
            // Keeps every brush the factory makes, so the single-item assert shows the fill asked
            // for exactly one brush.
            BrushFactoryDelegate recording = r => { var b = solid(r); brushes.Add(b); return b; };
            var inner = TransformItems.Apply(new Spread<RenderDelegate>(new[] { Probe(seen) }),
                new Spread<Matrix3x2>(new[] { Matrix3x2Functions.Translate(new Vector2(10, 0)) }), true, false);
            // Draws the rectangle, then scale 2 around translate 10 around a probe, then a probe
            // outside both. The inner probe sees the translation first, then the scale:
            // (0,0)→(10,0)→(20,0); the outer probe records (0,0), so the transforms were undone
            // after their items.
            var scene = CombineLayer.Group(true,
                ShapeDrawer.FillRectangle(true, new RectangleF(0, 0, 5, 5), recording),
                TransformItems.Apply(new Spread<RenderDelegate>(new[] { inner }),
                    new Spread<Matrix3x2>(new[] { Matrix3x2Functions.Scaling(new Vector2(2, 2)) }), true, false),
                Probe(seen));

            var renderer = NewRenderer();
            scene(renderer);
            renderer.End();

            Assert.Equal(new[] { new Vector2(20, 0), Vector2.Zero }, seen);
            var brush = Assert.IsType<SolidColorBrush>(Assert.Single(brushes));
            Assert.Equal(1f, brush.Color.R);
            // The brush was made for the renderer's own target.
            Assert.Same(renderer.RenderTarget, brush.RenderTarget);
        }

        [Fact]
        public void TransformModesReplaceOrComposeOnEitherSide()
        {
            var renderer = NewRenderer();
            var translate = Matrix3x2.Translation(10, 0);
            var scale = Matrix3x2.Scaling(2);
            // Base transform scale 2; each push below is measured on point (1,1) and then popped.
            renderer.PushTransform(scale, TransformMode.Absolute);

            renderer.PushTransform(translate, TransformMode.PreAbsolute);
            // (1,1) is scaled to (2,2), then moved to (12,2): the scale acts first.
            Assert.Equal(new Vector2(12, 2), Matrix3x2.TransformPoint(renderer.RenderTarget.Transform, new Vector2(1, 1)));
            renderer.PopTransform();
            renderer.PushTransform(translate, TransformMode.PostAbsolute);
            // (1,1) is moved to (11,1), then scaled to (22,2): the translation acts first.
            Assert.Equal(new Vector2(22, 2), Matrix3x2.TransformPoint(renderer.RenderTarget.Transform, new Vector2(1, 1)));
            renderer.PopTransform();
            renderer.PushTransform(translate, TransformMode.Absolute);
            // Absolute replaces the scale, so (1,1) is only moved to (11,1).
            Assert.Equal(new Vector2(11, 1), Matrix3x2.TransformPoint(renderer.RenderTarget.Transform, new Vector2(1, 1)));
            renderer.PopTransform();

            // Popping restores the base scale exactly.
            Assert.Equal(scale, (Matrix3x2)renderer.RenderTarget.Transform);
        }

        [Fact]
        public void RangeAndSliceNodesRenderTheSlicesTheyPick()
        {
            var order = new List<int>();
            // Three slices, the middle one null, so only 0 and 2 can appear in order.
            var input = new Spread<RenderDelegate>(new RenderDelegate[] { r => order.Add(0), null, r => order.Add(2) });
            var output = new Spread<RenderDelegate>();
            var renderer = NewRenderer();

            // The single count 2 is reused for both starts, and both ranges are rendered by the
            // one output delegate output[0].
            RangeLayer.Apply(input, new Spread<int>(new[] { 0, 4 }), new Spread<int>(new[] { 2 }), output);
            output[0](renderer);
            Assert.Equal(new[] { 0, 2 }, order); // 0..2 then 4..6, wrapping to 1..3; slice 1 is null

            order.Clear();
            RangeLayer.Apply(input, new Spread<int>(new[] { 5 }), output);
            output[0](renderer);
            // Together the start-5 call and this empty-start call add only slice 2; RenderAll then
            // adds 0 and 2, passing over the null slice.
            RangeLayer.Apply(input, new Spread<int>(), output);
            output[0](renderer);
            input.RenderAll(renderer);
            Assert.Equal(new[] { 2, 0, 2 }, order);
        }

        [Fact]
        public void PathGeometryTakesItsItemsInOrderSkippingNullsAndReplacesTheLastOne()
        {
            var items = new FactoryItems(new SharpDX.Direct2D1.Factory());
            // One-slice output spread that each MakePathGeometry call writes into.
            var geometry = new Spread<Geometry>(1);
            var path = new Spread<PathItemDelegate>(new[]
            {
                Combine.Line(new Vector2(1, 0)),
                null,
                Combine.QuadraticBezier(new Vector2(1, 1), new Vector2(0, 1)),
                Combine.CubicBezier(new Vector2(0, 2), new Vector2(1, 2), new Vector2(1, 3))
            });

            items.MakePathGeometry(new Spread<Vector2>(new[] { Vector2.Zero }), new Spread<FigureBegin>(new[] { FigureBegin.Filled }),
                new Spread<FigureEnd>(new[] { FigureEnd.Closed }), path, geometry);
            var first = geometry[0];
            // A second call with no path items puts a new, empty geometry in slot 0, while first
            // still holds the earlier object for the asserts.
            items.MakePathGeometry(new Spread<Vector2>(new[] { Vector2.Zero }), new Spread<FigureBegin>(new[] { FigureBegin.Filled }),
                new Spread<FigureEnd>(new[] { FigureEnd.Closed }), new Spread<PathItemDelegate>(), geometry);

            var pathGeometry = Assert.IsType<PathGeometry>(first);
            Assert.Equal(1, pathGeometry.FigureCount);
            Assert.Equal(3, pathGeometry.SegmentCount);
            Assert.NotSame(first, geometry[0]);
            Assert.Equal(0, ((PathGeometry)geometry[0]).SegmentCount);
        }
    }
}

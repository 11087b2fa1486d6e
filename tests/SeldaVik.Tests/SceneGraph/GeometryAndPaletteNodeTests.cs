/*
 * Checks registry nodes for geometry, colour palettes and a particle palette behaviour, each made
 * through the shared scene-graph helpers Create and Set. The Quad tests drive the node through
 * Update with scene-graph settings and then inspect or dispose its indexed mesh. The palette tests
 * read the palette's buffer back from the GPU, or link a four-colour palette node to the colorize
 * behaviour and compare the objects that the behaviour holds.
 */
using System.Linq;
using EvveTo.Particles;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.Application;
using SeldaVik.Core.DX11.Renderer;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.Core.Model.Graph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.Nodes;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Nodes.DX11.SceneGraph.Particles.Behaviours;
using SeldaVik.Runtime;
using SeldaVik.Tests.Effects;
using SharpDX;
using SharpDX.Direct3D11;
using Xunit;
using static SeldaVik.Tests.SceneGraph.SceneGraphNodes;

namespace SeldaVik.Tests.SceneGraph
{
    public class GeometryAndPaletteNodeTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so the program data folder is selected before
        /// every test.
        /// </summary>
        public GeometryAndPaletteNodeTests()
        {
            ProgramDataFolder.Use();
        }

        // The registry's Quad (flt.dx11.sg.stdgeom.Quad) builds its mesh for the size on its
        // pin, and builds it again when the pin changes.
        [Fact]
        public void QuadNodeBuildsItsMeshForItsSizePinAndRebuildsItWhenThePinChanges()
        {
            using (var device = new RenderDevice(DeviceCreationFlags.None, 0))
            using (var context = new RenderContext(device))
            {
                var flare = new FlareApplicationContext(new CompositeLogger(), AppMode.Embedded);
                var quad = Create(device, context, flare, "flt.dx11.sg.stdgeom.Quad");
                var node = (IGeometryObject)quad.Instance;
                var settings = new SceneGraphSettings(device) { RenderContext = context };
                Set(quad, "Size", new Vector2(2, 4));
                // A size of 2 × 4 gives four vertices and a maximum corner at half the size, (1,
                // 2, 0).
                node.Update(null, settings);

                var mesh = (DX11IndexedGeometry)node.Geometry;
                Assert.Equal(4, mesh.VerticesCount);
                Assert.Equal(new Vector3(1, 2, 0), mesh.BoundingBox.Maximum);

                Set(quad, "Size", new Vector2(1, 1));
                node.Update(null, settings);
                // The changed pin yields a new mesh object rather than resizing the old one; with
                // a size of 1 × 1 the maximum corner moves to (0.5, 0.5, 0).
                Assert.NotSame(mesh, node.Geometry);
                Assert.Equal(new Vector3(0.5f, 0.5f, 0), node.Geometry.BoundingBox.Maximum);
            }
        }

        // The registry's Quad releases its mesh when the node is disposed.
        [Fact]
        public void QuadNodeReleasesItsMeshWhenDisposed()
        {
            using (var device = new RenderDevice(DeviceCreationFlags.None, 0))
            using (var context = new RenderContext(device))
            {
                var quad = Create(device, context, new FlareApplicationContext(new CompositeLogger(), AppMode.Embedded), "flt.dx11.sg.stdgeom.Quad");
                var node = (IGeometryObject)quad.Instance;
                // Update runs without setting Size, so the mesh is built from the pin's default
                // and exists to be released.
                node.Update(null, new SceneGraphSettings(device) { RenderContext = context });
                var mesh = (DX11IndexedGeometry)node.Geometry;

                ((System.IDisposable)quad.Instance).Dispose();

                // The underlying Direct3D buffer of the vertex buffer shows whether the node's
                // Dispose freed the mesh.
                Assert.True(mesh.VertexBuffer.Buffer.IsDisposed);
            }
        }

        // The registry's palette (flt.dx11.sg.res.palette) holds its colours as they are made, before any
        // is changed.
        [Fact]
        public void PaletteNodeHoldsItsDefaultColoursBeforeAnyIsChanged()
        {
            using (var device = new RenderDevice(DeviceCreationFlags.None, 0))
            using (var context = new RenderContext(device))
            {
                var node = Create(device, context, new FlareApplicationContext(new CompositeLogger(), AppMode.Embedded), "flt.dx11.sg.res.palette");
                var palette = (ColorPalette)((IColorPaletteFactory)node.Instance).Palette;
                // ReadBack copies the palette buffer from the GPU, and a fresh palette gives two
                // entries, both white.
                Assert.Equal(new[] { Color4.White, Color4.White }, SeldaVik.Tests.Rendering.ColorPaletteTests.ReadBack(context, palette));
            }
        }

        // The registry's palette behaviour (flt.dx11.sg.particles.fx.colorizepalette) takes the
        // palette of the registry's four-colour palette node (flt.dx11.sg.res.palette4) linked to it.
        [Fact]
        public void ColorizePaletteBehaviourTakesThePaletteOfTheLinkedPaletteNode()
        {
            using (var device = new RenderDevice(DeviceCreationFlags.None, 0))
            using (var context = new RenderContext(device))
            {
                var flare = new FlareApplicationContext(new CompositeLogger(), AppMode.Embedded);
                var palette = Create(device, context, flare, "flt.dx11.sg.res.palette4");
                var colorize = Create(device, context, flare, "flt.dx11.sg.particles.fx.colorizepalette");
                Set(colorize, "Enabled", true);
                // Connects the palette node's IColorPaletteFactory output pin to the behaviour
                // node's sink.
                colorize.Sink.Connect(((SceneGraphPinFactory)palette.PinFactory).BindInterface<IColorPaletteFactory>());

                // The behaviour object is read from the node's own IParticleBehaviourObject output
                // pin.
                var behaviour = (ColorizePalette)((SceneGraphPinFactory)colorize.PinFactory).BindInterface<IParticleBehaviourObject>().Value;
                Assert.True(behaviour.UpdateProperties());
                // After UpdateProperties returns true, Properties.Palette is the very object that
                // the palette node exposes.
                Assert.Same(((IColorPaletteFactory)palette.Instance).Palette, behaviour.Properties.Palette);
                Assert.Equal(4, behaviour.Properties.Palette.Buffer.ElementCount);
                // The four-colour node gives a 4-element buffer, and the behaviour is set to run
                // after emission.
                Assert.Equal(BehaviourMode.PostEmit, behaviour.Mode);
            }
        }
    }
}

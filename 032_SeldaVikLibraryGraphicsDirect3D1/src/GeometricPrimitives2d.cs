/*
 * Builds planar primitives such as rectangles, grids, discs, superformula shapes, rounded
 * rectangles and Bezier patches for the Direct3D11 library. Each method copies its parameters into
 * a description object and passes it to the device's GeometryFactory. The factory returns the
 * Geometry and, through an out parameter, a disposable object that is stored in the geometry
 * field. Every builder calls Dispose first, so the instance holds at most one such object and each
 * new build releases the one kept from the previous call.
 */
using System;
using SharpDX;

using SeldaVik.Graphics.Direct3D11;

using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Attributes;


namespace SeldaVik.Library.Graphics.Direct3D11
{
#pragma warning disable 0282
    [ServiceImporter]
    public class GeometricPrimitives2d : IDisposable
    {
        /// <summary>
        /// Supplies the GeometryFactory that turns each description into GPU geometry.
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Holds the disposable from the most recent factory call; it is null before the first
        /// build and after Dispose. Each builder overwrites it through its out argument.
        /// </summary>
        private IDisposable geometry;

        public GeometricPrimitives2d(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.primitives.rectangle", "Rectangle", "Direct3D11", SubCategory = "Geometry",
            Author = "daldetro", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        public Geometry Rectangle([Default(1f)] Vector2 size, SeldaVik.Core.Graphics.PlaneAxis planeAxis = SeldaVik.Core.Graphics.PlaneAxis.XY, bool buildTangents = false)
        {
            // Releasing before building matters because the out argument overwrites the field;
            // without this call the previous object would never be disposed.
            Dispose();
            // The quad is described by its size alone, and PlaneAxis picks the plane it lies in,
            // XY by default.
            SeldaVik.Core.Graphics.Geometry.Quad data = new SeldaVik.Core.Graphics.Geometry.Quad(size);
            data.PlaneAxis = planeAxis;
            return graphicsDevice.GeometryFactory.CreateQuad(data, buildTangents, out geometry);
        }

        [Metadata("flt.library.graphics.direct3d11.primitives.rectanglearray", "RectangleArray", "Direct3D11", SubCategory = "Geometry",
            Author = "daldetro", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        public Geometry RectangleArray([Default(1f)] Vector2 size, SeldaVik.Core.Graphics.PlaneAxis planeAxis = SeldaVik.Core.Graphics.PlaneAxis.XY, int instanceCount = 1, bool buildTangents = false)
        {
            // Uses the same quad description as Rectangle and also passes instanceCount to the
            // factory.
            Dispose();

            SeldaVik.Core.Graphics.Geometry.Quad data = new SeldaVik.Core.Graphics.Geometry.Quad(size);
            data.PlaneAxis = planeAxis;

            return graphicsDevice.GeometryFactory.CreateQuadArray(data, instanceCount, buildTangents, out geometry);
        }


        [Metadata("flt.library.graphics.direct3d11.primitives.grid", "Grid", "Direct3D11", SubCategory = "Geometry",
            Author = "daldetro", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        public Geometry Grid([Default(1f)] Vector2 size, int resolutionX = 16,
            int resolutionY = 16, SeldaVik.Core.Graphics.PlaneAxis planeAxis = SeldaVik.Core.Graphics.PlaneAxis.XY, SeldaVik.Core.Graphics.Geometry.Grid.PanelType panelType = SeldaVik.Core.Graphics.Geometry.Grid.PanelType.Separated, bool buildTangents = false)
        {
            Dispose();

            // The grid is described by size, per-axis resolution, plane axis and panel type. All
            // of them are passed through unchanged, so validating resolutions is left to the
            // factory.
            SeldaVik.Core.Graphics.Geometry.Grid data = new SeldaVik.Core.Graphics.Geometry.Grid();
            data.PlaneAxis = planeAxis;
            data.Size = size;
            data.ResolutionX = resolutionX;
            data.ResolutionY = resolutionY;
            data.Panel = panelType;
            return graphicsDevice.GeometryFactory.CreateGrid(data, buildTangents, out geometry);
        }

        [Metadata("flt.library.graphics.direct3d11.primitives.icogrid", "IcoGrid", "Direct3D11", SubCategory = "Geometry",
            Author = "daldetro", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        public Geometry IcoGrid([Default(1f)] Vector2 size, int resolutionX = 16, int resolutionY = 16,
            SeldaVik.Core.Graphics.PlaneAxis planeAxis = SeldaVik.Core.Graphics.PlaneAxis.XY, bool buildTangents = false)
        {
            Dispose();

            // Takes the same size, resolution and plane inputs as Grid, but this description has
            // no panel type.
            SeldaVik.Core.Graphics.Geometry.IcoGrid data = new SeldaVik.Core.Graphics.Geometry.IcoGrid();
            data.PlaneAxis = planeAxis;
            data.Size = size;
            data.ResolutionX = resolutionX;
            data.ResolutionY = resolutionY;
            return graphicsDevice.GeometryFactory.CreateIcoGrid(data, buildTangents, out geometry);
        }

        [Metadata("flt.library.graphics.direct3d11.primitives.disc", "Disc", "Direct3D11", SubCategory = "Geometry",
            Author = "daldetro", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        public Geometry Disc([Default(1f)] float cycles, [Default(1f)] float outerRadius, float innerRadius, float phase, [Default(32)] int resolution, bool flatTexture, SeldaVik.Core.Graphics.PlaneAxis planeAxis = SeldaVik.Core.Graphics.PlaneAxis.XY, bool buildTangents = false)
        {
            Dispose();
            // Each disc parameter is copied one to one into the description, including flatTexture
            // into Flat. Range checks on radii or resolution are left to the factory.
            SeldaVik.Core.Graphics.Geometry.Disc disc = new SeldaVik.Core.Graphics.Geometry.Disc();
            disc.Cycles = cycles;
            disc.Flat = flatTexture;
            disc.InnerRadius = innerRadius;
            disc.Phase = phase;
            disc.Resolution = resolution;
            disc.OuterRadius = outerRadius;
            disc.PlaneAxis = planeAxis;
            return graphicsDevice.GeometryFactory.CreateDisc(disc, buildTangents, out geometry);

        }

        [Metadata("flt.library.graphics.direct3d11.primitives.superformula2d", "Superformula2d", "Direct3D11", SubCategory = "Geometry",
            Author = "daldetro", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        public Geometry Superformula2d(
            [Default(1f)] float a,
            [Default(1f)] float b,
            [Default(0f)] float m,
            [Default(1f)] float n1,
            [Default(1f)] float n2,
            [Default(1f)] float n3,
            [Default(1f)] float cycles,
            [Default(1f)] float outerRadius,
            float innerRadius,
            float phase,
            [Default(32)] int resolution,
            bool flatTexture,
            bool buildTangents = false)
        {


            Dispose();
            // This method takes no plane axis, so the description keeps whatever PlaneAxis its
            // constructor gives it. The ring and resolution fields match Disc, and A, B, M, N1, N2
            // and N3 feed the superformula.
            SeldaVik.Core.Graphics.Geometry.Superformula2d superformula = new SeldaVik.Core.Graphics.Geometry.Superformula2d();
            superformula.Cycles = cycles;
            superformula.Flat = flatTexture;
            superformula.InnerRadius = innerRadius;
            superformula.OuterRadius = outerRadius;
            superformula.Phase = phase;
            superformula.Resolution = resolution;
            superformula.A = a;
            superformula.B = b;
            superformula.M = m;
            superformula.N1 = n1;
            superformula.N2 = n2;
            superformula.N3 = n3;
            return graphicsDevice.GeometryFactory.CreateSuperformula2d(superformula, buildTangents, out geometry);

        }

        [Metadata("flt.library.graphics.direct3d11.primitives.roundedrectangle", "RoundedRectangle", "Direct3D11", SubCategory = "Geometry",
            Author = "daldetro", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        public Geometry RoundedRectangle(Vector2 innerRadius, float outerRadius = 1.0f, int cornerResolution = 8, bool enableCenter = true, SeldaVik.Core.Graphics.PlaneAxis planeAxis = SeldaVik.Core.Graphics.PlaneAxis.XY, bool buildTangents = false)
        {
            Dispose();
            // Unlike the other shapes, innerRadius is a Vector2 here while outerRadius is a single
            // float.
            RoundRectangle data = new RoundRectangle();
            data.CornerResolution = cornerResolution;
            data.EnableCenter = enableCenter;
            data.InnerRadius = innerRadius;
            data.OuterRadius = outerRadius;
            data.PlaneAxis = planeAxis;


            return graphicsDevice.GeometryFactory.CreateRoundedRectangle(data, buildTangents, out geometry);

        }

        [Metadata("flt.library.graphics.direct3d11.primitives.bezierPatch2d", "BezierPatch", "Direct3D11", SubCategory = "Geometry",
            Author = "daldetro", Help = "")]
        [Operator(false)]
        [FlowControl("Apply", true)]
        public Geometry BezierPatch(Spread<Vector2> controlPoints, int controlResolutionX = 2, int controlResolutionY = 2,
            int subDivisionLevelX = 16, int subDivisionLevelY = 16, bool absolute = false, bool buildTangents = false)
        {
            Dispose();

            BezierPatch2d description = new BezierPatch2d();
            description.ControlResolutionX = controlResolutionX;
            description.ControlResolutionY = controlResolutionY;
            description.ResolutionX = subDivisionLevelX;
            description.ResolutionY = subDivisionLevelY;
            // The control grid holds controlResolutionX * controlResolutionY points; the default 2
            // x 2 reads spread entries 0 to 3 in order.
            description.ControlPoints = new Vector2[controlResolutionX * controlResolutionY];
            for (int i = 0; i < description.ControlPoints.Length; i++)
            {
                description.ControlPoints[i] = controlPoints[i];
            }
            description.Absolute = absolute;

            return graphicsDevice.GeometryFactory.CreateBezierPatch(description, buildTangents, out geometry);
        }

        [Metadata("flt.library.graphics.direct3d11.primitives.bezierSurface", "BezierSurface", "Direct3D11", SubCategory = "Geometry",
            Author = "daldetro", Help = "")]
        [Operator(false)]
        public Geometry BezierSurface(SeldaVik.Core.Maths.Surfaces.BicubicBezierSurface surface, bool buildTangents = false)
        {
            // Dispose runs before the null check, so a null surface both returns null and releases
            // the previously built primitive.
            Dispose();
            if (surface == null)
                return null;
            BezierPatch2d description = new BezierPatch2d();
            // A bicubic surface always has a 4 x 4 control grid, so both control resolutions are
            // fixed. The subdivision levels come from the surface, and Absolute is set to true.
            description.ControlResolutionX = 4;
            description.ControlResolutionY = 4;
            description.ResolutionX = surface.SubdivisionLevelX;
            description.ResolutionY = surface.SubdivisionLevelY;

            description.ControlPoints = surface.ControlPoints;
            description.Absolute = true;
            // Writes into the description's existing TextureCoordinates array one slot at a time,
            // so that array must already hold at least four entries or index 3 throws.
            description.TextureCoordinates[0] = surface.TextureCoordinates[0];
            description.TextureCoordinates[1] = surface.TextureCoordinates[1];
            description.TextureCoordinates[2] = surface.TextureCoordinates[2];
            description.TextureCoordinates[3] = surface.TextureCoordinates[3];

            return graphicsDevice.GeometryFactory.CreateBezierPatch(description, buildTangents, out geometry);
        }

        /// <summary>
        /// Can be called more than once: after the first call the field is null, and later calls do
        /// nothing. Each builder also calls it before replacing the field.
        /// </summary>
        public void Dispose()
        {
            if (geometry != null)
            {
                geometry.Dispose();
                geometry = null;
            }
        }
    }
#pragma warning restore 0282
}

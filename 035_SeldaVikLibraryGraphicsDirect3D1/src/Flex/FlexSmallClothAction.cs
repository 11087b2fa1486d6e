/*
 * Builds a deferred cloth-seeding action. This stores the cloth settings in fields and returns
 * Apply. Apply later tessellates an open rectangular grid with RectangleGridBuilder into a reused
 * QuadGeometryAppender, then turns every resulting quad into a spring patch through
 * Generators.CreateSpringGridFromPatchUv. resolutionX and resolutionY control the quad grid.
 * subDivX and subDivY are handed to the generator for each quad. The appender and builder persist
 * across invocations, so Apply resets the appender before building.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.DXGI;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11.Flex
{
    [ServiceImporter]
    public class FlexSmallClothAction : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private bool enabled;
        private float stiffness = 1.0f;
        private int resolutionX = 6;
        private int resolutionY = 4;
        private Vector2 spacing;
        private int subDivX = 6;
        private int subDivY = 4;
        private Vector3 center;
        private bool pincorner;
        private Vector3 velocityScale;
        private PlaneAxis axis;

        /// <summary>
        /// Kept across invocations; after Construct fills it, Apply reads its Positions,
        /// TextureCoordinates and Indices by index.
        /// </summary>
        QuadGeometryAppender appender = new QuadGeometryAppender();
        RectangleGridBuilder builder = new RectangleGridBuilder();

        public FlexSmallClothAction(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata(
        "flt.library.graphics.direct3d11.particles.flex.smallCloth",
        "SmallCloth",
        category: "Flex",
        SubCategory = "Direct3D11",
        Author = "jmorrow",
        Help = ""
        )]
        [Operator(false)]
        public Action<FlexEnvironmentHost> This(
            Vector3 center,
            [Default(1.0f)] Vector2 spacing,
            [Default(0.0f)] Vector3 velocityScale,
            bool enabled = true,
            int resolutionX = 6,
            int resolutionY = 4,
            int subDivX = 6,
            int subDivY = 4,
            float stiffness = 1.0f,
            bool pincorner = false,
            PlaneAxis axis = PlaneAxis.XZ
            )
        {
            this.center = center;
            this.enabled = enabled;
            this.spacing = spacing;
            this.stiffness = stiffness;
            this.resolutionX = resolutionX;
            this.resolutionY = resolutionY;
            this.pincorner = pincorner;
            this.velocityScale = velocityScale;
            this.subDivX = subDivX;
            this.subDivY = subDivY;
            this.axis = axis;
            return Apply;
        }

        private void Apply(FlexEnvironmentHost host)
        {
            // When disabled the appender is not even reset, so nothing is built or appended.
            if (enabled)
            {
                // Called before every Construct so the face loop below covers only this
                // invocation's grid and not quads left from an earlier Apply.
                appender.Reset();
                // The grid's Size is the spacing input and its plane comes from axis. The builder
                // pushes vertices and quad faces straight into the appender through the two
                // callbacks.
                builder.Construct(new Grid()
                {
                    Size = this.spacing,
                    Panel = Grid.PanelType.Open,
                    PlaneAxis = axis,
                    ResolutionX = resolutionX,
                    ResolutionY = resolutionY
                },
                appender.AppendVertex,
                appender.AppendFace);

                for (int i = 0; i < appender.TotalFaceCount; i++)
                {
                    // Each face is an Int4 of four vertex indices. They are remapped as d = X, b =
                    // Y, a = Z, c = W before being passed as a, b, c, d. Positions and UVs use the
                    // identical remap, which keeps each UV on its own corner.
                    Int4 face = appender.Indices[i];
                    Vector3 b = appender.Positions[face.Y];
                    Vector3 a = appender.Positions[face.Z];
                    Vector3 d = appender.Positions[face.X];
                    Vector3 c = appender.Positions[face.W];

                    Vector2 uvb = appender.TextureCoordinates[face.Y];
                    Vector2 uva = appender.TextureCoordinates[face.Z];
                    Vector2 uvd = appender.TextureCoordinates[face.X];
                    Vector2 uvc = appender.TextureCoordinates[face.W];


                    // Each quad becomes its own patch with phase 0 and group index 1, so all cloth
                    // from this action shares one group whatever the quad count. One stiffness
                    // value feeds stretch, bend and shear alike, and twoSided is always true.
                    Generators.CreateSpringGridFromPatchUv(
                        host: host,
                        a, b, c, d,
                        uva, uvb, uvc, uvd,
                        subDivX, subDivY,
                        phase: 0,
                        stiffness: this.stiffness, bendStiffness: this.stiffness, shearStiffness: this.stiffness,
                        velocity: velocityScale,
                        groupIndex: 1,
                        pinCorners: this.pincorner,
                        twoSided: true);
                }
            }

            
        }
       
        public void Dispose()
        {
        }
    }
}

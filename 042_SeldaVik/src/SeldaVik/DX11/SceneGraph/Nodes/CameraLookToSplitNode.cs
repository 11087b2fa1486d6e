/*
 * Provides a perspective camera whose view is built from a position and a look direction, each
 * given as separate X, Y and Z values. Both property objects are registered with the container. On
 * every call, SetCamera copies the planes and projection from the perspective settings and the
 * view from LookToSplitView.
 */
using SharpDX;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Attributes;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "LookToSplit", Category = "Camera", SubCategory = "Perspective",
                    SystemName = "flt.dx11.sg.looktosplitcamera")]
    public class CameraLookToSplitNode : AbstractCameraNode
    {
        protected override void Initialized()
        {
            Container.RegisterProperties(lookat);
            Container.RegisterProperties(projection);
        }

        protected override void SetCamera()
        {
            
            camera.Near = projection.NearPlane;
            camera.Far = projection.FarPlane;
            camera.Projection = projection.Projection;
            camera.View = lookat.View;
        }

        LookToSplitView lookat = new LookToSplitView();
        PerspectiveProjection projection = new PerspectiveProjection();


        /// <summary>
        /// Position and direction are split into scalar fields so each component becomes its own
        /// named property. The Vector3 and Matrix members marked Ignore are computed from those
        /// fields.
        /// </summary>
        public class LookToSplitView
        {
            [Name("Position X")]
            public float PositionX;
            [Name("Position Y")]
            public float PositionY;
            [Name("Position Z")]
            public float PositionZ;
            [Name("Direction X")]
            public float DirectionX;
            [Name("Direction Y")]
            public float DirectionY;
            [Name("Direction Z")]
            public float DirectionZ;


            [Ignore]
            public Vector3 Position { get { return new Vector3(PositionX, PositionY, PositionZ); } }
            [Ignore]
            public Vector3 Direction { get { return new Vector3(DirectionX, DirectionY, DirectionZ); } }
            

            public Vector3 Up { get; set; }

            /// <summary>
            /// The defaults place the eye at (0,0,-2) looking along +Z with Y up, so the origin
            /// sits straight ahead at distance 2.
            /// </summary>
            public LookToSplitView()
            {
                PositionZ = -2;
                DirectionZ = 1;
                Up = Vector3.UnitY;
            }

            [Ignore]
            public Matrix View
            {
                get
                {
                    // LookToLH takes a direction rather than a target point, so moving the
                    // position keeps the same heading.
                    return MathUtils.LookToLH(Position, Direction, Up);
                }
            }
        }
    }
}

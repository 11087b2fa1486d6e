/*
 * Builds a 2D camera whose projection is a single 2D affine matrix made from editable translate,
 * scale and rotate properties, while the view stays identity. The property object is registered
 * with the container at initialization, and SetCamera reads it on every call.
 */
using System;
using SeldaVik.DX11.SceneGraph;
using SharpDX.Direct3D11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.API;
using SharpDX;
using SeldaVik.Common.Maths;
using SeldaVik.API.DX11;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "2dCamera", Category="Controllers", SubCategory="Cameras", SystemName="flt.dx11.sg.2dcamera")]
    public class Camera2dNode : AbstractCameraNode
    {
        protected override void Initialized()
        {
            Container.RegisterProperties<Properties>(props);
        }

        private Properties props = new Properties();
        
        private class Properties
        {
            public Properties()
            {
                // Scale starts at one so a fresh node leaves geometry at its original size; a zero
                // scale would collapse everything to a point.
                Scale = Vector2.One;
            }

            public Vector2 Translate { get; set; }
            public Vector2 Scale { get; set; }
            public float Rotate { get; set; }
        }

        float fpi = (float)Math.PI;

        protected override void SetCamera()
        {
            camera.Near = 100;
            camera.Far = 0.1f;
            // Rotate is multiplied by pi, so it is given in half-turns: a value of 0.5 gives pi/2
            // radians, a quarter turn.
            camera.Projection = 
                Matrix.Transformation2D(Vector2.Zero, 0, props.Scale, Vector2.Zero, 
                props.Rotate * fpi, 
                props.Translate);
            camera.View = Matrix.Identity;
        }
    }
}

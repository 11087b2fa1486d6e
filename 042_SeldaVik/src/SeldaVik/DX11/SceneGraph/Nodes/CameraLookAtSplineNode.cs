/*
 * Moves a perspective camera along a B-spline built from text points, looking toward a point
 * slightly further along the same curve. Editing the path text rebuilds the spline at once in the
 * change handler. SetCamera then samples the spline at T and at T plus the look-ahead. Near, far
 * and projection come from registered projection settings.
 */
using SeldaVik.Core.Maths;
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.DX11.SceneGraph;
using SharpDX.Direct3D11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.API;
using SeldaVik.Runtime;
using SharpDX;
using SeldaVik.Common.Maths;
using SeldaVik.API.DX11;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "LookAt", Category="Cameras", SubCategory="Splines", SystemName="flt.dx11.sg.lookatcameraspline")]
    public class CameraLookAtSplineNode : AbstractCameraNode
    {
        BSpline3d spline;

        protected override void Initialized()
        {
            pathData = Container.CreateParameter<string>("Path Data", "0;0;0").SetStringType(StringType.Multiline);
            pathData.ValueChanged += new EventHandler(pathData_ValueChanged);
            t = Container.CreateParameter<float>("T", 0);
            lookahead = Container.CreateParameter<float>("Look Ahead", 0.005f);
            Container.RegisterProperties<ProjectionSettings>(projection);
        }

        void pathData_ValueChanged(object sender, EventArgs e)
        {
            // Splitting on CR and LF separately turns each CRLF break into an empty entry; such
            // entries, like any malformed line, fail to parse and are skipped by the catch.
            var strings = pathData.Value.Split("\r\n".ToCharArray());
            List<Vector3> points = new List<Vector3>();

            for (int i = 0; i < strings.Length; i++)
            {
                try
                {
                    // Each line is x;y;z, and fields after the third are ignored; a line with
                    // fewer than three fields throws and is dropped.
                    var coordinates = strings[i].Split(";".ToCharArray());
                    float x = float.Parse(coordinates[0]);
                    float y = float.Parse(coordinates[1]);
                    float z = float.Parse(coordinates[2]);

                    points.Add(new Vector3(x, y, z));
                }
                catch { }
            }

            if (spline != null)
            {
                spline.Dispose();
            }

            spline = new BSpline3d(points.ToArray(), 3, true, true);

        }

        INodeParameter<string> pathData;
        INodeParameter<float> t;
        INodeParameter<float> lookahead;

        ProjectionSettings projection = new ProjectionSettings();

        protected override void SetCamera()
        {
            camera.Near = projection.NearPlane;
            camera.Far = projection.FarPlane;
            camera.Projection = projection.Projection;

            // Before the change handler has run, no spline exists and the camera falls back to an
            // identity view.
            if (spline == null)
            {
                camera.View = Matrix.Identity;
            }
            else
            {
                Vector3 pos1 = spline.GetPosition(t.Value);
                // Aiming from T toward T plus the look-ahead points the camera along the direction
                // of travel; with the default 0.005, at T = 0.5 the target is the curve point at
                // 0.505.
                Vector3 pos2 = spline.GetPosition(t.Value + lookahead.Value);
                camera.View = Matrix.LookAtLH(pos1, pos2, Vector3.Up);
            }
        }
    }
}

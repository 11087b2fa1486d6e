/*
 * Builds view and projection matrices for rendering the six faces of a cube map around one point.
 * Index 0 to 5 selects +X, -X, +Y, -Y, +Z, -Z, matching both lists.
 */
using SharpDX;
using System.Collections.Generic;

namespace SeldaVik.Core.DX11.Cameras
{
    public class CubeMapCameraSettings
    {
        List<Vector3> lookatvectors = new List<Vector3>();
        List<Vector3> upvectors = new List<Vector3>();
        public CubeMapCameraSettings()
        {
            lookatvectors.Add(new Vector3(1.0f, 0.0f, 0.0f));
            lookatvectors.Add(new Vector3(-1.0f, 0.0f, 0.0f));
            lookatvectors.Add(new Vector3(0.0f, 1.0f, 0.0f));
            lookatvectors.Add(new Vector3(0.0f, -1.0f, 0.0f));
            lookatvectors.Add(new Vector3(0.0f, 0.0f, 1.0f));
            lookatvectors.Add(new Vector3(0.0f, 0.0f, -1.0f));

            upvectors.Add(new Vector3(0.0f, 1.0f, 0.0f));
            upvectors.Add(new Vector3(0.0f, 1.0f, 0.0f));
            // Looking along +Y or -Y, a Y up vector would be parallel to the view direction, so
            // these two faces use -Z and +Z as up instead.
            upvectors.Add(new Vector3(0.0f, 0.0f, -1.0f));
            upvectors.Add(new Vector3(0.0f, 0.0f, 1.0f));
            upvectors.Add(new Vector3(0.0f, 1.0f, 0.0f));
            upvectors.Add(new Vector3(0.0f, 1.0f, 0.0f));

        }

        public Matrix GetProjection(float near = 0.01f, float far = 100.0f)
        {
            // A 90 degree field of view at aspect 1 makes the six faces meet edge to edge.
            return Matrix.PerspectiveFovLH(System.Convert.ToSingle(System.Math.PI / 2), 1, near, far);
        }

        public Matrix GetView(int index, Vector3 p)
        {
            Vector3 t = p + lookatvectors[index];
            return Matrix.LookAtLH(p, t, upvectors[index]);
        }
    }
}

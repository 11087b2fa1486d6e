/*
 * Plain settings record for one disc, defaulting to scale 1, one cycle and resolution 32.
 */
using SharpDX;

namespace SeldaVik.Nodes.DX11.SceneGraph.Resources
{
    public class DiscData2
    {
        public Vector3 Position;
        public float Scale = 1f;
        public int ColorID;
        public float phase;
        public float cycles = 1f;
        public float innerradius;
        public bool flat;
        public int resolution = 32;
    }
}

/*
 * Defines the per-disc parameters (position, scale, colour index, phase, cycles, inner radius,
 * flat flag, resolution) and an interface that exposes them together with an enabled flag.
 */
using SharpDX;
using SeldaVik.Graphics.Direct3D11;
using FeralTic.DX11;
using FeralTic.DX11.Geometry;
using SeldaVik.Graphics;

namespace SeldaVik.Nodes.DX11.SceneGraph.Resources
{
    public struct DiscData
    {
        public Vector3 Position;
        public float Scale;
        public int ColorID;
        public float phase;
        public float cycles;
        public float innerradius;
        public bool flat;
        public int resolution;
    }
    public interface IDiscDescriptor
    {
        bool Enabled { get; }
        DiscData DiscData { get; }
    }
}

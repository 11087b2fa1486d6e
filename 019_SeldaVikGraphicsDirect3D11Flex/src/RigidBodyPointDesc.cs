/*
 * Describes one rigid-body particle in sequential layout: its index, rest position, and a Vector4
 * packing rest normal with a threshold.
 */
using SharpDX;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    [StructLayout(LayoutKind.Sequential)]
    public struct RigidBodyPointDesc
    {
        public int Index;
        public Vector3 RestPosition;
        /// <summary>
        /// RestNormalX, RestNormalY, RestNormalZ, Threshold
        /// </summary>
        public Vector4 RestNormal;
    }
}

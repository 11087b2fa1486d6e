/*
 * Mirrors the parameter block that NvFlexSetParams and NvFlexGetParams exchange through a raw
 * pointer, so the declaration order and field types are the contract and must not change. The
 * settings structs in FlexSimulation.cs carry many of the same values, split into groups and in a
 * different order. Those structs therefore cannot simply be reinterpreted as this one.
 */
using SharpDX;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    #region Parameters

    [StructLayout(LayoutKind.Sequential)]
    public struct FlexParams
    {
        public int numIterations;
        public Vector3 gravity;
        public float radius;
        public float solidRestDistance;
        public float fluidRestDistance;
        public float dynamicFriction;
        public float staticFriction;
        public float particleFriction;
        public float restitution;
        public float adhesion;
        public float sleepThreshold;
        public float maxSpeed;
        public float maxAcceleration;
        public float shockPropagation;
        public float dissipation;
        public float damping;
        public Vector3 wind; // EXTENSION! 
        public float drag;  // EXTENSION! 
        public float lift;  // EXTENSION! 
        public float cohesion;
        public float surfaceTension;
        public float viscosity;
        public float vorticityConfinement;
        public float anisotropyScale;
        public float anisotropyMin;
        public float anisotropyMax;
        public float smoothing;
        public float solidPressure;
        public float freeSurfaceDrag;
        public float buoyancy;
        public float diffuseThreshold;
        public float diffuseBuoyancy;
        public float diffuseDrag;
        public int diffuseBallistic;
        public float diffuseLifetime;
        public float collisionDistance;
        public float particleCollisionMargin;
        public float shapeCollisionMargin;

        /// <summary>
        /// C# fixed-size buffers accept only primitive element types, so the eight planes are
        /// declared one by one; a managed Plane[] would be a reference, not inline data.
        /// </summary>
        public Plane mPlane0, mPlane1, mPlane2, mPlane3, mPlane4, mPlane5, mPlane6, mPlane7;
        public int mNumPlanes;

        public RelaxationMode relaxationMode;
        public float relaxationFactor;
    }
    #endregion

    #region Force & Torque Fields
    #endregion
}

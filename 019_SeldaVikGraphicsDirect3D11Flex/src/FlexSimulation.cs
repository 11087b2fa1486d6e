using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public enum ClothConstraintKind
    {
        Stretch,
        Bend,
        Shear
    }

    #region ClothSimulationSettings

    /// <summary>
    /// Exposed as a node through Metadata. Its three values are copied into FlexParams.drag, lift
    /// and wind.
    /// </summary>
    [Metadata("flt.library.graphics.direct3d11.flex.clothsettings", "ClothSettings", "Flex", SubCategory = "", Author = "jdoe", Help = ""), Join]
    [StructLayout(LayoutKind.Sequential)]
    public struct ClothSimulationSettings
    {
        /// <summary>
        /// The drag that participates in the solution of the cloth.
        /// </summary>
        public float Drag;
        /// <summary>
        /// The lift that participates in the solution of the cloth.
        /// </summary>
        public float Lift;
        /// <summary>
        /// The wind that participates in the solution of the cloth. 
        /// </summary>
        public Vector3 Wind;
    }
    #endregion

    #region DiffuseSimulationSettings

    [Metadata("flt.library.graphics.direct3d11.flex.diffusesettings", "DiffuseSettings", "Flex", SubCategory = "", Author = "jdoe", Help = ""), Join]
    [StructLayout(LayoutKind.Sequential)]
    public struct DiffuseSimulationSettings
    {
        /// <summary>
        /// Diffuse particles will be generated in regions with velocity differences greater than diffuseThreshold
        /// </summary>
        public float diffuseThreshold;

        /// <summary>
        /// When 1 particles that are neighbors will preference the same particle as the source of diffuse motion, when 0 particles can interpolate between multiple sources of diffuse motion
        /// </summary>
        public float diffuseBuoyancy;

        /// <summary>
        /// Diffuse velocities are damped using linear velocity damping (can be thought of as viscosity in diffuse phase)
        /// </summary>
        public float diffuseDrag;
        /// <summary>
        /// Diffuse particles are simulated in a second pass with a simplified position-based integration that allows ballistic trajectories (must be an integer valued)
        /// </summary>
        // [N] num simulation steps to use for ballistic motion
        public int diffuseBallistic; 

        /// <summary>
        /// Diffuse particles gradually fade out and disappear over their lifetime
        /// </summary>
        public float diffuseLifetime;
    }
    #endregion

    #region GlobalSimulationSettings

    /// <summary>
    /// Groups every settings block that feeds a single FlexParams. The field order here does not
    /// have to follow the native layout.
    /// </summary>
    [Metadata("flt.library.graphics.direct3d11.flex.flexsettings", "GlobalSettings", "Flex", SubCategory = "", Author = "jdoe", Help = ""), Join]
    [StructLayout(LayoutKind.Sequential)]
    public struct FlexSettings
    {
        public SimulationSettings Simulation;
        public FluidSimulationSettings Fluid;
        public FluidRenderSettings FluidRender;
        public DiffuseSimulationSettings Diffuse;
        public ClothSimulationSettings Cloth;
    }
    #endregion

    #region FluidRenderSettings

    [Metadata("flt.library.graphics.direct3d11.flex.fluidrendersettings", "FluidRenderSettings", "Flex", SubCategory = "", Author = "jdoe", Help = ""), Join]
    [StructLayout(LayoutKind.Sequential)]
    public struct FluidRenderSettings
    {
        /// <summary>
        /// Configures how much surface deformation will treat the particle as anisotropic. Set anisotropyScale = restDistance and anisotropyMax = 2, anisotropyMin = 0.2 for best results.
        /// </summary>
        [Default(1f)]
        public float anisotropyScale;

        /// <summary>
        /// Prevents bulge in low density areas. A value in the range of 0.1 to 0.2 * restDistance is recommended
        /// </summary>
        [Default(0f)]
        public float anisotropyMin;

        /// <summary>
        /// Clamps the anisotropy scale when particles are clumped closely together. A value of 2 is recommended for restDistance = 1 and anisotropyScale = 1.5
        /// </summary>
        [Default(1f)]
        public float anisotropyMax;

        /// <summary>
        /// Strength of Laplacian smoothing apply to particle position when calculating anisotropy, a value of 1.25 smooths the particle position by 25%
        /// </summary>
        [Default(0f)]
        public float smoothing;
    };
    #endregion

    #region FluidSimulationSettings

    [Metadata("flt.library.graphics.direct3d11.flex.fluidsettings", "FluidSettings", "Flex", SubCategory = "", Author = "jdoe", Help = ""), Join]
    [StructLayout(LayoutKind.Sequential)]
    public struct FluidSimulationSettings
    {
        /// <summary>
        /// Controls the strength particles attracted to each other, this is like an elastic membrane that keeps particles together
        /// </summary>
        [Default(0.5f)]
        public float cohesion;
        public float surfaceTension;
        public float viscosity;
        public float vorticityConfinement;
        public float solidPressure;

        public float freeSurfaceDrag;
        public float buoyancy;
    }
    #endregion

    #region SimulationSettings

    /// <summary>
    /// Radius and the rest-distance factors are multiplied together to give the absolute distances
    /// in FlexParams. For example, radius 0.5 with fluidRestDistanceFactor 1 gives a
    /// fluidRestDistance of 0.5.
    /// </summary>
    [Metadata("flt.library.graphics.direct3d11.flex.settings", "SimulationSettings", "Flex", SubCategory = "", Author = "jdoe", Help = ""), Join]
    [StructLayout(LayoutKind.Sequential)]
    public struct SimulationSettings
    {
        /// <summary>
        /// Number of solver iterations during each time step, values of 3-5 are common.
        /// </summary>
        [Default(5)]
        public int numIterations;
        /// <summary>
        /// constant acceleration applied to all particles
        /// </summary>
        public Vector3 gravity;

        /// <summary>
        /// maximum velocity magnitude of particles, enforced during the solver update, simulation will break-down if this value is exceeded
        /// </summary>
        [Default(100000f)]
        public float maxSpeed;
        
        /// <summary>
        /// maximum acceleration magnitude of particles, enforced during the solver update, to disable maxAcceleration is set to FLT_MAX
        /// </summary>
        [Default(1000f)]
        public float maxAcceleration;

        /// <summary>
        /// This value should be set to be 90% of particleRadius
        /// </summary>
        [Default(0.5f)]
        public float radius; 
        /// <summary>
        /// target spacing between shape particles, expressed as a fraction of radius
        /// </summary>
        [Default(1f)]
        public float solidRestDistanceFactor;

        /// <summary>
        /// target spacing between fluid particles, expressed as a fraction of radius
        /// </summary>
        [Default(1f)]
        public float fluidRestDistanceFactor;

        /// <summary>
        /// particle speed below this threshold may be put to sleep, only used when inject sleep particle flags are used
        /// </summary>        
        [Default(0f)]
        public float sleepThreshold;

        /// <summary>
        /// friction for collision with shapes during kinetic motion(suface velocity)
        /// </summary>
        public float dynamicFriction;

        /// <summary>
        /// friction for collision shapes during static contact
        /// </summary>
        public float staticFriction;

        /// <summary>
        /// friction applied between particles, can be used to slow down particle motion but also introduce cross-particle friction during collisions with shapes
        /// </summary>
        [Default(0.0025f)]
        public float particleFriction;       
        public float restitution;
        public float adhesion;

        /// <summary>
        /// when penetration between collision shapes exceeds this value it will be corrected, by default it is set to 10% of particle radius
        /// </summary>
        [Default(0.01f)]
        public float collisionDistance;

        /// <summary>
        /// added with contact distance when searching for particles, smaller values reduce overhead for particle-rigid search
        /// </summary>
        [Default(0.05f)]
        public float particleCollisionMargin;

        /// <summary>
        /// added with contact distance when search for shape collisions, smaller values reduce overhead for particle-rigid search
        /// </summary>
        [Default(0.05f)]
        public float shapeCollisionMargin;

        public float shockPropagation;
        public float dissipation;
        public float damping;
        
        /// <summary>
        /// Global is 0, the first enum member, so a zeroed struct already uses global relaxation.
        /// </summary>
        [Default(RelaxationMode.Global)]
        public RelaxationMode relaxationMode;
        [Default(0.25f)]
        public float relaxationFactor;
    }
    #endregion
}

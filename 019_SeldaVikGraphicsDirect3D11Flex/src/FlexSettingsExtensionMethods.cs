/*
 * Copies the Flex settings blocks into the interop FlexParams struct that the solver reads. The
 * top-level Apply hands the same struct, by ref, to the Apply of each of its five blocks in turn.
 * Each block writes only its own fields, and any field that no block writes keeps the value the
 * caller already had in the struct. Because the struct is passed by ref, the caller's own copy is
 * filled. Without ref, every write would land on a copy and be lost.
 */
using SeldaVik.Graphics.Direct3D11.Flex.Interop;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public static class FlexSettingsExtensionMethods
    {
        /// <summary>
        /// Copies every settings block into the solver parameters; planes and their count are left
        /// as they are.
        /// </summary>
        public static void Apply(this FlexSettings settings, ref FlexParams parameters)
        {
            // No two blocks write the same field, so the order of these five calls does not change
            // the result.
            settings.Simulation.Apply(ref parameters);
            settings.Fluid.Apply(ref parameters);
            settings.FluidRender.Apply(ref parameters);
            settings.Diffuse.Apply(ref parameters);
            settings.Cloth.Apply(ref parameters);
        }

        /// <summary>
        /// The rest distances are the radius times their factors.
        /// </summary>
        public static void Apply(this SimulationSettings simulation, ref FlexParams parameters)
        {
            // Most fields are copied unchanged; only the two rest distances below are derived.
            parameters.numIterations = simulation.numIterations;
            parameters.gravity = simulation.gravity;
            parameters.maxSpeed = simulation.maxSpeed;
            parameters.maxAcceleration = simulation.maxAcceleration;
            parameters.radius = simulation.radius;
            // Each rest distance is stored as an absolute length, not a factor. For example,
            // radius 0.1 with solidRestDistanceFactor 0.5 gives a solidRestDistance of 0.05. After
            // the radius or a factor changes, Apply has to run again to rescale it.
            parameters.solidRestDistance = simulation.radius * simulation.solidRestDistanceFactor;
            parameters.fluidRestDistance = simulation.radius * simulation.fluidRestDistanceFactor;
            parameters.sleepThreshold = simulation.sleepThreshold;
            parameters.dynamicFriction = simulation.dynamicFriction;
            parameters.staticFriction = simulation.staticFriction;
            parameters.particleFriction = simulation.particleFriction;
            parameters.restitution = simulation.restitution;
            parameters.adhesion = simulation.adhesion;
            parameters.collisionDistance = simulation.collisionDistance;
            parameters.particleCollisionMargin = simulation.particleCollisionMargin;
            parameters.shapeCollisionMargin = simulation.shapeCollisionMargin;
            parameters.shockPropagation = simulation.shockPropagation;
            parameters.dissipation = simulation.dissipation;
            parameters.damping = simulation.damping;
            parameters.relaxationMode = simulation.relaxationMode;
            parameters.relaxationFactor = simulation.relaxationFactor;
        }

        /// <summary>
        /// Copies only the seven fluid coefficients; every other field of the parameters is left
        /// untouched.
        /// </summary>
        public static void Apply(this FluidSimulationSettings fluid, ref FlexParams parameters)
        {
            parameters.cohesion = fluid.cohesion;
            parameters.surfaceTension = fluid.surfaceTension;
            parameters.viscosity = fluid.viscosity;
            parameters.vorticityConfinement = fluid.vorticityConfinement;
            parameters.solidPressure = fluid.solidPressure;
            parameters.freeSurfaceDrag = fluid.freeSurfaceDrag;
            parameters.buoyancy = fluid.buoyancy;
        }

        /// <summary>
        /// Copies the anisotropy scale and its minimum and maximum, and the smoothing value.
        /// </summary>
        public static void Apply(this FluidRenderSettings fluidRender, ref FlexParams parameters)
        {
            parameters.anisotropyScale = fluidRender.anisotropyScale;
            parameters.anisotropyMin = fluidRender.anisotropyMin;
            parameters.anisotropyMax = fluidRender.anisotropyMax;
            parameters.smoothing = fluidRender.smoothing;
        }

        /// <summary>
        /// Copies the five diffuse values one to one, lifetime included.
        /// </summary>
        public static void Apply(this DiffuseSimulationSettings diffuse, ref FlexParams parameters)
        {
            parameters.diffuseThreshold = diffuse.diffuseThreshold;
            parameters.diffuseBuoyancy = diffuse.diffuseBuoyancy;
            parameters.diffuseDrag = diffuse.diffuseDrag;
            parameters.diffuseBallistic = diffuse.diffuseBallistic;
            parameters.diffuseLifetime = diffuse.diffuseLifetime;
        }

        /// <summary>
        /// Reads the cloth block's Drag, Lift and Wind members into the lowercase drag, lift and
        /// wind fields.
        /// </summary>
        public static void Apply(this ClothSimulationSettings cloth, ref FlexParams parameters)
        {
            parameters.drag = cloth.Drag;
            parameters.lift = cloth.Lift;
            parameters.wind = cloth.Wind;
        }
    }
}

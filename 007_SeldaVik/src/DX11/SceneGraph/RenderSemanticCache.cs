using FeralTic.DX11;

namespace SeldaVik.DX11.SceneGraph
{
    /// <summary>
    /// Finds, once per effect instance, the scene semantics its effect declares (camera, target
    /// size, time, world matrices) and sets them from the scene graph settings.
    /// </summary>
    public class RenderSemanticCache
    {
        private EffectInstance boundInstance;
        private SceneGraphSettingsBinder binder;

        /// <summary>Starts over for a newly compiled effect.</summary>
        public void Initialize(DX11Effect effect)
        {
            boundInstance = null;
            binder = null;
        }

        public void ApplyGlobals(EffectInstance instance, SceneGraphSettings settings)
        {
            GetBinder(instance).ApplyGlobals(settings);
        }

        public void ApplyWorld(EffectInstance instance, SceneGraphSettings settings)
        {
            GetBinder(instance).ApplyWorld(settings);
        }

        private SceneGraphSettingsBinder GetBinder(EffectInstance instance)
        {
            if (binder == null || boundInstance != instance)
            {
                binder = new SceneGraphSettingsBinder(instance);
                boundInstance = instance;
            }
            return binder;
        }
    }
}

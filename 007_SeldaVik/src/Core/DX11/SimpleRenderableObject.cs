/*
 * Pairs a shader EffectInstance with a caller-supplied draw delegate and the object it draws, so
 * the scene graph can render it as an IDrawableObject. ApplyGlobals pushes scene-wide settings
 * through the SceneGraphSettingsBinder. Each DrawGeometry call sets the world matrix, binds it,
 * applies the selected pass and only then runs the delegate on the stored object. SetDrawObject
 * should come before drawing, since until then the delegate receives default(TDrawable).
 */
using FeralTic.DX11;
using SeldaVik.DX11.Interfaces;
using System;
using SharpDX;
using SeldaVik.DX11.SceneGraph;
using SharpDX.Direct3D11;
using Effect = FeralTic.DX11.DX11Effect;
namespace SeldaVik.Core.DX11
{
    public class SimpleRenderableObject<TDrawable> : IDrawableObject 
    {
        private EffectInstance shaderInstance;
        private SceneGraphSettingsBinder settingsBinder;
        private Action<TDrawable, RenderContext> drawAction;
        private TDrawable drawObject;

        private EffectPass selectedPass;

        public SimpleRenderableObject(EffectInstance shaderInstance , Action<TDrawable , RenderContext> drawAction)
        {
            if (shaderInstance == null) throw new ArgumentNullException("shaderInstance");
            if (drawAction == null) throw new ArgumentNullException("drawAction");

            this.shaderInstance = shaderInstance;
            this.drawAction = drawAction;
            this.settingsBinder = new SceneGraphSettingsBinder(this.shaderInstance);

            // Pass 0 is the default until SelectPass replaces it, so drawing works without any
            // pass being selected.
            this.selectedPass = this.shaderInstance.GetPass(0);
        }

        public EffectInstance ShaderInstance 
        {
            get { return shaderInstance; }
        }

        public void SelectPass(EffectPass pass)
        {
            this.selectedPass = pass;
        }

        public void ApplyGlobals(SceneGraphSettings sceneSettings)
        {
            this.settingsBinder.ApplyGlobals(sceneSettings);
        }
        public void SetDrawObject(TDrawable drawObject)
        {
            this.drawObject = drawObject;
        }
        public void DrawGeometry(SceneGraphSettings sceneSettings , Matrix world , int index)
        {
            sceneSettings.ApplyWorldMatrix(world, false);
            this.settingsBinder.ApplyWorld(sceneSettings);

            // The pass is applied after the world matrix is bound and before the draw call, so the
            // draw uses this object's world transform and shader state.
            this.selectedPass.Apply(sceneSettings.RenderContext);
            this.drawAction(this.drawObject, sceneSettings.RenderContext);
                
        }
        public static SimpleRenderableObject<TDrawable> FromEffect(RenderDevice device, Effect effect, Action<TDrawable, RenderContext> drawAction)
        {
            if(device == null) throw new ArgumentNullException("device");
            if(effect == null) throw new ArgumentNullException("effect");
            // An uncompiled effect is rejected, with its error message in the exception, before
            // any EffectInstance is created.
            if (!effect.IsCompiled) throw new InvalidOperationException("Effect has compilation errors :" + effect.ErrorMessage);

            EffectInstance instance = new EffectInstance(device, effect);

            return new SimpleRenderableObject<TDrawable>(instance, drawAction);
        }
    }
}

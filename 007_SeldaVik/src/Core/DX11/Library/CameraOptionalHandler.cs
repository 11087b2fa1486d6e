/*
 * Tells the effect system whether a shader function uses camera data, and builds the per-draw step
 * that supplies it. CanCreate looks for a constant buffer named "cbCamera" in the reflected
 * function. Create resolves a camera object from the scene graph container and returns a delegate.
 * On every call, that delegate pushes the camera view matrix and eye position to the effect by
 * semantic.
 */
namespace SeldaVik.Core.DX11.Library {
            using System;
        using SeldaVik.DX11;
        using FeralTic.DX11;
        using SharpDX.Direct3D11;
        using SharpDX.D3DCompiler;
        using SharpDX;
        using SharpDX.DXGI;
        using SeldaVik.DX11.SceneGraph;
        using SeldaVik.DX11.Interfaces;
        using SeldaVik.API.DX11;

    public class CameraOptionalHandler:IOptionalHandler {
        /// <summary>
        /// Scans the function's constant buffers by index and stops at the first one named
        /// "cbCamera". Any reflection exception is treated as "not applicable" and returns false.
        /// </summary>
        public bool CanCreate(FunctionReflection func) {
            try {
                for (int i = 0; i < func.Description.ConstantBuffers; i++) {
                    SharpDX.D3DCompiler.ConstantBuffer buf = func.GetConstantBufferByIndex(i);
                    if (buf.Description.Name == "cbCamera") {
                        return true;
                    }
                }
                return false;
            }catch(Exception) {
                return false;
            }
        }

        public Func<EffectInstance,bool> Create(ISceneGraphNodeContainer container) {
            // The handler is created once per Create call, and the returned closure keeps using
            // it.
            GenericHandler<ICameraObject> handler = new GenericHandler<ICameraObject>(container, null);

            return (effect) => {
                Matrix cview = Matrix.Identity;
                Vector3 cpos = Vector3.Zero;
                // With no camera attached, the effect still receives an identity view matrix and
                // the origin as the camera position.
                if (handler.Interface != null) {
                    CameraSettings settings = handler.Interface.Camera;
                    cview = settings.View;
                    // The view matrix maps world to camera space, so its inverse maps camera to
                    // world. The translation of that inverse is the eye position in world space.
                    cpos = Matrix.Invert(cview).TranslationVector;
                }
                effect.SetBySemantic("CAMERAVIEW", cview);
                effect.SetBySemantic("CAMERAPOSITION", cpos);
                return true;
            };
        }
    }
}

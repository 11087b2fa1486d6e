/*
 * Binds a texture from a connected resource to an effect's CurveTexture slot, when the shader
 * declares one. CanCreate inspects the shader function's reflection, and Create returns the
 * delegate that fetches and binds the texture on each call.
 */
using System;
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.Interfaces;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;

namespace SeldaVik.Core.DX11.Library
{
    public class CurveOptionalHandler : IOptionalHandler
    {
        public bool CanCreate(FunctionReflection func)
        {
            try
            {
                // Walks every bound resource; a match needs the name CurveTexture, a 2D texture
                // dimension and a float return type, so a Texture1D or integer texture of that
                // name does not count.
                for (int i = 0; i < func.Description.BoundResources; i++)
                {
                    InputBindingDescription binder;
                    func.GetResourceBindingDescription(i, out binder);
                    if ((binder.Name == "CurveTexture") && (binder.Dimension == ShaderResourceViewDimension.Texture2D) && (binder.ReturnType == ResourceReturnType.Float))
                        return true;
                }
            }
            catch (Exception)
            {
                // Any reflection failure is treated as no match.
                return false;
            }
            return false;
        }

        public Func<EffectInstance, bool> Create(ISceneGraphNodeContainer container)
        {
            
            var handler = new GenericHandler<IResourceObject>(container, null);

            return new Func<EffectInstance, bool>
                (
                    (effect) =>
                        {
                            if (handler.Interface == null)
                                return false;
                            else
                            {
                                // Update runs before Resource is read, so the texture bound is the
                                // one current after that update.
                                handler.Interface.Update(null,null);
                                var shresource = handler.Interface.Resource;
                                if (shresource != null)
                                {
                                    effect.SetByName("CurveTexture", shresource.ShaderView);
                                    
                                }
                                else
                                    return false;

                                return true;
                            }

                        }


                );

            
        }
    }
}

using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Resources;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using System;

namespace SeldaVik.Core.DX11.Library
{
    /// <summary>
    /// Offered only when the function declares a Texture2D named DisplaceTexture; any reflection
    /// error counts as not supported.
    /// </summary>
    public class TextureOptionalHandler : IOptionalHandler
    {
        public bool CanCreate(FunctionReflection func)
        {
            try
            {
                for (int i = 0; i < func.Description.BoundResources; i++)
                {
                    InputBindingDescription description;
                    func.GetResourceBindingDescription(i, out description);

                    if ((description.Name == "DisplaceTexture") && (description.Dimension == ShaderResourceViewDimension.Texture2D))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        public Func<FeralTic.DX11.EffectInstance, bool> Create(ISceneGraphNodeContainer container)
        {
            var handler = new GenericHandler<IResourceObject>(container);

            // Returns false when no resource is bound or it has no resource, so the caller can
            // tell the texture was not set.
            return (effect) =>
                {
                    if (handler.Interface != null)
                    {
                        handler.Interface.Update();

                        var rt = handler.Interface.Resource;
                        if (rt != null)
                        {
                            effect.SetByName("DisplaceTexture", rt.ShaderView);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                    return true;
                };
        }
    }

    /// <summary>
    /// Matches only a TextureCube named CubeDisplaceTexture.
    /// </summary>
    public class CubeOptionalHandler : IOptionalHandler
    {
        public bool CanCreate(FunctionReflection func)
        {
            try
            {
                for (int i = 0; i < func.Description.BoundResources; i++)
                {
                    InputBindingDescription description;
                    func.GetResourceBindingDescription(i, out description);

                    if ((description.Name == "CubeDisplaceTexture") && (description.Dimension == ShaderResourceViewDimension.TextureCube))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        public Func<FeralTic.DX11.EffectInstance, bool> Create(ISceneGraphNodeContainer container)
        {
            var handler = new GenericHandler<IResourceObject>(container);

            return (effect) =>
                {
                    if (handler.Interface != null)
                    {
                        handler.Interface.Update();

                        var rt = handler.Interface.Resource;
                        if (rt != null)
                        {
                            // A bound resource that is not a cube texture is refused rather than
                            // bound to a cube slot.
                            if (rt is FeralTic.DX11.Resources.DX11TextureCube)
                            {
                                effect.SetByName("CubeDisplaceTexture", rt.ShaderView);
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                    return true;
                };
        }
    }

    /// <summary>
    /// Requires a Texture1D named FFTTexture with float return type; other formats do not match.
    /// </summary>
    public class FFTOptionalHandler : IOptionalHandler
    {
        public bool CanCreate(FunctionReflection func)
        {
            try
            {
                for (int i = 0; i < func.Description.BoundResources; i++)
                {
                    InputBindingDescription description;
                    func.GetResourceBindingDescription(i, out description);

                    if ((description.Name == "FFTTexture") && (description.Dimension == ShaderResourceViewDimension.Texture1D) && (description.ReturnType == ResourceReturnType.Float))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        public Func<FeralTic.DX11.EffectInstance, bool> Create(ISceneGraphNodeContainer container)
        {
            var handler = new GenericHandler<IFFTObject>(container);

            return (effect) =>
                {
                    if (handler.Interface != null)
                    {
                        // The spectrum is updated on the render context before reading, so the
                        // texture reflects the current frame.
                        handler.Interface.Update(container.RenderContext);

                        var fftresource = handler.Interface.FFT;
                        if ((fftresource != null) && (fftresource.FFTTexture != null))
                        {
                            effect.SetByName("FFTTexture", fftresource.FFTTexture.ShaderView);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                    return true;
                };
        }
    }
}

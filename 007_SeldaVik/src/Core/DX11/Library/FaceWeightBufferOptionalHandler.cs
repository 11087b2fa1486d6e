/*
 * Binds a per-face weight buffer from StructuredGeometry to an effect's FaceWeightBuffer slot.
 * CanCreate checks that the shader declares that slot as a buffer; Create adds a Channel Index
 * parameter to the node and returns the delegate that binds the selected buffer on each call.
 */
using System;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;

namespace SeldaVik.Core.DX11.Library
{
    public class FaceWeightBufferOptionalHandler : IOptionalHandler   
    {
        public bool CanCreate(FunctionReflection func)
        {
            try
            {
                for (int i = 0; i < func.Description.BoundResources; i++)
                {
                    InputBindingDescription binder;
                    func.GetResourceBindingDescription(i, out binder);
                    if ((binder.Name == "FaceWeightBuffer") && (binder.Dimension == ShaderResourceViewDimension.Buffer))
                        return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        public Func<EffectInstance, object, bool> Create(ISceneGraphNodeContainer container)
        {
            // The parameter is created once per Create call; the delegate reads its current Value
            // every time it runs, so a change applies at the next bind.
            var channelIndex = container.CreateParameter<int>("Channel Index", 0);
            return new Func<EffectInstance, object, bool>
                      (
                        (effect, obj) =>
                                {
                            // Any object other than StructuredGeometry, including null, makes the
                            // delegate return false and bind nothing.
                            if (obj != null && (obj is StructuredGeometry))
                            {
                                var str = (StructuredGeometry)obj;
                                if (str.Indices.WeightBufferCount > 0)
                                {
                                    // Example: Channel Index 1 with two face weight buffers binds
                                    // the second one.
                                    effect.SetByName("FaceWeightBuffer",
                                                     str.Indices.GetWeightBuffer(channelIndex.Value).ShaderView);
                                    return true;
                                }
                                else
                                    return false;
                            }
                            else
                                return false;
                        });

        }
    }
}

/*
 * Binds a per-vertex weight buffer of StructuredGeometry to the effect's VertexWeightBuffer slot.
 * CanCreate requires the shader to declare that name with buffer dimension, and Create registers a
 * Channel Index parameter whose value picks which of the vertex weight buffers gets bound.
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
    public class WeightBufferOptionalHandler:  IOptionalHandler   
    {
        public bool CanCreate(FunctionReflection func)
        {
            try
            {
                // Scanning stops at the first matching resource; a reflection exception counts as
                // not found.
                for (int i = 0; i < func.Description.BoundResources; i++)
                {
                    InputBindingDescription binder;
                    func.GetResourceBindingDescription(i, out binder);
                    if ((binder.Name == "VertexWeightBuffer") && (binder.Dimension == ShaderResourceViewDimension.Buffer))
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
            var channelIndex = container.CreateParameter<int>("Channel Index", 0);
            return new Func<EffectInstance, object, bool>
                      (
                        (effect, obj) =>
                                {
                            if (obj != null && (obj is StructuredGeometry))
                            {
                                var str = (StructuredGeometry)obj;
                                // Geometry without any vertex weight buffer makes the delegate
                                // return false, so the slot is left unset.
                                if (str.Vertices.WeightBufferCount > 0)
                                {
                                    // With the default Channel Index 0, the first vertex weight
                                    // buffer is bound.
                                    effect.SetByName("VertexWeightBuffer",
                                                     str.Vertices.GetWeightBuffer(channelIndex.Value).ShaderView);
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

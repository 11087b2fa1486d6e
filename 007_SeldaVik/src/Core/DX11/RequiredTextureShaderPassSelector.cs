/*
 * Chooses the effect pass to draw geometry with, but only when the geometry's layout fits the pass
 * and a texture is supplied. The input layout is built once per geometry and cached until a
 * different geometry arrives or the selector is disposed. In each failing case GetPass returns a
 * null pass and a null layout, so callers must skip the draw.
 */
using System;
using FeralTic.DX11;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;

namespace SeldaVik.Core.DX11
{
    public class RequiredTextureShaderPassSelector : IEffectPassSelector, IDisposable
    {
        private InputLayout layout = null;
        private IDxGeometry currentgeometry = null;
        private EffectPass texturedPass;
        private EffectShaderResourceVariable vartexture;
        private bool isValid = false;

        public RequiredTextureShaderPassSelector(EffectInstance shaderInstance,
                                            string textureVariableName)
        {
            // Only the first pass of the instance is used. The texture variable is resolved once
            // here and rebound on each successful GetPass.
            this.texturedPass = shaderInstance.GetPass(0);
            this.vartexture = shaderInstance.Effect.GetVariableByName(textureVariableName).AsShaderResource();
        }

        public EffectPass GetPass(IDxGeometry geometry, IDxShaderResource resource, out InputLayout geometryLayout)
        {
            // Geometry is compared by reference. The old layout is disposed before ValidateLayout
            // may write a new one into the same field.
            if (geometry != currentgeometry)
            {
                SafeDisposeLayout();
                isValid = geometry.ValidateLayout(texturedPass.Description.Signature, ref layout);
                currentgeometry = geometry;
            }

            if (isValid == true)
            {
                // A valid layout alone is not enough: without a resource there is nothing to bind
                // to the required texture, so no pass is returned.
                if (resource == null)
                {
                    geometryLayout = null;
                    return null;
                }

                vartexture.SetResource(resource.ShaderView);
                geometryLayout = layout;
                return texturedPass;
            }
            else
            {
                geometryLayout = null;
                return null;
            }
        }

        private void SafeDisposeLayout()
        {
            if (layout != null)
            {
                layout.Dispose();
                layout = null;
            }
        }

        public void Dispose()
        {
            SafeDisposeLayout();
        }
    }
}

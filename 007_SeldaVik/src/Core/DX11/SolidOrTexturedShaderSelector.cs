/*
 * Picks between a solid and a textured effect pass for each draw. It falls back to the solid pass
 * whenever the geometry cannot feed the textured pass or no texture is given. Input layouts for
 * both passes are built when the geometry changes and are kept until the next change or Dispose.
 * The texture is bound to its variable only when the textured pass is chosen.
 */
using System;
using FeralTic.DX11;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;

namespace SeldaVik.Core.DX11
{
    public class SolidOrTexturedShaderSelector : IEffectPassSelector,IDisposable
    {
        private InputLayout solidLayout = null;
        private InputLayout texturedLayout = null;

        private IDxGeometry currentgeometry = null;

        private EffectPass solidPass;

        private EffectPass texturedPass;
        private EffectShaderResourceVariable vartexture;
        private bool isTexturedAllowed = false;

        public SolidOrTexturedShaderSelector(EffectInstance shaderInstance,
                                            string solidTechnique,
                                            string texturedTechnique,
                                            string textureVariableName)
        {
            // Each technique contributes only its first pass. Techniques and the texture variable
            // are looked up by name once, here.
            this.solidPass = shaderInstance.Effect.GetTechniqueByName(solidTechnique).GetPassByIndex(0);
            this.texturedPass = shaderInstance.Effect.GetTechniqueByName(texturedTechnique).GetPassByIndex(0);
            this.vartexture = shaderInstance.Effect.GetVariableByName(textureVariableName).AsShaderResource();
        }

        public EffectPass GetPass(IDxGeometry geometry, IDxShaderResource resource, out InputLayout geometryLayout)
        {
            // On a new geometry both layouts are disposed and rebuilt. Only the textured
            // validation result is kept, and it decides whether texturing is possible.
            if (geometry != currentgeometry)
            {
                SafeDisposeLayout();

                geometry.ValidateLayout(solidPass.Description.Signature, ref solidLayout);
                isTexturedAllowed = geometry.ValidateLayout(texturedPass.Description.Signature, ref texturedLayout);
                
                currentgeometry = geometry;
            }

            // A fitting layout plus a resource gives the textured pass. A fitting layout without a
            // resource gives the solid pass and solid layout. A layout that does not fit also
            // gives the solid pass and solid layout.
            if (isTexturedAllowed == true)
            {
                if (resource == null)
                {
                    geometryLayout = solidLayout;
                    return solidPass;
                }

                vartexture.SetResource(resource.ShaderView);
                geometryLayout = texturedLayout;
                return texturedPass;
            }
            else
            {
                geometryLayout = solidLayout;
                return solidPass;
            }
        }

        /// <summary>
        /// Nulls both fields after disposing them, so a later geometry change or Dispose never
        /// disposes the same layout twice.
        /// </summary>
        private void SafeDisposeLayout()
        {
            if (solidLayout != null)
            {
                solidLayout.Dispose();
                solidLayout = null;
            }

            if (texturedLayout != null)
            {
                texturedLayout.Dispose();
                texturedLayout = null;
            }
        }

        public void Dispose()
        {
            SafeDisposeLayout();
        }
    }
}

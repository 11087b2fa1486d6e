using FeralTic.DX11;
using FeralTic.DX11.Resources;
using FeralTic.DX11.Geometry;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;
using System;

namespace SeldaVik.Core.DX11
{
    /// <summary>
    /// Caches the input layout for the last geometry, checked against the input signature of pass
    /// 0.
    /// </summary>
    public class GeometryLayoutBuilder : IEffectPassSelector, IDisposable
    {
        private IDxGeometry currentgeometry;
        private InputLayout layout;
        private EffectPass pass;
        private bool isvalid;

        public GeometryLayoutBuilder(EffectInstance shaderInstance)
        {
            // Only pass 0 is ever used.
            this.pass = shaderInstance.GetPass(0);
        }

        /// <summary>
        /// Returns null when the geometry does not match the pass signature. The caller must skip
        /// the draw then.
        /// </summary>
        public EffectPass GetPass(IDxGeometry geometry, IDxShaderResource resource, out InputLayout geometryLayout)
        {
            if (UpdateLayout(geometry, out geometryLayout))
            {
                return this.pass;
            }
            return null;
        }

        public bool UpdateLayout(IDxGeometry geometry, out InputLayout geometryLayout)
        {
            // Compares by reference. The same geometry instance reuses its layout even if its
            // vertex format changed.
            if (geometry != this.currentgeometry)
            {
                // The old layout is disposed first, so layouts handed out earlier are no longer
                // valid.
                this.SafeDisposeLayout();
                this.isvalid = geometry.ValidateLayout(this.pass.Description.Signature, out this.layout);
                this.currentgeometry = geometry;
            }

            geometryLayout = this.layout;
            return this.isvalid;
        }

        private void SafeDisposeLayout()
        {
            if (this.layout != null)
            {
                this.layout.Dispose();
                this.layout = null;
            }
        }

        public void Dispose()
        {
            this.SafeDisposeLayout();
        }
    }
}

/*
 * Wraps a GeometrySpriteSource as a node. The constructor creates the source for the device, each
 * This call sets its geometry, vertex texture and model-normal option, and Dispose disposes it.
 */
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using System;
using System.Drawing.Design;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Core.Graphics;
using SharpDX;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using System.Drawing;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class GeometrySpriteSourceNode : IDisposable
    {
        private GeometrySpriteSource source;

        public GeometrySpriteSourceNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice==null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            source = new GeometrySpriteSource(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.layers.geometryspritesource", "GeometrySource", "Direct3D11", SubCategory = "Sprites",Author="daldetro",
            Help ="")]
        [Operator(false)]
        public ISpriteSource This(Geometry geometry,Texture2dReadView vertexTexture,bool useModelNormals=true)
        {
            // Returns the same source object on every call, so new inputs overwrite the earlier
            // ones rather than making a new source.
            source.Geometry = geometry;
            source.VertexTexture = vertexTexture;
            source.UseModelNormals = useModelNormals;
            return source;
        }

        public void Dispose()
        {
            source.Dispose();
        }
    }
}

/*
 * Exposes a GenerationFaceColorizer through its container as an IFaceColorizer and registers its
 * property bag so the container can show its properties. A connected colour palette is forwarded
 * to the colorizer, and disconnecting a palette clears it again.
 */
using System;
using SeldaVik.API.DX11;
using SeldaVik.API;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Core.Services;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Common;
using SeldaVik.Nodes.DX11.SceneGraph;
using FeralTic.DX11.Geometry;
using SeldaVik.Core.DX11.Rendering.FaceColors;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.Core.DX11.Rendering.ComputeGeometry;
using FeralTic.DX11;
using SeldaVik.Core;
using FeralTic.DX11.Resources;

namespace SeldaVik.Nodes.DX11.SceneGraph.RenderObjects.FaceColorizers
{
    [SceneGraphNode(Name = "GenerationColor", Category="Materials", SystemName = "flt.dx11.sg.gmat.palettegeneration")]
    public class GenerationFaceColorizerNode : ISceneGraphNodeInstance
    {
        GenerationFaceColorizer gen;
                
        #region ISceneGraphNodeInstance Members

        /// <summary>
        /// The colorizer is created before the event handlers are attached, so both handlers can
        /// use gen without a null check.
        /// </summary>
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            gen = new GenerationFaceColorizer(container);
            // Other nodes reach the colorizer through the IFaceColorizer interface bound to the
            // container.
            container.BindInterface<IFaceColorizer>(gen);
            container.RegisterProperties<GenerationFaceColorizer.Properties>(gen.PropertyBag);
            container.AddHandler<IColorPaletteFactory>(false);
            container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IColorPaletteFactory)
                gen.Palette = instance as IColorPaletteFactory;
        }

        /// <summary>
        /// Only palette disconnections are handled; other instances are ignored.
        /// </summary>
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IColorPaletteFactory)
                gen.Palette = null;
        }

        

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases nothing; the node holds only the colorizer reference.
        /// </summary>
        public void Dispose()
        {
            
        }

        #endregion
    }


 
}

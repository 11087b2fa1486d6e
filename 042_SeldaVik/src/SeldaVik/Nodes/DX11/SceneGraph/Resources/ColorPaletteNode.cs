/*
 * A palette node that keeps one colour parameter per entry and mirrors their values into a
 * ColorPalette created on the container's render device. Changing Color Count removes every colour
 * parameter and creates a new set of white ones. Any colour change writes all entries back into
 * the palette. Reading Palette calls Copy with the render context before returning it.
 */
using System;
using System.Collections.Generic;

using SeldaVik.API;
using SeldaVik.API.DX11;

using SeldaVik.Core.DX11.Rendering;

using SharpDX.Direct3D11;
using SharpDX;

namespace SeldaVik.Nodes.DX11.SceneGraph.Resources
{
    [SceneGraphNode(Name = "Palette", Category = "Resources", SystemName = "flt.dx11.sg.res.palette")]
    public class ColorPaletteNode : ISceneGraphNodeInstance,IColorPaletteFactory
    {
        INodeParameter<int> pcount;


        List<INodeParameter<SharpDX.Color4>> colors = new List<INodeParameter<SharpDX.Color4>>();


        ISceneGraphNodeContainer container;
        ColorPalette palette;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            container.BindInterface<IColorPaletteFactory>(this);
            palette = new ColorPalette(container.RenderDevice);


            pcount = this.container.CreateParameter<int>("Color Count", 2);
            pcount.ValueChanged += new EventHandler(pcount_ValueChanged);
            CreateColors();
        }

        /// <summary>
        /// Removing by name lets CreateColors reuse the names Color 1 to Color n; going from 4 to 3
        /// drops four parameters and creates three new white ones.
        /// </summary>
        void pcount_ValueChanged(object sender, EventArgs e)
        {
            colors.ForEach(nc =>
            {
                nc.ValueChanged -= new EventHandler(c_ValueChanged);
                container.RemoveParameter(nc.Name);
            });
            colors.Clear();
            CreateColors();
        }

        private void CreateColors()
        {
            // Resized before the loop so SetColor has room for indexes 0 to count-1.
            palette.SetColorCount(pcount.Value);
            for (int i = 0; i < pcount.Value; i++)
            {
                // New colours start white and are written into the palette as they are made.
                var p = this.container.CreateParameter<SharpDX.Color4>("Color " + (i + 1).ToString(), Color4.White);
                palette.SetColor(i, p.Value);
                p.ValueChanged += new EventHandler(c_ValueChanged);
                colors.Add(p);
            }
        }

        void c_ValueChanged(object sender, EventArgs e)
        {
            // Rewrites every entry rather than only the sender's, so the handler never needs to
            // know which colour changed.
            for (int i = 0; i < pcount.Value; i++)
                palette.SetColor(i, colors[i].Value);
        }


        public void Dispose()
        {
            palette.Dispose();
        }

        public IColorPalette Palette
        {
            get {
                // Copy runs with the current render context on every read, not only after a colour
                // has changed.
                palette.Copy(container.RenderContext);
                return palette;
            }
        }
    }
}

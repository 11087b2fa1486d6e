/*
 * Supplies a four-color palette built from the node's C1 to C4 parameters, all defaulting to
 * white. AssignContainer registers the node as the palette factory and sizes the palette to four
 * entries. Every read of Palette writes the current parameter values into it and copies it through
 * the container's render context before returning it.
 */
using SharpDX;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.DX11.Rendering;

namespace SeldaVik.Nodes.DX11.SceneGraph.Resources
{
    [SceneGraphNode(Name = "Palette4", SystemName = "flt.dx11.sg.res.palette4", Category = "Resources")]

    public class ColorPaletteNode4 : ISceneGraphNodeInstance, IColorPaletteFactory
    {
        private INodeParameter<Color4> c1;
        private INodeParameter<Color4> c2;
        private INodeParameter<Color4> c3;
        private INodeParameter<Color4> c4;


        private ISceneGraphNodeContainer container;
        /// <summary>
        /// Owned by this node and released in Dispose.
        /// </summary>
        private ColorPalette palette;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;


            container.BindInterface<IColorPaletteFactory>(this);
            this.palette = new ColorPalette(container.RenderDevice);


            this.c1 = container.CreateParameter<Color4>("C1", (Color4)Color.White);
            this.c2 = container.CreateParameter<Color4>("C2", (Color4)Color.White);
            this.c3 = container.CreateParameter<Color4>("C3", (Color4)Color.White);
            this.c4 = container.CreateParameter<Color4>("C4", (Color4)Color.White);

            palette.SetColorCount(4);
        }

        public void Dispose()
        {
            this.palette.Dispose();
        }

        /// <summary>
        /// Because the upload happens in the getter, each read costs a copy. Colors map C1 to index
        /// 0 through C4 to index 3.
        /// </summary>
        public IColorPalette Palette
        {
            get
            {
                palette.SetColor(0, this.c1.Value);
                palette.SetColor(1, this.c2.Value);
                palette.SetColor(2, this.c3.Value);
                palette.SetColor(3, this.c4.Value);
                palette.Copy(this.container.RenderContext);

                return palette;
            }
        }
    }
}

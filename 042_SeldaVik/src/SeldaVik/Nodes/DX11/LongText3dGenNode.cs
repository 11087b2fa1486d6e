/*
 * Builds an extruded 3D text mesh from DirectWrite text, with font, weight, style, stretch and
 * text parameters plus a registered Text3dProperties object. Each of those parameters and the
 * properties object sets a dirty flag when it changes. Update raises RebuildRequested once while
 * the flag is set and then clears it, so listeners can call Generate to rebuild. Generate lays out
 * the text, draws its glyph outlines into an OutlineRenderer, and passes the resulting geometry to
 * an extruder that emits vertices and triangle indices through the supplied callbacks.
 */
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Runtime;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.Direct3D11;
using SharpDX.DirectWrite;
using SharpDX.Mathematics.Interop;
using System;
using System.Collections.Generic;

namespace SeldaVik.Nodes.DX11
{
    [SceneGraphNode(Name = "LongText", Category = "Generator", SubCategory = "",
        SystemName = "flt.dx11.sg.generator.textlong3d")]

    public class LongText3dGenNode : IGeometryGenerator
    {
        /// <summary>
        /// Holds the size, extrusion depth, normalize flag and side flag that Generate reads.
        /// </summary>
        Text3dProperties props = new Text3dProperties();
        RenderDevice device;


        INodeParameter<string> font;
        INodeParameter<FontWeight> weight;
        INodeParameter<FontStyle> style;
        INodeParameter<FontStretch> stretch;
        INodeParameter<string> text;
        /// <summary>
        /// Starts true so that the first Update requests an initial build.
        /// </summary>
        bool invalidate = true;

        /// <summary>
        /// Takes the first name of each system font family, skips families with no names, and sorts
        /// the result alphabetically; passing false asks DirectWrite not to check for newly
        /// installed fonts.
        /// </summary>
        static string[] SetFontEnum(RenderDevice dev)
        {
            var uf = ((DxDevice)dev).DWriteFactory;
            var all = uf.GetSystemFontCollection(false);
            List<string> ns = new List<string>();
            for (int i = 0; i < all.FontFamilyCount; i++)
            {
                var d = all.GetFontFamily(i);
                if (d.FamilyNames.Count > 0)
                {
                    ns.Add(d.FamilyNames.GetString(0));
                }
            }

            ns.Sort();

            return ns.ToArray();
        }

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            container.BindInterface<IGeometryGenerator>(this);
            // The lambda reads the device field only when the choice list is requested, and that
            // field is assigned further down this method.
            font = container.CreateParameter<string>("Font", "Arial").SetAsChoice(() => SetFontEnum(device));
            weight = container.CreateParameter("Font Weight", FontWeight.Normal);
            style = container.CreateParameter("Font Style", FontStyle.Normal);
            stretch = container.CreateParameter("Font Stretch", FontStretch.Normal);


            weight.ValueChanged += (s, e) => invalidate = true;
            style.ValueChanged += (s, e) => invalidate = true;
            stretch.ValueChanged += (s, e) => invalidate = true;


            container.RegisterProperties<Text3dProperties>(props);


            device = container.RenderDevice;

            font.ValueChanged += (s, e) => invalidate = true;


            props.PropertyChanged += (s, o) => invalidate = true;

            text = container.CreateParameter("Text", "Hello").SetStringType(Runtime.StringType.MultiLine);
            text.ValueChanged += (s, e) => invalidate = true;
        }

        public void Generate(Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendIndex)
        {
            var dev = (DxDevice)device;
            // The font size from props is used both as the em size and as the layout's maximum
            // height.
            TextFormat fmt = new TextFormat(dev.DWriteFactory, font.Value, weight.Value, style.Value, stretch.Value, props.Size);
            TextLayout layout = new TextLayout(dev.DWriteFactory, text.Value, fmt, 0, props.Size);
            // The layout's maximum width is zero, so without NoWrap every word would break onto
            // its own line.
            layout.WordWrapping = WordWrapping.NoWrap;
            // The two branches differ only in the extruder type: NormalizedExtruder when Normalize
            // is set, Extruder otherwise.
            if (props.Normalize)
            {
                OutlineRenderer render = new OutlineRenderer(dev.D2DFactory);
                NormalizedExtruder extruder = new NormalizedExtruder(dev.D2DFactory);
                extruder.EnableSides = props.AppendSide;
                // Drawing the layout at the origin fills the renderer with glyph outlines; this
                // has to happen before GetGeometry is called.
                layout.Draw(render, 0, 0);

                extruder.GetVertices(render.GetGeometry(), appendVertex, appendIndex, props.Extrude);
                render.Dispose();
                layout.Dispose();
                fmt.Dispose();
            }
            else
            {
                OutlineRenderer render = new OutlineRenderer(dev.D2DFactory);
                Extruder extruder = new Extruder(dev.D2DFactory);
                extruder.EnableSides = props.AppendSide;
                layout.Draw(render, 0, 0);
                extruder.GetVertices(render.GetGeometry(), appendVertex, appendIndex, props.Extrude);
                render.Dispose();
                layout.Dispose();
                fmt.Dispose();
            }
        }

        public event EventHandler RebuildRequested;

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            if (invalidate)
            {
                // The flag is cleared only after the event fires, so each batch of changes yields
                // one rebuild request.
                RebuildRequested?.Invoke(this, new EventArgs());
                invalidate = false;
            }
        }

        public void Dispose()
        {

        }
    }
}

/*
 * Generates extruded 3D text geometry for the scene graph. Generate lays out the Text parameter
 * with DirectWrite in the chosen font and size, draws the layout into an OutlineRenderer, and has
 * an Extruder turn the resulting geometry into vertices and triangle indices through the caller's
 * callbacks. A change to Font, Text or any Text3dProperties value only sets a dirty flag, and the
 * next Update turns it into one RebuildRequested event. In author mode fonts come from a
 * collection loaded from the executable's folder; otherwise the system fonts are used.
 */
#region using

using System;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Runtime;
using SeldaVik.Core.Application;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;

using SharpDX;
using SharpDX.DirectWrite;

using FeralTic.DX11;

using System.ComponentModel;

using SeldaVik.Graphics.Direct2D;
using SeldaVik.Core.DX11;
using System.Windows.Forms;
using System.IO;
#endregion

namespace SeldaVik.Nodes.DX11
{
    [SceneGraphNode(Name = "Text", Category = "Generator", SubCategory = "", SystemName = "flt.dx11.sg.generator.text3d")]
    public class Text3dGenNode : IGeometryGenerator
    {
        public Text3dGenNode(Project project)
        {
            this.project = project;
        }

        #region Members

        private readonly Project project;
        private RenderDevice device;

        private INodeParameter<string> font;
        private INodeParameter<string> text;

        /// <summary>
        /// Stays null unless the node was assigned in author mode; Generate uses that null to fall
        /// back to the system fonts.
        /// </summary>
        private SharpDX.DirectWrite.FontCollection currentFontCollection;
        private DelegateFontLoader fontLoader;

        #region fields
        /// <summary>
        /// Starts true, so the first Update requests a build even though nothing has changed yet.
        /// </summary>
        private bool invalidate = true;

        private Text3dProperties props = new Text3dProperties();
        #endregion
        #endregion
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            container.BindInterface<IGeometryGenerator>(this);

            this.font = container.CreateParameter<string>("Font", "Arial");
            container.RegisterProperties(props);

            device = container.RenderDevice;

            // Each change source only marks the geometry dirty, so several edits between two
            // Update calls produce a single RebuildRequested.
            font.ValueChanged += (s, e) => invalidate = true;
            props.PropertyChanged += (s, e) => invalidate = true;

            text = container.CreateParameter<string>("Text", "Hello");
            text.ValueChanged += (s, e) => invalidate = true;


            // Only in author mode is a font collection built from the running executable's folder,
            // after logging that path.
            if(container.Context.AppMode == AppMode.Auhtor)
            {
                var path = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
                container.Context.LogConsole.Log(NotificationSeverity.Info, $"Loading font from : {path}");

                fontLoader = DelegateFontLoader.FromFolder(device.DWriteFactory, path);

                currentFontCollection = new SharpDX.DirectWrite.FontCollection(device.DWriteFactory, fontLoader, fontLoader.Key);

            }
        }

        #region IGeomGenerator

        public void Generate(Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendIndex)
        {
            if(currentFontCollection != null)
            {
                // The font name resolves against the custom collection here; weight, style and
                // stretch are fixed at normal.
                using (var format = new TextFormat(this.device.DWriteFactory,
                    font.Value, currentFontCollection,
                    SharpDX.DirectWrite.FontWeight.Normal, 
                    SharpDX.DirectWrite.FontStyle.Normal,
                    SharpDX.DirectWrite.FontStretch.Normal, props.Size))
                {
                    // With width 0 and NoWrap below, the text is never wrapped and breaks only at
                    // explicit line breaks; the height argument reuses the font size.
                    using (var layout = new TextLayout(this.device.DWriteFactory,
                        text.Value, format, 0, props.Size))
                    {
                        layout.WordWrapping = SharpDX.DirectWrite.WordWrapping.NoWrap;
                        var outliner = new OutlineRenderer(device.D2DFactory);
                        var extruder = new Extruder(device.D2DFactory);
                        extruder.EnableSides = props.AppendSide;
                        // Outlines are collected from layout origin 0,0; the extruder then emits
                        // through appendVertex and appendIndex, adding side walls only when
                        // AppendSide is set.
                        layout.Draw(outliner, 0, 0);

                        extruder.GetVertices(outliner.GetGeometry(), appendVertex, appendIndex, props.Extrude);
                        outliner.Dispose();
                    }
                }
            }
            else
            {
                // Same pipeline as above, but this TextFormat overload looks the font name up in
                // the system font collection.
                using (var format = new TextFormat(this.device.DWriteFactory, font.Value, props.Size))
                {
                    using (var layout = new TextLayout(this.device.DWriteFactory, text.Value, format, 0, props.Size))
                    {
                        layout.WordWrapping = SharpDX.DirectWrite.WordWrapping.NoWrap;
                        var outliner = new OutlineRenderer(device.D2DFactory);
                        var extruder = new Extruder(device.D2DFactory);
                        extruder.EnableSides = props.AppendSide;
                        layout.Draw(outliner, 0, 0);

                        extruder.GetVertices(outliner.GetGeometry(), appendVertex, appendIndex, props.Extrude);
                        outliner.Dispose();
                    }
                }

            }
        }
        #endregion

        #region INodeInstance

        public event EventHandler RebuildRequested;

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            // Raises the event at most once per Update; the flag is cleared only after the
            // handlers return.
            if (invalidate)
            {
                RebuildRequested?.Invoke(this, new EventArgs());
                invalidate = false;
            }
        }

        public void Dispose()
        {
        }
        #endregion
    }

    /// <summary>
    /// Each setter ignores a value equal to the current one and otherwise raises PropertyChanged,
    /// which Text3dGenNode uses to mark its geometry dirty.
    /// </summary>
    public class Text3dProperties
    {
        #region fields
        private float extrude = 0.1f;

        private float size = 32;

        private bool appendSide = true;
        private bool normalize = false;
        #endregion

        #region events
        public event EventHandler PropertyChanged;
        #endregion

        #region properties
        public float Extrude
        {
            get
            {
                return extrude;
            }
            set
            {
                // Exact float comparison: assigning the same value raises nothing and therefore
                // triggers no rebuild.
                if (extrude == value)
                    return;

                extrude = value;
                RaisePropertyChanged();
            }
        }

        public float Size
        {
            get
            {
                return size;
            }
            set
            {
                if (size == value)
                    return;

                size = value;
                RaisePropertyChanged();
            }
        }

        public bool AppendSide
        {
            get
            {
                return appendSide;
            }
            set
            {
                if (appendSide == value)
                    return;

                appendSide = value;
                RaisePropertyChanged();
            }
        }

        public bool Normalize
        {
            get
            {
                return normalize;
            }
            set
            {
                if (normalize == value)
                    return;

                normalize = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        #region methods
        private void RaisePropertyChanged()
        {
            var evt = this.PropertyChanged;
            evt?.Invoke(this, new EventArgs());
        }
        #endregion
    }

}

/*
 * Copies the texture connected to the Input sink onto the Windows clipboard as an image when the
 * Copy parameter changes. The Copy handler only sets a flag. Evaluate does the copy: it encodes
 * the texture in the chosen Format through TextureLoader and passes the resulting stream to
 * CopyToClip, which decodes it into a Bitmap and places it on the clipboard.
 */
using System;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using System.Drawing;
using System.Windows.Forms;
using SharpDX;

namespace SeldaVik.Nodes.RootPatch
{
    [RootPatchNode(Category = "Texture", AlwaysRun = true, Name = "ToClipBoard", SystemName = "flt.root.dx11.toclip")]
    public class ClipboardTextureNode : IRootNodeInstance
    {
        private INodeParameter<bool> copy;
        private INodeParameter<eImageFormat> format;

        private IDataSink<IDxTexture2D> tinput;
        private IRootNodeContainer container;

        private RenderDevice device;
        private RenderContext context;

        public ClipboardTextureNode(RenderDevice device, RenderContext context)
        {
            this.device = device;
            this.context = context;
        }


        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            // Copy uses Press behaviour, and each change of its value raises ValueChanged, which
            // arms the next copy.
            copy = this.container.CreateParameter<bool>("Copy", false).SetBoolBehaviour(BoolBehaviour.Press);
            format = this.container.CreateParameter<eImageFormat>("Format", eImageFormat.Png);
            copy.ValueChanged += write_ValueChanged;
            tinput = this.container.CreateDataSink<IDxTexture2D>("Input");
        }

        /// <summary>
        /// Set by the Copy handler and cleared in Evaluate, so one change yields at most one copy.
        /// </summary>
        private bool shoot;

        private void write_ValueChanged(object sender, EventArgs e)
        {
            shoot = true;
        }

        public void Evaluate()
        {
            if (shoot)
            {
                // With no texture connected the request is dropped, because shoot is cleared below
                // in either case.
                if(tinput.Value != null)
                {
                    TextureLoader.SaveToMemoryAndApply(device, context, tinput.Value, format.Value, CopyToClip);
                }
                shoot = false;
            }
        }


        private void CopyToClip(DataStream ds)
        {
            // The Bitmap is decoded from the encoded stream and disposed once SetImage has
            // returned.
            using (var bmp = new Bitmap(ds))
            {
                Clipboard.SetImage(bmp);
            }
        }

        public void Dispose()
        {
            
        }
    }
}

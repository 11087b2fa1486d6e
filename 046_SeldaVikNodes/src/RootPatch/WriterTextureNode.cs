/*
 * Saves the incoming texture to a single file when Write changes. The change handler only raises a
 * flag. The next Evaluate performs the save and clears the flag, so the file is written during
 * evaluation rather than inside the event.
 */
using System;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Runtime.Graph;

using FeralTic.DX11;
using FeralTic.DX11.Resources;

using System.ComponentModel.Composition;

using System.IO;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;

namespace SeldaVik.Nodes.RootPatch
{
    [RootPatchNode(Name = "Writer", Category = "Texture", AlwaysRun = true,  SystemName = "flt.root.dx11.writefile")]
    public class WriterTextureNode : IRootNodeInstance
    {
        INodeParameter<string> file;
        INodeParameter<bool> write;

        IDataSink<IDxTexture2D> tinput;

        IRootNodeContainer container;
        bool lastframebang;
        RenderDevice device;
        RenderContext context;

        public WriterTextureNode(RenderDevice device, RenderContext context)
        {
            this.device = device;
            this.context = context;
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            this.file = container.CreateParameter<string>("Path", "").SetStringType(StringType.FileSave);
            this.write = container.CreateParameter<bool>("Write", false).SetBoolBehaviour(BoolBehaviour.Press);
            this.write.ValueChanged += new EventHandler(write_ValueChanged);

            this.tinput = this.container.CreateDataSink<IDxTexture2D>("Output");
        }

        void write_ValueChanged(object sender, EventArgs e)
        {
            // Any change of Write, in either direction, requests a save; several changes before
            // one Evaluate still produce one file.
            lastframebang = true;
        }



        public void Evaluate()
        {
            if (this.lastframebang)
            {

                // Any exception from the save is discarded, and the flag is still cleared below,
                // so a failed save is not retried.
                try
                {
                    TextureLoader.SaveToFile(device,context, this.tinput.Value, this.file.Value);
                }
                catch
                {
                }
                
                this.lastframebang = false;
            }

        }

        public void Dispose()
        {
        }
    }
}
